/*
 * Reads the current mode of the display device, changes only its pixel width and height, and
 * applies the result in two steps. DEVMODE is filled first by EnumDisplaySettings. The changed
 * copy is then passed to ChangeDisplaySettings, once with CDS_TEST to check it and once more with
 * CDS_UPDATEREGISTRY to apply and store it. Every other field keeps the value it was read with.
 */
using System;
using System.Runtime.InteropServices;

namespace Bribevan {
    /// <summary>
    /// 提供分辨率设置功能。
    /// </summary>
    public class DisplaySettings {
        public const int ENUM_CURRENT_SETTINGS = -1;
        public const int CDS_UPDATEREGISTRY = 1;
        public const int CDS_TEST = 2;
        public const int DISP_CHANGE_SUCCESSFUL = 0;
        public const int DISP_CHANGE_RESTART = 1;
        public const int DISP_CHANGE_FAILED = -1;

        /// <summary>
        /// These are the values the display orientation field takes, counted in quarter turns from
        /// the default.
        /// </summary>
        public const int DMDO_DEFAULT = 0;
        public const int DMDO_90 = 1;
        public const int DMDO_180 = 2;
        public const int DMDO_270 = 3;

        public delegate bool MONITORENUMPROC(IntPtr hMonitor, IntPtr hdcMonitor, IntPtr lprcMonitor, IntPtr dwData);

        [DllImport("User32.dll", EntryPoint = "EnumDisplayMonitors")]
        private static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr pprcClip, MONITORENUMPROC monitorEnumProc, IntPtr dwData);

        [DllImport("user32.dll")]
        public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        [DllImport("user32.dll")]
        public static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);

        /// <summary>
        /// The fields are marshalled in declaration order, so their order and sizes must match the
        /// native layout. Under the default ANSI character set, each ByValTStr field takes 32
        /// bytes.
        /// </summary>
        public struct DEVMODE {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public Int16 dmSpecVersion;
            public Int16 dmDriverVersion;
            public Int16 dmSize;
            public Int16 dmDriverExtra;
            public Int32 dmFields;

            public Int32 dmPositionX;
            public Int32 dmPositionY;
            public Int32 dmDisplayOrientation;
            public Int32 dmDisplayFixedOutput;

            public Int16 dmColor;
            public Int16 dmDuplex;
            public Int16 dmYResolution;
            public Int16 dmTTOption;
            public Int16 dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public Int16 dmLogPixels;
            public Int16 dmBitsPerPel;
            public Int32 dmPelsWidth;
            public Int32 dmPelsHeight;
            public Int32 dmDisplayFlags;
            public Int32 dmDisplayFrequency;
            public Int32 dmICMMethod;
            public Int32 dmICMIntent;
            public Int32 dmMediaType;
            public Int32 dmDitherType;
            public Int32 dmReserved1;
            public Int32 dmReserved2;
            public Int32 dmPanningWidth;
            public Int32 dmPanningHeight;
        }

        /// <summary>
        /// Returns the DISP_CHANGE_* result, DISP_CHANGE_FAILED when the current mode cannot be read.
        /// </summary>
        public Int32 ChangeResolution(Int32 width, Int32 height) {
            // dmSize tells the API how large the structure passed in is. The two strings are
            // pre-sized to 32 characters to fill their fixed slots.
            DEVMODE defaultMode = new DEVMODE {
                dmDeviceName = new String(new Char[32]),
                dmFormName = new String(new Char[32]),
                dmSize = (Int16)Marshal.SizeOf(typeof(DEVMODE))
            };
            // A null device name selects the current display device, and a non-zero return means
            // the mode was read.
            if(0 != EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref defaultMode)) {
                Int32 lngResult;
                defaultMode.dmPelsWidth = width;
                defaultMode.dmPelsHeight = height;
                // CDS_TEST only checks whether the mode would be accepted; nothing changes yet.
                lngResult = ChangeDisplaySettings(ref defaultMode, CDS_TEST);
                // Only -1 skips the apply step. Any other non-zero test result still goes on to
                // the real call.
                if(lngResult == DISP_CHANGE_FAILED) {
                    //设置失败
                }
                else {
                    lngResult = ChangeDisplaySettings(ref defaultMode, CDS_UPDATEREGISTRY);
                    switch(lngResult) {
                        case DISP_CHANGE_SUCCESSFUL:
                            //设置成功
                            break;
                        case DISP_CHANGE_RESTART:
                            //需要重启
                            break;
                        default:
                            //设置失败
                            break;
                    }
                }
                // This is the test result when the test gave -1, and the apply result otherwise.
                return lngResult;
            }
            // The current mode could not be read, so nothing was changed.
            return DISP_CHANGE_FAILED;
        }
    }
}

/* 分辨率控制
 * https://msdn.microsoft.com/zh-cn/library/windows/desktop/dd183565(v=vs.85).aspx
 * https://msdn.microsoft.com/zh-cn/library/windows/desktop/dd145230(v=vs.85).aspx
*/
