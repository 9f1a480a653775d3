/*
 * Locates files on disk, reports the installed .NET Framework 4.x version from the registry, and
 * supplies the shared base for INI readers. FileEx overloads return the full path of the first
 * candidate that exists: from a list of paths, from a list of folders, or by climbing parent
 * folders from a start folder. Framework reads one registry key and turns either its Version
 * string or its Release number into a Version. IniBase fixes the file path and encoding, then
 * builds typed, boolean and encrypted reads and writes on two abstract string members, Read and
 * Write, that each subclass implements.
 */
using sellavio;
using System;
using System.IO;
using System.Windows.Forms;

namespace Bribevan
{
    /// <summary>
    /// Every overload that reports a path leaves firstExistFull as string.Empty when it returns
    /// false, so callers can test either the result or the path.
    /// </summary>
    public static class FileEx
    {
        /// <summary>
        /// 检测多个文件是否存在，只要有一个文件存在就返回true
        /// </summary>
        /// <param name="files"></param>
        /// <param name="firstExistFull"></param>
        /// <returns></returns>
        public static bool Exists(out string firstExistFull, params string[] files)
        {
            // Candidates are tried in the order given and the first existing one wins. Blank
            // entries are skipped, and a null array throws from the foreach. Example: ("",
            // "a.txt", "b.txt") with only b.txt present returns true with the full path of b.txt.
            foreach (var i in files)
            {
                if (!string.IsNullOrWhiteSpace(i))
                {
                    // GetFullPath resolves relative entries against the process current directory,
                    // so the out value is always absolute when the method returns true.
                    firstExistFull = System.IO.Path.GetFullPath(i);
                    if (System.IO.File.Exists(firstExistFull))
                    {
                        return true;
                    }
                }
            }
            firstExistFull = string.Empty;
            return false;
        }

        /// <summary>
        /// 检测多个文件是否存在，只要有一个文件存在就返回true
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public static bool Exists(params string[] files) => Exists(out _, files);

        /// <summary>
        /// 检测多个文件是否存在，只要有一个文件存在就返回true
        /// </summary>
        /// <param name="files"></param>
        /// <param name="firstExistFull"></param>
        /// <returns></returns>
        public static bool Exists(string fileName, out string firstExistFull, params string[] dirs)
        {
            // A blank fileName skips the search entirely and returns false; otherwise it is
            // trimmed once and joined to each folder in order.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                fileName = fileName.Trim();
                foreach (var i in dirs)
                {
                    if (!string.IsNullOrWhiteSpace(i))
                    {
                        // Each folder is trimmed and made absolute before Path.Combine. If
                        // fileName is itself rooted, Path.Combine returns fileName unchanged, so
                        // every folder then tests the same path. Example: fileName "cfg.ini" with
                        // dirs (" conf ", "C:\data") tests conf\cfg.ini under the current
                        // directory first, then C:\data\cfg.ini.
                        firstExistFull = System.IO.Path.Combine(System.IO.Path.GetFullPath(i.Trim()), fileName);
                        if (System.IO.File.Exists(firstExistFull))
                        {
                            return true;
                        }
                    }
                }
            }
            firstExistFull = string.Empty;
            return false;
        }

        /// <summary>
        /// 向父文件夹查询，每次都查询到parentLevel层
        /// </summary>
        /// <param name="dir">要查询的文件夹，默认使用当前程序目录</param>
        /// <param name="parentLevel">查询层数</param>
        /// <param name="fileName">要查询的文件名</param>
        /// <param name="firstExistFull">已存的文件，如果为空则是没有这个文件</param>
        /// <returns>是否查询到文件</returns>
        public static bool Exists(string dir, int parentLevel, string fileName, out string firstExistFull)
        {
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                fileName = fileName.Trim();
                // An empty dir starts at Environment.CurrentDirectory, which follows the process
                // working directory rather than the executable's folder.
                string getdir = string.IsNullOrWhiteSpace(dir) ? Environment.CurrentDirectory : System.IO.Path.GetFullPath(dir.Trim());
                // The loop checks the current folder before testing the level count, so a
                // parentLevel of 0 or any negative value checks only the start folder. Example:
                // dir "C:\a\b\c" with parentLevel 2 checks C:\a\b\c, then C:\a\b, then C:\a, and
                // stops.
                for (int i = 0; ; i++)
                {
                    firstExistFull = System.IO.Path.Combine(getdir, fileName);
                    if (System.IO.File.Exists(firstExistFull))
                    {
                        return true;
                    }
                    if (i >= parentLevel)
                    {
                        break;
                    }
                    // GetDirectoryName returns null at a root such as C:\, which ends the climb
                    // early even when parentLevel has not been reached.
                    getdir = System.IO.Path.GetDirectoryName(getdir);
                    if (string.IsNullOrWhiteSpace(getdir))
                    {
                        break;
                    }
                }
            }
            firstExistFull = string.Empty;
            return false;
        }
        /// <summary>
        /// Passes null as dir, so the climb starts from the current directory.
        /// </summary>
        public static bool Exists(int parentLevel, string fileName, out string firstExistFull) => Exists(null, parentLevel, fileName, out firstExistFull);
    }
    /// <summary>
    /// 对.Net framework版本的系列操作
    /// 可用于检测是否安装此版本.net framework
    /// </summary>
    public static class Framework
    {
        /// <summary>
        /// Returns null when the v4 Full key is absent or holds neither value; a Version value that
        /// Version.Parse cannot read throws instead.
        /// </summary>
        public static Version GetVersions()
        {
            //.NET Framework 4.5 及更高版本
            Version CheckFor45PlusVersion(int releaseKey)
            {
                // Thresholds run from highest to lowest, so the first one the key reaches names
                // the version. Example: 461900 fails 528040, meets 461808 and returns 4.7.2;
                // anything below 378389 returns null.
                if (releaseKey >= 528040) return Version.Parse("4.8");
                if (releaseKey >= 461808) return Version.Parse("4.7.2");
                if (releaseKey >= 461308) return Version.Parse("4.7.1");
                if (releaseKey >= 460798) return Version.Parse("4.7");
                if (releaseKey >= 394802) return Version.Parse("4.6.2");
                if (releaseKey >= 394254) return Version.Parse("4.6.1");
                if (releaseKey >= 393295) return Version.Parse("4.6");
                if (releaseKey >= 379893) return Version.Parse("4.5.2");
                if (releaseKey >= 378675) return Version.Parse("4.5.1");
                if (releaseKey >= 378389) return Version.Parse("4.5");
                return null;//不这么做编译不通过
            }

            using (Microsoft.Win32.RegistryKey
            fullKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\")
                )
            {
                if (fullKey == null)
                {
                    return null;
                }
                else if (fullKey.GetValue("Version") != null)
                {
                    // The Version string value is preferred over Release when both exist.
                    return Version.Parse(fullKey.GetValue("Version").ToString());
                }
                else if (fullKey != null && fullKey.GetValue("Release") != null)
                {
                    // The cast expects Release to be stored as a DWORD; a value of another
                    // registry type throws InvalidCastException.
                    return CheckFor45PlusVersion((int)fullKey.GetValue("Release"));
                }
                else
                {
                    return null;
                }
            }
        }
    }
    /// <summary>
    /// ini基类
    /// 202311 Ini一般都是GBK格式，从系统注为中读取了Utf8,get之后的text会被解码转成了UTF16(在C#中)，导致后面的value都会乱码。
    /// </summary>
    abstract class IniBase : Disposable
    {
        /// <summary>
        /// Ini配置文件路径
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// 文件编码
        /// </summary>
        public System.Text.Encoding FileEncoding { get; set; }

        /// <summary>
        /// FileEncoding starts as Encoding.Default; subclasses may replace it after this
        /// constructor runs.
        /// </summary>
        protected IniBase(string iniPath)
        {
            FileEncoding = System.Text.Encoding.Default;
            // Without a path, the INI sits beside the running executable under the same name.
            // Example: C:\app\tool.exe gives C:\app\tool.ini.
            FilePath = !string.IsNullOrWhiteSpace(iniPath)
                     ? System.IO.Path.GetFullPath(iniPath)
                     : System.IO.Path.ChangeExtension(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, ".ini");
        }

        #region 读取素材

        /// <summary>
        /// 从文件中获取指定的值
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public abstract string Read(string section, string key, string Default);

        /// <summary>
        /// 得到一个Bool值.
        /// </summary>
        /// <param name="section">节.</param>
        /// <param name="key">键.</param>
        /// <param name="Default">不存在时则默认值.</param>
        /// <returns></returns>
        public bool Read(string section, string key, bool Default)
        {
            // Reads with string.Empty as the fallback, so a missing key becomes empty text that no
            // branch below accepts, and the method returns Default.
            string text = this.Read(section, key, string.Empty).Trim();
            bool val;
            // Parsing tries, in order, true or false in any letter case, then an integer where
            // only zero is false, then a leading 开 or 关. Example: "TRUE" gives true, "2" gives
            // true, "0" gives false, and any text starting with 开 gives true.
            if (bool.TryParse(text, out val))
            {
                return val;
            }
            int number;
            if (int.TryParse(text, out number))
            {
                return number != 0;
            }

            if (text.StartsWith("开"))
            {
                return true;
            }
            else if (text.StartsWith("关"))
            {
                return false;
            }
            else
            {

                return Default;
            }
        }

        /// <summary>
        /// 得到一个数字值.
        /// </summary>
        /// <typeparam name="T">数字类型.</typeparam>
        /// <param name="section">节 [section].</param>
        /// <param name="key">键 key=value.</param>
        /// <param name="Default">不存在时则默认值.</param>
        /// <returns></returns>
        public T Read<T>(string section, string key, T Default)
            where T : System.IConvertible
        {
            // The raw text and Default go to TryHelper.Convert together; a missing key reaches it
            // as an empty string.
            return TryHelper.Convert<T>(Read(section, key, string.Empty), Default);
        }

        /// <summary>
        /// 得到一段字符串
        /// </summary>
        /// <param name="section">要删除的节.</param>
        /// <param name="key">节下的键.</param>
        /// <param name="aesKey">加密解密要用的Key字符串.</param>
        /// <param name="Default">没有这个Ini或键，就返回此值</param>
        /// <returns></returns>
        public string Read(string section, string key, string aesKey, string Default) => Aes.Decrypt(Read(section, key, string.Empty), aesKey, Default);

        /// <summary>
        /// 判是否存在文件
        /// </summary>
        /// <returns></returns>
        public bool Exists() => File.Exists(FilePath);

        #endregion

        #region 写入素材

        /// <summary>
        /// 写入Ini
        /// </summary>
        /// <param name="section">要删除的节.</param>
        /// <param name="key">节下的键.</param>
        /// <param name="value">节下的键的值.</param>
        public abstract void Write(string section, string key, string value);

        /// <summary>
        ///  写入Ini
        /// </summary>
        /// <param name="section">要删除的节.</param>
        /// <param name="key">节下的键.</param>
        /// <param name="value">节下的键的值.</param>
        public void Write(string section, string key, bool value)
        {
            // Booleans are stored as 1 or 0, which the integer branch of the bool Read turns back
            // into true or false.
            Write(section, key, value ? 1 : 0);
        }

        /// <summary>
        ///  写入Ini
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="section">要删除的节.</param>
        /// <param name="key">节下的键.</param>
        /// <param name="value">节下的键的值.</param>
        public void Write<T>(string section, string key, T value)
            where T : System.IConvertible
        {
            // string.Format renders the value with the current culture, so a double written under
            // a comma-decimal culture is stored with a comma.
            Write(section, key, string.Format("{0}", value));
        }

        /// <summary>
        /// 加密并写入Ini中
        /// </summary>
        /// <param name="section">section.</param>
        /// <param name="key">key.</param>
        /// <param name="value">加密值.</param>
        /// <param name="aesKey">加密解密要用的Key字符串</param>
        public void Write(string section, string key, string value, string aesKey) => Write(section, key, Aes.Encrypt(value, aesKey));

        /// <summary>
        /// 删除Ini文件
        /// </summary>
        public void Delete() => File.Delete(FilePath);
        #endregion

    }
}
