/*
 * Registers system-wide hotkeys on a form's window and runs a stored callback when one is pressed.
 * Reg builds an id from the key and modifier, registers it with user32, stores the callback under
 * that id, and adds this object as an application message filter the first time a registration
 * succeeds. PreFilterMessage looks up WParam among the stored ids, while Delete and Dispose
 * unregister ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
namespace Bribevan {
	/// <summary>
	/// SystemHotKey 系统全局热键
	/// </summary>
	public class SystemHotKey : Disposable, IMessageFilter {
		#region Native 本地方法

		[System.Security.SecurityCritical]
		private static class NativeMethods {
			[DllImport("user32.dll", SetLastError = true)]
			internal static extern bool RegisterHotKey(IntPtr hWnd, Int32 id, ModifierKeys fsModifiers, byte vKey);

			[DllImport("user32.dll")]
			public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
		}

		#endregion

		#region 变量

		/// <summary>
		/// Holds only ids whose RegisterHotKey call succeeded, so Dispose unregisters exactly
		/// those.
		/// </summary>
		readonly Dictionary<int, Action> _methods;

		private readonly IntPtr _hWnd;

		/// <summary>
		/// Makes sure AddMessageFilter is called once, however many hotkeys are registered.
		/// </summary>
		private bool _filtered;

		#endregion

		#region 构造函数


		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="form">热键所属窗口</param>
		public SystemHotKey(Form form) {
			_hWnd = form.Handle;
			_methods = new Dictionary<int, Action>();
		}
		protected override void Dispose(bool disposing) {
			if (disposed)
				return;

			// The filter is removed before the ids are unregistered, so no callback runs while the
			// dictionary is being cleared.
			Application.RemoveMessageFilter(this);

			foreach (var n in _methods.Keys)
				NativeMethods.UnregisterHotKey(_hWnd, n);

			_methods.Clear();
			disposed = true;
		}

		#endregion

		#region 私有函数


		/// <summary>
		/// The same key and modifier always give the same id, so Delete can rebuild an id from keys
		/// alone.
		/// </summary>
		private int KeysToId(ModifierKeys modifier, Keys key) => 1024 + Bit.MakeWord((byte)key, (byte)modifier);


		private ModifierKeys KeysToModifierKeys(Keys key) {
			var modifier = ModifierKeys.None;
			if (key.HasFlag(Keys.Shift))
				modifier |= ModifierKeys.Shift;
			if (key.HasFlag(Keys.Control))
				modifier |= ModifierKeys.Control;
			if (key.HasFlag(Keys.Alt))
				modifier |= ModifierKeys.Alt;
			if (key.HasFlag((Keys)0x80000))
				modifier |= ModifierKeys.Windows;
			return modifier;
		}


		#endregion

		#region 公开方法

		/// <summary>
		/// 添加全局热键
		/// </summary>
		/// <param name="method">回调方法，确定热键</param>
		/// <param name="modifier">组合键</param>
		/// <param name="key">主键</param>
		/// <returns>热键ID，注销时用</returns>
		public int Reg(Action method, ModifierKeys modifier, Keys key) {
			// Only the low byte of key is sent, so a key made only of modifiers is rejected. For
			// example, Keys.Control alone has low byte 0 and returns 0, while Ctrl+S gives 83 and
			// goes on.
			if ((byte)key == 0)
				return 0;

			var id = KeysToId(modifier, key);

			if (!_methods.ContainsKey(id)) {
				if (NativeMethods.RegisterHotKey(_hWnd, id, modifier, (byte)key)) {
					_methods.Add(id, method);
					if (!_filtered) {
						Application.AddMessageFilter(this);
						_filtered = true;
					}
					return id;
				}
				var err = Marshal.GetLastWin32Error();
				// Error 1409 gets its own message; any other failure shows its code, and the
				// method returns 0 either way.
				if (err == 1409)
					MessageBox.Show(@"热键被占用！");
				else
					MessageBox.Show(@"注册热键失败！错误代码：" + err);
			}
			else
				MessageBox.Show(@"你已经注册过这个热键了啊！");
			return 0;
		}

		/// <summary>
		/// 添加全局热键
		/// </summary>
		/// <param name="method">回调方法，确定热键</param>
		/// <param name="key">包含修饰键的热键，如Ctrl+S</param>
		/// <returns>热键ID，注销时用</returns>
		public int Reg(Action method, Keys key) => Reg(method, KeysToModifierKeys(key), key);



		/// <summary>
		/// 注销热键
		/// </summary>
		/// <param name="id"></param>
		public void Delete(int id) {
			// Ids whose low byte is 0 are skipped, since Reg returns 0 on failure.
			if ((byte)id == 0) return;
			NativeMethods.UnregisterHotKey(_hWnd, id);
			if (_methods.ContainsKey(id))
				_methods.Remove(id);
		}

		/// <summary>
		/// 注销热键
		/// </summary>
		/// <param name="modifier"></param>
		/// <param name="key"></param>
		public void Delete(ModifierKeys modifier, Keys key) => Delete(KeysToId(modifier, key));


		/// <summary>
		/// 注销热键
		/// </summary>
		/// <param name="key">热键，可以是修饰键+主键的组合</param>
		public void Delete(Keys key) => Delete(KeysToModifierKeys(key), key);


		#endregion

		#region IMessageFilter 成员

		public bool PreFilterMessage(ref Message m) {
			// WParam carries the id given to RegisterHotKey; returning true consumes the message,
			// and unknown ids pass through.
			if (m.Msg == (int)enumWinMsg.WM_HOTKEY) {
				var sid = (int)m.WParam;

				if (_methods.ContainsKey(sid)) {
				    _methods[sid]?.Invoke();
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
