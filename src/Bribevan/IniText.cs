/*
 * Parses an INI file once into nested dictionaries of sections and keys, then serves reads,
 * lookups and edits from memory. The constructor reads the file line by line, opening a section at
 * each bracketed header and adding key=value lines to the current section. Afterwards it records
 * the encoding the reader settled on. One comparer, case-sensitive or not, governs both section
 * and key lookup. Writes change only the dictionaries, and disposal clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using sellavio;

namespace Bribevan
{
    /// <summary>
    /// 以文本方式解析的Ini，支持section
    /// </summary>
    class IniText : IniBase
    {
        private readonly StringComparer comparer;
        private Dictionary<string, Dictionary<string, string>> Sections;
        /// <summary>
        /// Returns the live key dictionary for a section, so changes to it alter what Read returns;
        /// a missing section throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> this[string section] => Sections[section];

        public IniText() : this(default, Encoding.Default, false) { }
        /// <summary>
        /// 读取ini，支持section
        /// </summary>
        /// <param name="iniPath"></param>
        public IniText(string iniPath) : this(iniPath, Encoding.Default, false) { }

        /// <summary>
        /// 读取ini
        /// </summary>
        /// <param name="iniPath"></param>
        /// <param name="encoding"></param>
        public IniText(string iniPath, Encoding encoding) : this(iniPath, encoding, false) { }
        /// <summary>
        /// 读取ini，支持section
        /// </summary>
        /// <param name="iniPath"></param>
        /// <param name="caseSensitive">是否区分key的大小写</param>
        public IniText(string iniPath, bool caseSensitive) : this(iniPath, Encoding.Default, caseSensitive) { }

        /// <summary>
        /// 读取ini
        /// </summary>
        /// <param name="iniPath"></param>
        /// <param name="encoding"></param>
        /// <param name="caseSensitive">是否区分key的大小写</param>
        public IniText(string iniPath, Encoding encoding, bool caseSensitive) : base(iniPath)
        {
            // One comparer serves both section names and keys. Both modes are ordinal; only one
            // ignores case.
            comparer = caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
            Sections = new Dictionary<string, Dictionary<string, string>>(comparer);
            FileEncoding = encoding;
            // A missing file leaves Sections empty rather than throwing, and FileEncoding stays as
            // passed.
            if (!this.Exists()) return;

            #region 读取文件
            // The StreamReader is told to detect a byte order mark, so a file that has one is
            // decoded by that mark instead of the given encoding.
            using (var fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            using (var sr = new StreamReader(fs, FileEncoding, true))
            {
                string section = null;
                Dictionary<string, string> dicsection = null;
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }
                    // Only the ends of the whole line are trimmed, so spaces around the equals
                    // sign stay. Example: "a = b" stores key "a " with value " b".
                    line = line.Trim();
                    if (line[0] == ';') continue;
                    // A line starting with [ but not ending with ] is not a header and falls
                    // through to key parsing.
                    if (line[0] == '[')
                    {
                        var sectionEndIndex = line.Length - 1;
                        if (line[sectionEndIndex] == ']')
                        {
                            section = line.Substring(1, sectionEndIndex - 1);
                            // A header seen again reopens its existing dictionary, so repeated
                            // sections merge.
                            if (Sections.ContainsKey(section))
                            {
                                dicsection = Sections[section];
                                continue;
                            }
                            else
                            {
                                dicsection = new Dictionary<string, string>(comparer);
                                Sections.Add(section, dicsection);
                                continue;
                            }
                        }
                    }

                    //缺失节时不去解析，重复的key只保留第一个
                    if (section != null && dicsection != null)
                    {
                        int keystart, keyEndIndex, valueStartIndex;
                        // Example: for the line "x=y"=5 the key is x=y and the value is 5, taken
                        // after the first = that follows the closing quote. A quoted line with no
                        // closing quote throws ArgumentException.
                        if (line[0] == '"')//key中包含等号=的，注意key的内容不能有双引号，因为被包起来了。
                        {
                            keystart = 1;
                            keyEndIndex = line.IndexOf('"', keystart);
                            if (keyEndIndex < 0)
                            {
                                throw new ArgumentException("keyEnd 这个处理还没有完成。");
                            }
                            valueStartIndex = line.IndexOf('=', keyEndIndex);
                        }
                        else
                        {
                            keystart = 0;
                            keyEndIndex = line.IndexOf('=');
                            valueStartIndex = keyEndIndex;
                        }
                        string key, Value;
                        // A line with no = is stored whole as a key with a null value; for a
                        // quoted key this keeps the quotes.
                        if (valueStartIndex < 0)
                        {
                            key = line;
                            Value = null;
                        }
                        else
                        {
                            key = line.Substring(keystart, keyEndIndex - keystart);
                            Value = line.Substring(valueStartIndex + 1);
                        }
                        if (!dicsection.ContainsKey(key))
                        {
                            dicsection.Add(key, Value);
                        }
                    }
                }
                // CurrentEncoding reflects any byte order mark detected while reading, so later
                // users of FileEncoding see the file's actual encoding.
                FileEncoding = sr.CurrentEncoding;
            }

            #endregion
        }
        /// <summary>
        /// 释放内存资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // After this, Sections is null, so Exists(section) and Write throw
            // NullReferenceException on a disposed instance.
            if (disposed) return;
            Sections.Clear();
            Sections = null;
            disposed = true;
        }

        /// <summary>
        /// The double lookup throws KeyNotFoundException when either the section or the key is
        /// missing, and Default is given to TryHelper.Func alongside it. A key parsed without =
        /// holds null.
        /// </summary>
        public override string Read(string section, string key, string Default) => TryHelper.Func(() => Sections[section][key], Default);
        public string[] Read(string section) => TryHelper.Func(() => Sections[section].Keys.ToArray(), new string[0]);
        public bool Exists(string section) => Sections.ContainsKey(section);
        public bool Exists(string section, string key) => TryHelper.Func(() => Sections[section].ContainsKey(key));
        /// <summary>
        /// Adds the section when it is new and adds or overwrites the key, in memory only. A null
        /// section or key throws ArgumentNullException from the dictionary.
        /// </summary>
        public override void Write(string section, string key, string value)
        {
            Dictionary<string, string> dic;
            if (Sections.ContainsKey(section))
            {
                dic = Sections[section];
            }
            else
            {
                dic = new Dictionary<string, string>(comparer);
                Sections.Add(section, dic);
            }
            if (dic.ContainsKey(key))
            {
                dic[key] = value;
            }
            else
            {
                dic.Add(key, value);
            }
        }
    }

}
