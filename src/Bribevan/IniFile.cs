/*
 * Reads and writes an INI file through the Windows profile API in kernel32. Every read hands
 * GetPrivateProfileString a byte buffer and decodes the returned bytes with FileEncoding, so that
 * encoding must match the bytes the API produces. A per-instance random string is passed as the
 * API default when the caller gives none, which lets the class tell a missing key or section apart
 * from an empty value. Key and section lists come back separated by zero characters and are split
 * into arrays. Deletes and clears are writes of null through WritePrivateProfileString.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using sellavio;
using System.Security;

/// <summary>
/// 202311 Ini一般都是GBK格式，从系统注为中读取了Utf8,get之后的text会被解码转成了UTF16(在C#中)，导致后面的value都会乱码。
/// </summary>
namespace Bribevan
{
    /// <summary>
    /// 操作Ini文件的类
    /// </summary>
    class IniFile : IniBase
    {
        #region 字段

        /// <summary>
        /// 从Ini文件读取，来自API的GetPrivateProfileString函数
        /// </summary>
        /// <remarks>
        /// 例如用error做Key，不被处理的情况下(这个情况很少)返回ini中重复出现的key=error会在多行读取出来。不影响其他功能。
        /// 返回的数据格式为每个Key都会从文件中返回，最后一个\0为结尾：key1\0key2\0\0
        /// </remarks>
        /// <param name="section">节.</param>
        /// <param name="key">键.</param>
        /// <param name="Default">默认值.</param>
        /// <param name="buffer">内存空间.</param>
        /// <param name="size">内存空间大小.</param>
        /// <param name="filePath">路径加文件名.</param>
        /// <returns>返回文件读取的个数.</returns>
        [DllImport("kernel32.dll")]
        [SecurityCritical]
        private static extern int GetPrivateProfileString(string section, string key, string Default, byte[] buffer, int size, string filePath);
        /// <summary>
        /// 将Ini写入到文件中
        /// </summary>
        /// <param name="section">节.</param>
        /// <param name="key">键.</param>
        /// <param name="value">值.</param>
        /// <param name="filePath">路径加文件名.</param>
        /// <returns>方法执行的结果.</returns>
        [DllImport("kernel32.dll")]
        [SecurityCritical]
        private static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);
        /// <summary>
        /// 随机字符串，用于判断键是否存在
        /// </summary>
        private readonly string _randomStr;
        #endregion

        #region 构造 & 析构
        /// <summary>
        /// default here is a null path, so the base class picks the executable's .ini file.
        /// </summary>
        public IniFile() : this(default) { }
        public IniFile(string iniPath) : base(iniPath)
        {
            // Builds a 60-character alphanumeric string that the Read helper passes as the API
            // default when none is given; a value read back equal to it means nothing was found.
            System.Random random = new System.Random();
            var builder = new StringBuilder();
            const string Str = @"0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            for (int index = 0; index < 60; index++)
            {
                builder.Append(Str[random.Next(Str.Length)]);
            }
            _randomStr = builder.ToString();
        }

        #endregion
        #region 读取素材

        /// <summary>
        /// 将API获取到的字符串处理后返回
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="Default"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool Read(string section, string key, string Default, out string result)
        {
            // result starts as Default, so a missing file returns false with Default already in
            // place.
            result = Default;
            if (!Exists())
            {
                return false;
            }

            const int BufferSize = 0X1FFFFFFF;
            var buffer = new byte[BufferSize];
            // A new buffer of BufferSize bytes is allocated on every call. With a null Default the
            // random string goes to the API, so the return below can detect absence.
            int length = GetPrivateProfileString(section, key, Default ?? _randomStr, buffer, -1, FilePath);
            // length为文件读取个数，还需要拷贝到字符串里
            if (length > 0 && Default != null)
            {
                // A null section or key makes the API return a zero-separated list with an extra
                // closing zero. Dropping one character removes the last separator, so Split yields
                // no empty final entry; this applies only when Default is not null.
                if (section == null || key == null)
                {
                    length--;
                }
            }
            result = FileEncoding.GetString(buffer, 0, length);

            // With a real Default the call always reports success once the file exists. Only the
            // null-Default probes used by Exists can return false, when the API hands back the
            // random string.
            return Default != null || result != _randomStr;
        }

        /// <summary>
        /// 从文件中获取指定的值
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public override string Read(string section, string key, string Default)
        {
            // A missing file yields Default; otherwise the API has already substituted Default for
            // a missing key.
            return Read(section, key, Default, out string result) ? result : Default;
        }

        public string[] Read(string section, bool readValue)
        {
            // Passing a null key asks the API for the section's key names. Example: names "a\0b"
            // split into {"a","b"}; with readValue each name is replaced by its value, one API
            // call per key.
            if (Read(section, null, string.Empty, out string names) && names != string.Empty)
            {
                var keyValues = names.Split('\0');
                if (readValue)
                {
                    for (int i = 0; i < keyValues.Length; i++)
                    {
                        keyValues[i] = Read(section, keyValues[i], string.Empty);
                    }
                }
                return keyValues;
            }
            return new string[0];
        }
        public string[] Read(string section) => Read(section, false);
        public string[] Read()
        {
            // A null section asks the API for all section names, and the key argument is ignored
            // in that form.
            if (Read(null, string.Empty, string.Empty, out string names) && names != string.Empty)
            {
                return names.Split('\0');
            }
            return new string[0];
        }
        public bool Exists(string section, string key) => Read(section, key, null, out _);
        /// <summary>
        /// With a null key this is true when the API returns something other than the random
        /// default for the section.
        /// </summary>
        public bool Exists(string section) => Read(section, null, null, out _);
        #endregion

        #region 写入素材

        /// <summary>
        /// 写入API
        /// </summary>
        /// <param name="section">要删除的节.</param>
        /// <param name="key">节下的键.</param>
        /// <param name="value">节下的键的值.</param>
        /// <returns></returns>
        public override void Write(string section, string key, string value)
        {
            // A null value deletes the key and a null key deletes the whole section, which both
            // Delete overloads rely on.
            WritePrivateProfileString(section, key, value, FilePath);
        }

        public void Write(string section, string[] values)
        {
            // The section's existing keys are removed first, then values are written under keys
            // "0", "1" and so on in array order, so a shorter list leaves no stale entries. A null
            // values array throws after the clear has run.
            this.Clear(section);
            for (int i = 0; i < values.Length; i++)
            {
                this.Write(section, "" + i, values[i]);
            }
        }
        /// <summary>
        /// 删除Ini中指定的值
        /// </summary>
        /// <param name="section">要删除的节.</param>
        /// <param name="key">节下的键.</param>
        public void Delete(string section, string key) => this.Write(section, key, null);
        public void Delete(string section) => this.Write(section, null, null);
        /// <summary>
        /// 清除ini中所有section=。。。的行，只删除value值
        /// </summary>
        /// <param name="section">要删除的节.</param>
        public void Clear(string section)
        {
            // Deletes every key that Read(section) lists, one API call per key.
            foreach (var i in this.Read(section))
            {
                this.Delete(section, i);
            }
        }
        #endregion
    }
}
