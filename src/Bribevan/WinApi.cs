using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Bribevan
{
    public enum ShowWindowCommands
    {
        Hide = 0,
        Restore = 9,
    }

    public enum ComboBoxMessages
    {
        ShowDropDown = 0x014F,
    }

    /// <summary>
    /// 操作其他程序窗口的Win32 API
    /// </summary>
    public static class WinApi
    {
        private const int WM_CHAR = 0x0102;
        private const int BM_CLICK = 0x00F5;

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, ShowWindowCommands nCmdShow);

        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        private static extern bool EnumWindowsApi(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowText")]
        private static extern int GetWindowTextApi(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowTitle);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        public static bool PostMessage(IntPtr hWnd, ComboBoxMessages msg, int wParam, int lParam) => PostMessage(hWnd, (int)msg, wParam, lParam);

        /// <summary>
        /// 枚举所有顶层窗口，callback返回false时停止
        /// </summary>
        public static bool EnumWindows(Func<IntPtr, bool> callback) => EnumWindowsApi((hWnd, lParam) => callback(hWnd), IntPtr.Zero);

        public static string GetWindowText(IntPtr hWnd)
        {
            var text = new StringBuilder(256);
            GetWindowTextApi(hWnd, text, text.Capacity);
            return text.ToString();
        }

        public static bool IsClassName(IntPtr hWnd, string className)
        {
            var text = new StringBuilder(256);
            GetClassName(hWnd, text, text.Capacity);
            return text.ToString() == className;
        }

        /// <summary>
        /// 点击按钮窗口
        /// </summary>
        public static void MessageClick(IntPtr hWnd) => PostMessage(hWnd, BM_CLICK, 0, 0);

        public static void ShowWindowSetForeground(IntPtr hWnd)
        {
            ShowWindowAsync(hWnd, ShowWindowCommands.Restore);
            SetForegroundWindow(hWnd);
        }

        public static void MessageChar(IntPtr hWnd, char c) => PostMessage(hWnd, WM_CHAR, c, 0);

        public static void MessageChar(IntPtr hWnd, string text)
        {
            foreach (var c in text)
            {
                MessageChar(hWnd, c);
            }
        }
    }

    /// <summary>
    /// 模拟键盘
    /// </summary>
    public static class KeyboardSimulator
    {
        private const uint KEYEVENTF_KEYUP = 2;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte vk, byte scan, uint flags, UIntPtr extraInfo);

        /// <summary>
        /// 按下并放开一个键
        /// </summary>
        public static void KeyPress(Keys key)
        {
            keybd_event((byte)key, 0, 0, UIntPtr.Zero);
            keybd_event((byte)key, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }
    }
}
