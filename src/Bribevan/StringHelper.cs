using System;
using System.Text;

namespace Bribevan
{
    /// <summary>
    /// 字符串的匹配方式
    /// </summary>
    public enum StringMatchs
    {
        /// <summary>
        /// 以模式开头，区分大小写
        /// </summary>
        Starts,
        /// <summary>
        /// 包含模式，不区分大小写
        /// </summary>
        IgnoreCaseContains,
        /// <summary>
        /// 等于模式，不区分大小写，null当作空串
        /// </summary>
        IgnoreCaseEmpty,
        /// <summary>
        /// 包含模式，不区分大小写，空模式只匹配空串
        /// </summary>
        IgnoreCaseEmptyContains,
    }

    /// <summary>
    /// 找不到分隔串时的处理方式
    /// </summary>
    public enum StringSplitMode
    {
        /// <summary>
        /// 找不到时返回原串
        /// </summary>
        ErrorOutSrc,
    }

    public static class StringHelper
    {
        private static readonly Random random = new Random();

        public static int ToInt32(this string s, int Default = 0) => int.TryParse(s, out var v) ? v : Default;

        /// <summary>
        /// 取分隔串左边的文本，例如"123.4MH/s"以"M"分隔得到"123.4"
        /// </summary>
        public static string Left(string s, string separator, StringSplitMode mode)
        {
            var i = s?.IndexOf(separator, StringComparison.Ordinal) ?? -1;
            return i < 0 ? s : s.Remove(i);
        }

        /// <summary>
        /// 取start和end之间的文本，找不到时为空串
        /// </summary>
        public static string Mid(this string s, string start, string end)
        {
            Mid(s, start, end, out var value);
            return value;
        }

        public static bool Mid(this string s, string start, string end, out string value)
        {
            var found = Split(s, start, end, out _, out value, out _);
            if (!found)
            {
                value = string.Empty;
            }
            return found;
        }

        /// <summary>
        /// 取start右边的文本
        /// </summary>
        public static bool Right(this string s, string start, out string value)
        {
            var i = s?.IndexOf(start, StringComparison.Ordinal) ?? -1;
            value = i < 0 ? string.Empty : s.Substring(i + start.Length);
            return i >= 0;
        }

        /// <summary>
        /// 在第一个分隔串处分为两段，例如"#FF0000:text"得到"#FF0000"和"text"
        /// </summary>
        public static bool Split(string s, string separator, out string key, out string value)
        {
            var i = s?.IndexOf(separator, StringComparison.Ordinal) ?? -1;
            key = i < 0 ? s : s.Remove(i);
            value = i < 0 ? null : s.Substring(i + separator.Length);
            return i >= 0;
        }

        /// <summary>
        /// 以start和其后的end分为三段
        /// </summary>
        public static bool Split(this string s, string start, string end, out string before, out string middle, out string after)
        {
            before = middle = after = null;
            var i = s?.IndexOf(start, StringComparison.Ordinal) ?? -1;
            if (i < 0)
            {
                return false;
            }
            var k = s.IndexOf(end, i + start.Length, StringComparison.Ordinal);
            if (k < 0)
            {
                return false;
            }
            before = s.Remove(i);
            middle = s.Substring(i + start.Length, k - i - start.Length);
            after = s.Substring(k + end.Length);
            return true;
        }

        /// <summary>
        /// 删除所有指定的文本
        /// </summary>
        public static string Remove(this string s, params string[] values)
        {
            foreach (var v in values)
            {
                s = s.Replace(v, string.Empty);
            }
            return s;
        }

        public static int Length(string s, int Default) => s?.Length ?? Default;

        /// <summary>
        /// 最后一个字符，空串为'\0'
        /// </summary>
        public static char Last(string s) => string.IsNullOrEmpty(s) ? '\0' : s[s.Length - 1];

        /// <summary>
        /// 第一个匹配的模式的索引，没有匹配时为-1
        /// </summary>
        public static int Matchs(string text, StringMatchs mode, params string[] patterns)
        {
            for (var i = 0; i < (patterns?.Length ?? 0); i++)
            {
                var p = patterns[i];
                bool match;
                switch (mode)
                {
                    case StringMatchs.Starts:
                        match = text != null && p != null && text.StartsWith(p, StringComparison.Ordinal);
                        break;
                    case StringMatchs.IgnoreCaseContains:
                        match = text != null && p != null && text.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0;
                        break;
                    case StringMatchs.IgnoreCaseEmpty:
                        match = string.Equals(text ?? string.Empty, p ?? string.Empty, StringComparison.OrdinalIgnoreCase);
                        break;
                    default:
                        match = string.IsNullOrEmpty(p) ? string.IsNullOrEmpty(text)
                            : text != null && text.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0;
                        break;
                }
                if (match)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// 是否匹配其中任意一个值，空的值列表不匹配
        /// </summary>
        public static bool Equals(string value, StringMatchs mode, params string[] values) => Matchs(value, mode, values) >= 0;

        /// <summary>
        /// 随机的字母数字串
        /// </summary>
        public static string RandomStr(int length)
        {
            const string Str = "0123456789abcdefghijklmnopqrstuvwxyz";
            var builder = new StringBuilder();
            lock (random)
            {
                for (var i = 0; i < length; i++)
                {
                    builder.Append(Str[random.Next(Str.Length)]);
                }
            }
            return builder.ToString();
        }
    }
}
