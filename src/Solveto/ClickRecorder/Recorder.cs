using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Solveto.ComponentModel;
using Solveto.Win32;

namespace Solveto.ClickRecorder {
	/// <summary>
	/// Records the user's clicks and keys with low-level hooks: each click outside the ignored windows (and each
	/// key that <see cref="TextSettings.IsCaptureKey"/> accepts) becomes a new item in the document of <see cref="Options"/>.
	/// </summary>
	public unsafe class Recorder : RecorderBase {
		private const int WM_KEYDOWN = 0x0100;
		private const int WM_SYSKEYDOWN = 0x0104;
		private const int WM_LBUTTONDOWN = 0x0201;
		private const int WM_RBUTTONDOWN = 0x0204;
		private const int WM_MBUTTONDOWN = 0x0207;
		private const int VK_CANCEL = 0x03;
		private const int VK_PAUSE = 0x13;
		private const int VK_SNAPSHOT = 0x2C;
		private const int VK_SHIFT = 0x10;
		private const int VK_CONTROL = 0x11;
		private const int VK_MENU = 0x12;
		private const uint GA_ROOT = 2;

		private readonly CaptureOptions _Options;
		private readonly List<IntPtr> _IgnoreWindows = new List<IntPtr>();
		private IntPtr _hMouseHook;
		private IntPtr _hKeyboardHook;
		private NativeMethods.LowLevelHookProc _MouseProc;
		private NativeMethods.LowLevelHookProc _KeyboardProc;
		private bool _IsRunning;

		[ThreadStatic]
		private static int _HookCallbackDepth;

		private static bool _IsCaptureSettingsApplied;
		private static bool _OriginalDropShadow;
		private static bool _OriginalFontSmoothing;
		private static bool _IsDropShadowChanged;
		private static bool _IsFontSmoothingChanged;

		public Recorder(UICaptureDocument doc) {
			_Options = new CaptureOptions(doc);
			_MouseProc = this.MouseHookProc;
			_KeyboardProc = this.KeyboardHookProc;
		}

		public CaptureOptions Options {
			get { return _Options; }
		}

		/// <summary>The last error that ended recording.</summary>
		public Exception LastException { get; set; }

		/// <summary>True if the next Pause/Cancel key seen while recording does not stop it.</summary>
		public bool IgnoreNextStopKey { get; set; }

		public bool IsRunning {
			get { return _IsRunning; }
			private set { SetProperty("IsRunning", ref _IsRunning, value); }
		}

		/// <summary>True while this thread runs inside a hook callback of a recorder.</summary>
		public static bool IsInHookCallback {
			get { return _HookCallbackDepth > 0; }
		}

		public void SetDocument(UICaptureDocument doc) {
			ClearDelayedProcess();
			_Options.SetDocument(doc);
		}

		/// <summary>Clicks on this window (and the windows it contains or owns) are not recorded.</summary>
		public void AddIgnoreWindow(IntPtr hWnd) {
			if (!_IgnoreWindows.Contains(hWnd))
				_IgnoreWindows.Add(hWnd);
		}

		public void Start() {
			if (_IsRunning)
				return;
			LastException = null;
			var hMod = Marshal.GetHINSTANCE(typeof(Recorder).Module);
			_hMouseHook = NativeMethods.SetWindowsHookExW(NativeMethods.WH_MOUSE_LL, _MouseProc, hMod, 0);
			if (_hMouseHook == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			_hKeyboardHook = NativeMethods.SetWindowsHookExW(NativeMethods.WH_KEYBOARD_LL, _KeyboardProc, hMod, 0);
			if (_hKeyboardHook == IntPtr.Zero) {
				var err = new Win32Exception(Marshal.GetLastWin32Error());
				Unhook();
				throw err;
			}
			Logging.Verbose("Recorder.Start");
			IsRunning = true;
		}

		public void Stop() {
			Unhook();
			if (!_IsRunning)
				return;
			Logging.Verbose("Recorder.Stop");
			IsRunning = false;
		}

		private void Unhook() {
			var h = _hMouseHook;
			if (h != IntPtr.Zero) {
				_hMouseHook = IntPtr.Zero;
				NativeMethods.UnhookWindowsHookEx(h);
			}
			h = _hKeyboardHook;
			if (h != IntPtr.Zero) {
				_hKeyboardHook = IntPtr.Zero;
				NativeMethods.UnhookWindowsHookEx(h);
			}
		}

		#region settings

		/// <summary>Applies <see cref="CaptureSettings.Default"/>: DWM, LowLevelHooksTimeout, drop shadow and font smoothing.</summary>
		public static void SetupCaptureSettings() {
			var s = CaptureSettings.Default;
			CaptureSettings.ApplyCaptureSettings(s);
			try {
				if (!_IsCaptureSettingsApplied) {
					_OriginalDropShadow = GetSystemParameterBool(NativeMethods.SPI_GETDROPSHADOW);
					_OriginalFontSmoothing = GetSystemParameterBool(NativeMethods.SPI_GETFONTSMOOTHING);
					_IsCaptureSettingsApplied = true;
				}
				bool dropShadow = s.DisableDropShadow ? false : _OriginalDropShadow;
				if (dropShadow != GetSystemParameterBool(NativeMethods.SPI_GETDROPSHADOW)) {
					SetDropShadow(dropShadow);
					_IsDropShadowChanged = dropShadow != _OriginalDropShadow;
				}
				bool fontSmoothing = s.DisableFontSmoothing ? false : _OriginalFontSmoothing;
				if (fontSmoothing != GetSystemParameterBool(NativeMethods.SPI_GETFONTSMOOTHING)) {
					SetFontSmoothing(fontSmoothing);
					_IsFontSmoothingChanged = fontSmoothing != _OriginalFontSmoothing;
				}
			} catch (Exception ex) {
				Logging.Warning(ex, "SetupCaptureSettings");
			}
		}

		/// <summary>Undoes <see cref="SetupCaptureSettings"/>.</summary>
		public static void RestoreCaptureSettings() {
			CaptureSettings.ApplyCaptureSettings(null);
			if (!_IsCaptureSettingsApplied)
				return;
			try {
				if (_IsDropShadowChanged) {
					SetDropShadow(_OriginalDropShadow);
					_IsDropShadowChanged = false;
				}
				if (_IsFontSmoothingChanged) {
					SetFontSmoothing(_OriginalFontSmoothing);
					_IsFontSmoothingChanged = false;
				}
			} catch (Exception ex) {
				Logging.Warning(ex, "RestoreCaptureSettings");
			}
		}

		/// <summary>True when windows draw drop shadows under DWM composition.</summary>
		public static bool IsDropShadowsUnderWindowsWithDwm {
			get {
				if (!Dwm.IsCompositionEnabled)
					return false;
				try {
					return GetSystemParameterBool(NativeMethods.SPI_GETDROPSHADOW);
				} catch (Exception ex) {
					Logging.Warning(ex, "SPI_GETDROPSHADOW");
					return false;
				}
			}
		}

		private static bool GetSystemParameterBool(uint action) {
			int value = 0;
			if (NativeMethods.SystemParametersInfoW(action, 0, &value, 0) == 0)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			return value != 0;
		}

		private static void SetDropShadow(bool value) {
			if (NativeMethods.SystemParametersInfoW(NativeMethods.SPI_SETDROPSHADOW, 0, (void*)(value ? 1 : 0), NativeMethods.SPIF_SENDCHANGE) == 0)
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}

		private static void SetFontSmoothing(bool value) {
			if (NativeMethods.SystemParametersInfoW(NativeMethods.SPI_SETFONTSMOOTHING, value ? 1u : 0u, null, NativeMethods.SPIF_SENDCHANGE) == 0)
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}

		#endregion

		#region hooks

		private IntPtr MouseHookProc(int nCode, IntPtr wParam, IntPtr lParam) {
			if (nCode == NativeMethods.HC_ACTION && _IsRunning) {
				++_HookCallbackDepth;
				try {
					int msg = unchecked((int)wParam.ToInt64());
					var ms = (NativeMethods.MSLLHOOKSTRUCT*)lParam.ToPointer();
					int button = -1;
					switch (msg) {
						case WM_LBUTTONDOWN: button = 0; break;
						case WM_RBUTTONDOWN: button = 1; break;
						case WM_MBUTTONDOWN: button = 2; break;
					}
					if (button >= 0)
						OnMouseDown(new Point(ms->pt.x, ms->pt.y), button);
				} catch (Exception ex) {
					AbortByError(ex);
				} finally {
					--_HookCallbackDepth;
				}
			}
			return NativeMethods.CallNextHookEx(_hMouseHook, nCode, wParam, lParam);
		}

		private IntPtr KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam) {
			if (nCode == NativeMethods.HC_ACTION && _IsRunning) {
				++_HookCallbackDepth;
				try {
					int msg = unchecked((int)wParam.ToInt64());
					var kb = (NativeMethods.KBDLLHOOKSTRUCT*)lParam.ToPointer();
					if (msg == WM_KEYDOWN || msg == WM_SYSKEYDOWN) {
						int vk = (int)kb->vkCode;
						if (vk == VK_PAUSE || vk == VK_CANCEL) {
							if (IgnoreNextStopKey) {
								IgnoreNextStopKey = false;
							} else {
								Stop();
								return new IntPtr(1); // eaten: the stop key does not reach the hot key.
							}
						} else if (TextSettings.IsCaptureKey((Keys)vk)) {
							OnKeyDown((Keys)vk | GetModifierKeys());
						}
					}
				} catch (Exception ex) {
					AbortByError(ex);
				} finally {
					--_HookCallbackDepth;
				}
			}
			return NativeMethods.CallNextHookEx(_hKeyboardHook, nCode, wParam, lParam);
		}

		private void AbortByError(Exception ex) {
			Logging.Warning(ex, "Recorder: recording aborted");
			LastException = ex;
			Stop();
		}

		private static Keys GetModifierKeys() {
			Keys keys = Keys.None;
			if (NativeMethods.GetAsyncKeyState(VK_SHIFT) < 0) keys |= Keys.Shift;
			if (NativeMethods.GetAsyncKeyState(VK_CONTROL) < 0) keys |= Keys.Control;
			if (NativeMethods.GetAsyncKeyState(VK_MENU) < 0) keys |= Keys.Alt;
			return keys;
		}

		#endregion

		#region capture

		/// <summary>True if hWnd is an ignored window or lies in / is owned by one.</summary>
		private bool IsIgnoredWindow(HWND__* hWnd) {
			var desktop = NativeMethods.GetDesktopWindow();
			for (var h = hWnd; h != null && h != desktop; ) {
				if (_IgnoreWindows.Contains(new IntPtr(h)))
					return true;
				var parent = NativeMethods.GetAncestor(h, NativeMethods.GA_PARENT);
				if (parent == null || parent == desktop)
					parent = NativeMethods.GetWindow(h, NativeMethods.GW_OWNER);
				h = parent;
			}
			return false;
		}

		private void OnMouseDown(Point pt, int button) {
			HWND__* hWnd = NativeMethods.WindowFromPoint(new tagPOINT(pt.X, pt.Y));
			if (IsIgnoredWindow(hWnd))
				return;
			var item = new CaptureMouseItem(CaptureItemType.MouseClick, button, GetModifierKeys());
			CaptureAndAdd(item, hWnd, pt);
		}

		private void OnKeyDown(Keys key) {
			HWND__* hWnd = NativeMethods.GetForegroundWindow();
			if (hWnd != null && IsIgnoredWindow(hWnd))
				return;
			var item = new CaptureKeyItem(key);
			CaptureAndAdd(item, hWnd, CursorImage.GetCursorPosition());
		}

		/// <summary>
		/// Captures one item of the current state: the foreground window, the cursor and the element under it
		/// (the PrintScreen key while not recording).
		/// </summary>
		public void CaptureKeyEvent() {
			try {
				HWND__* hWnd = NativeMethods.GetForegroundWindow();
				var pt = CursorImage.GetCursorPosition();
				var item = new CaptureKeyItem(Keys.Snapshot);
				CaptureAndAdd(item, hWnd, pt);
			} catch (Exception ex) {
				TraceFailCore(IsInHookCallback, ex, "CaptureKeyEvent");
			}
		}

		/// <summary>
		/// Fills the item's target chain (windows from pt up to the desktop, accessible elements at pt), screen images
		/// and cursor, and adds it to the document. Accessibility calls that must wait until the hook has returned are
		/// queued for delayed processing.
		/// </summary>
		private void CaptureAndAdd(CaptureTargetItem item, HWND__* hWnd, Point pt) {
			RequestPostProcessException delayed = null;
			try {
				var rgtgt = item.Targets;
				HwndTargetInfo.InsertHwndsFromPointToParents(rgtgt, hWnd, pt);
				try {
					MsaaTargetInfo.InsertAccessiblesFromPoint(rgtgt, pt);
				} catch (RequestPostProcessException err) {
					delayed = err;
				}
				HwndTargetInfo.CaptureScreenImages(rgtgt.FirstOrDefault());

				Point ptCursor;
				var cursor = CursorImage.CaptureCurrent(out ptCursor);
				item.MouseLocation = pt;
				item.Cursor = cursor;
			} catch {
				item.Dispose();
				throw;
			}
			Options.AddNewCaptureItem(item);
			if (delayed != null)
				AddToDelayedProcess(item, delayed);
		}

		#endregion

		protected override void Dispose(bool disposing) {
			if (disposing) {
				Unhook();
				_IsRunning = false;
				ClearDelayedProcess();
			}
			base.Dispose(disposing);
		}
	}
}
