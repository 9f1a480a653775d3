using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Bribevan
{
    /// <summary>
    /// 出错时返回默认值的调用
    /// </summary>
    public static class TryHelper
    {
        public static T Func<T>(Func<T> func, T Default = default)
        {
            try
            {
                return func();
            }
            catch
            {
                return Default;
            }
        }

        public static TResult Func<T, TResult>(Func<T, TResult> func, T arg, TResult Default = default)
        {
            try
            {
                return func(arg);
            }
            catch
            {
                return Default;
            }
        }

        /// <returns>是否调用成功，结果由result返回</returns>
        public static bool Func<T, TResult>(Func<T, TResult> func, T arg, out TResult result)
        {
            try
            {
                result = func(arg);
                return true;
            }
            catch
            {
                result = default;
                return false;
            }
        }

        /// <returns>是否调用成功，结果由result返回</returns>
        public static bool Func<T1, T2, TResult>(Func<T1, T2, TResult> func, T1 arg1, T2 arg2, out TResult result)
        {
            try
            {
                result = func(arg1, arg2);
                return true;
            }
            catch
            {
                result = default;
                return false;
            }
        }

        public static bool Action(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool Action<T>(Action<T> action, T arg) => Action(() => action(arg));

        public static bool Action<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2) => Action(() => action(arg1, arg2));

        /// <summary>
        /// 转换为指定类型，失败时返回默认值
        /// </summary>
        public static T Convert<T>(string value, T Default) where T : IConvertible
            => Func(() => (T)System.Convert.ChangeType(value, typeof(T)), Default);
    }

    public static class BoolHelper
    {
        /// <summary>
        /// 是否等于其中任意一个值
        /// </summary>
        public static bool Equals<T>(this T value, params T[] values)
        {
            foreach (var v in values)
            {
                if (EqualityComparer<T>.Default.Equals(value, v))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 是否位于min和max之间(包括两端)
        /// </summary>
        public static bool IsBetween<T>(this T value, T min, T max) where T : IComparable<T>
            => value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
    }

    public static class LongHelper
    {
        /// <summary>
        /// Unix时间戳(秒)转为本地时间
        /// </summary>
        public static DateTime TimeStampToDateTime(long timeStamp)
            => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timeStamp).ToLocalTime();
    }

    public static class UIntHelper
    {
        /// <param name="reverse">是否反转字节顺序</param>
        public static byte[] GetBytes(uint value, bool reverse)
        {
            var bytes = BitConverter.GetBytes(value);
            if (reverse)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }

    public static class DoubleHelper
    {
        /// <summary>
        /// 以最大的数据单位表示字节数，例如1536为"1.50KB"
        /// </summary>
        public static string ToMaxDataUnit(double bytes)
        {
            const string Units = "KMGTP";
            var unit = -1;
            while (bytes >= 1024 && unit < Units.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return unit < 0 ? $"{bytes:f2}B" : $"{bytes:f2}{Units[unit]}B";
        }
    }

    public static class Hash
    {
        /// <summary>
        /// 整个流的MD5，十六进制小写
        /// </summary>
        public static string Md5(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
            }
        }
    }

    public static class ControlHelper
    {
        /// <summary>
        /// 在控件的线程上执行，控件为null时直接执行
        /// </summary>
        public static void SafeInvoke(this Control control, Action action)
        {
            if (control != null && control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }

        public static void SafeBeginInvoke(this Control control, Func<bool> method)
        {
            if (control.InvokeRequired)
            {
                control.BeginInvoke(method);
            }
            else
            {
                method();
            }
        }

        public static void SafeFocus(this Control control) => control.SafeInvoke(() => control.Focus());
    }

    public static class CancellationTokenSourceHelper
    {
        /// <summary>
        /// 等待指定的毫秒数
        /// </summary>
        /// <returns>已取消时返回false</returns>
        public static bool Delay(CancellationTokenSource source, int millisecondsDelay)
            => !source.Token.WaitHandle.WaitOne(millisecondsDelay);
    }

    public enum IPType
    {
        Zero,
        A,
        B,
        C,
    }

    /// <summary>
    /// 热键的修饰键，即Win32的MOD_值
    /// </summary>
    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8,
    }

    public enum EnumDirectoryThreadMode
    {
        /// <summary>
        /// 在调用线程上枚举
        /// </summary>
        Single,
        Multi,
    }

    public enum enumWinMsg
    {
        WM_HOTKEY = 0x0312,
    }
}
