using System.IO;

namespace sellavio
{
    /// <summary>
    /// 路径的文本处理，'\'和'/'都当作分隔符
    /// </summary>
    public static class PathHelper
    {
        private static int NameStart(string path) => path.LastIndexOfAny(new[] { '\\', '/' }) + 1;

        private static int ExtensionStart(string path)
        {
            var i = path.LastIndexOf('.');
            return i >= NameStart(path) ? i : path.Length;
        }

        public static string GetFileName(string path) => path.Substring(NameStart(path));

        /// <summary>
        /// 带点的扩展名，例如".csv"；没有时为空串
        /// </summary>
        public static string GetFileExtension(string path) => path.Substring(ExtensionStart(path));

        /// <summary>
        /// 原样替换扩展名，例如"a.rom"和"2.rom"得到"a2.rom"
        /// </summary>
        public static string ChangeFileExtension(string path, string extension) => path.Remove(ExtensionStart(path)) + extension;

        public static bool IsLastDirectorySeparatorChar(string path)
            => path.Length > 0 && (path[path.Length - 1] == Path.DirectorySeparatorChar || path[path.Length - 1] == Path.AltDirectorySeparatorChar);
    }
}
