using System;
using System.Drawing;
using System.Runtime.InteropServices;
// ReSharper disable UnusedMember.Global

// ReSharper disable once CheckNamespace
namespace Bribevan {
	/// <summary>
	/// 用于获得第几个图标，以及获取任何格式化图标的时候使用
	/// </summary>
	public class IconFile {
		public string FileName { get; private set; }

		#region NativeMethods

		// ReSharper disable once InconsistentNaming
		[System.Security.SecurityCritical]
		private class NativeMethods {
			/// <summary>
			/// sdk的函数，检查文件里的图标数量
			/// </summary>
			/// <param name="fileName">文件名</param>
			/// <param name="fIconIndex">图标开始序号，非负数第一个，负数为图标资源ID的负数</param>
			/// <param name="phIconLarge">图标数组，大图标</param>
			/// <param name="phSmallIcon">图标数组，小图标</param>
			/// <param name="nIcons">数组长度</param>
			/// <returns></returns>
			[DllImport("Shell32", CharSet = CharSet.Unicode)]
			public static extern Int32 ExtractIconEx(string fileName, Int32 fIconIndex, IntPtr[] phIconLarge, IntPtr[] phSmallIcon, Int32 nIcons);

			[DllImport("user32.dll", SetLastError = true)]
			public static extern Int32 DestroyIcon(IntPtr hIcon);
		}

		#endregion

		#region Constructor

		public IconFile(string fileName) {
			FileName = fileName;
		}

		#endregion

		/// <summary>
		/// 基于非托管代码API调用ExtractIconEx里获取图标的代码
		/// </summary>
		/// <param name="fileName">文件名</param>
		/// <param name="iconIndex">图标开始序号，非负数第一个，负数为图标资源ID的负数</param>
		/// <param name="isLarge">true为大图标，false为小图标</param>
		/// <returns></returns>
		public static Icon Get(string fileName, int iconIndex, bool isLarge = true) => new IconFile(fileName).Get(iconIndex, isLarge);


		/// <summary>
		/// 基于非托管代码API调用ExtractIconEx里获取图标的代码
		/// </summary>
		/// <param name="iconIndex">图标开始序号，非负数第一个，负数为图标资源ID的负数</param>
		/// <param name="isLarge">true为大图标，false为小图标</param>
		/// <returns></returns>
		public Icon Get(int iconIndex, bool isLarge = true) {
			IntPtr[] largeIcon = { IntPtr.Zero };
			try {
				// The same one-slot array goes in the large or the small slot, so exactly one
				// handle is requested.
				if (NativeMethods.ExtractIconEx(FileName, iconIndex, isLarge ? largeIcon : null, isLarge ? null : largeIcon, 1) > 0 && largeIcon[0] != IntPtr.Zero) {
					// The icon is cloned because the handle it wraps is destroyed in finally;
					// returning it uncloned would leave the caller with a dead handle.
					return (Icon)Icon.FromHandle(largeIcon[0]).Clone();
				}
				// Returns null when nothing is extracted, for example an index past the last icon.
				return null;
			}
			catch (Exception ex) {
				throw new ApplicationException("Could not extract icon", ex);
			}
			finally {
				// Runs on success, null and exception alike, so the extracted handle is always
				// freed.
				foreach (var t in largeIcon)
					if (t != IntPtr.Zero)
						NativeMethods.DestroyIcon(t);
			}
		}
	}
}
