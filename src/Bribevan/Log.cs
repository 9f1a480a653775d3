/*
 * Appends to or overwrites text files, creating the target folder first when needed. Instance
 * Append writes one line per call, optionally prefixed with the current time in brackets, and
 * returns the Log for chaining. The static forms build a temporary Log for a single call. NameBase
 * and its subclasses pair a name with an id or a string value and print as the name.
 */
using System;
using System.IO;

namespace Bribevan
{
    /// <summary>
    /// 日志
    /// </summary>
    public class Log
    {
        public Log()
        {
            Enable = true;
            AppendTime = true;
        }

        public Log(string path) : this()
        {
            Path = path;
        }
        public Log(string path, bool appendTime)
        {
            Path = path;
            Enable = true;
            AppendTime = appendTime;
        }

        /// <summary>
        /// 启用
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// 追加时间
        /// </summary>
        public bool AppendTime { get; set; }

        /// <summary>
        /// 变量路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 数据要拷贝出来，锁定资源，供异步过程使用
        /// </summary>
        /// <param name="appendTime">每行添加时间</param>
        /// <param name="contents">数据</param>
        /// <returns></returns>
        public Log Append(bool appendTime, string contents)
        {
            // A disabled log or a null Path makes Append a no-op that still returns this.
            if (Enable && Path != null)
            {
                lock (this)
                {
                    string dirname = System.IO.Path.GetDirectoryName(Path);
                    if (!string.IsNullOrEmpty(dirname) && !Directory.Exists(dirname))
                    {
                        Directory.CreateDirectory(dirname);
                    }
                    // The file is opened in append mode and closed on every call, so each line is
                    // on disk once Append returns.
                    using (StreamWriter sw = new StreamWriter(Path, true))
                    {
                        // DateTime.Now is formatted with the current culture inside the brackets.
                        sw.WriteLine(appendTime ? $"[{DateTime.Now}]{contents}" : contents);
                    }
                }
            }
            return this;
        }
        /// <summary>
        ///  数据要拷贝出来，锁定资源，供异步过程使用
        /// </summary>
        /// <param name="contents">数据</param>
        /// <returns></returns>
        public Log Append(string contents) => Append(AppendTime && !string.IsNullOrWhiteSpace(contents), contents);
        /// <summary>
        /// default here is a null string, which goes to Append(string), gets no time prefix and
        /// writes an empty line.
        /// </summary>
        public Log Append() => Append(default);
        /// <summary>
        /// Overwrites the whole file at Path, ignoring Enable and taking no lock.
        /// </summary>
        public void ReWrite(string contents) => ReWrite(Path, contents);

        public static Log Append(string path, bool appendTime, string contents) => new Log(path, appendTime).Append(contents);
        public static Log Append(string path, string contents) => new Log(path).Append(contents);
        /// <summary>
        /// 重写发送文件
        /// </summary>
        /// <param name="path">文件路径.</param>
        /// <param name="contents">内容.</param>
        public static void ReWrite(string path, string contents)
        {
            string dirname = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dirname) && !Directory.Exists(dirname))
            {
                Directory.CreateDirectory(dirname);
            }
            File.WriteAllText(path, contents);
        }
    }

    public abstract class NameBase
    {
        public NameBase() { }
        public NameBase(string name) { Name = name; }
        public string Name;
        /// <summary>
        /// ToString returns Name, so string interpolation of any of these objects shows the name.
        /// </summary>
        public override string ToString() => Name;
    }

    public class NameId : NameBase
    {
        public NameId()
        {
        }

        public NameId(string name)
        {
            this.Name = name;
        }
        public NameId(string name, int id)
        {
            this.Name = name;
            Id = id;
        }
        public int Id;
    }
    public class NameValue : NameBase
    {
        public NameValue()
        {
        }

        public NameValue(string name)
        {
            this.Name = name;
        }
        public NameValue(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
        public string Value;
    }
}
