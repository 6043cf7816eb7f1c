using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Solveto.ClickRecorder {
	/// <summary>
	/// Win32 (user32, gdi32, oleacc, oleaut32) functions used by the recorder and the capture classes.
	/// </summary>
	internal static unsafe class NativeMethods {
		public const int WH_KEYBOARD_LL = 13;
		public const int WH_MOUSE_LL = 14;
		public const int HC_ACTION = 0;
		public const int GWL_STYLE = -16;
		public const int GWL_EXSTYLE = -20;
		public const int GCL_STYLE = -26;
		public const uint GW_OWNER = 4;
		public const uint GA_PARENT = 1;
		public const uint CWP_SKIPINVISIBLE = 0x0001;
		public const uint CWP_SKIPTRANSPARENT = 0x0004;
		public const uint SPI_GETFONTSMOOTHING = 0x004A;
		public const uint SPI_SETFONTSMOOTHING = 0x004B;
		public const uint SPI_GETDROPSHADOW = 0x1024;
		public const uint SPI_SETDROPSHADOW = 0x1025;
		public const uint SPIF_SENDCHANGE = 0x0002;

		[StructLayout(LayoutKind.Sequential)]
		public struct MSLLHOOKSTRUCT {
			public tagPOINT pt;
			public uint mouseData;
			public uint flags;
			public uint time;
			public IntPtr dwExtraInfo;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct KBDLLHOOKSTRUCT {
			public uint vkCode;
			public uint scanCode;
			public uint flags;
			public uint time;
			public IntPtr dwExtraInfo;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct CURSORINFO {
			public int cbSize;
			public int flags;
			public IntPtr hCursor;
			public tagPOINT ptScreenPos;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct ICONINFO {
			public int fIcon;
			public int xHotspot;
			public int yHotspot;
			public IntPtr hbmMask;
			public IntPtr hbmColor;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct BITMAP {
			public int bmType;
			public int bmWidth;
			public int bmHeight;
			public int bmWidthBytes;
			public ushort bmPlanes;
			public ushort bmBitsPixel;
			public IntPtr bmBits;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct BITMAPINFOHEADER {
			public int biSize;
			public int biWidth;
			public int biHeight;
			public ushort biPlanes;
			public ushort biBitCount;
			public uint biCompression;
			public uint biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public uint biClrUsed;
			public uint biClrImportant;
		}

		/// <summary>BITMAPINFO with room for a 256-entry colour table.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct BITMAPINFO {
			public BITMAPINFOHEADER bmiHeader;
			public fixed uint bmiColors[256];
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MOUSEINPUT {
			public int dx;
			public int dy;
			public uint mouseData;
			public uint dwFlags;
			public uint time;
			public IntPtr dwExtraInfo;
		}

		/// <summary>INPUT of type INPUT_MOUSE (the mouse member is the largest of the union).</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct INPUT {
			public uint type;
			public MOUSEINPUT mi;
		}

		public delegate IntPtr LowLevelHookProc(int nCode, IntPtr wParam, IntPtr lParam);

		// ---- user32: hooks
		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SetWindowsHookExW(int idHook, LowLevelHookProc lpfn, IntPtr hMod, uint dwThreadId);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int UnhookWindowsHookEx(IntPtr hhk);
		[DllImport("user32.dll")]
		public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

		/// <summary>Synthesizes input (used by the recorder tests to click through the hooks).</summary>
		[DllImport("user32.dll", SetLastError = true)]
		public static extern uint SendInput(uint cInputs, [In] INPUT[] pInputs, int cbSize);

		// ---- user32: windows
		[DllImport("user32.dll")]
		public static extern HWND__* WindowFromPoint(tagPOINT pt);
		[DllImport("user32.dll")]
		public static extern HWND__* ChildWindowFromPointEx(HWND__* hWnd, tagPOINT pt, uint flags);
		[DllImport("user32.dll")]
		public static extern int ScreenToClient(HWND__* hWnd, tagPOINT* lpPoint);
		[DllImport("user32.dll")]
		public static extern HWND__* GetAncestor(HWND__* hWnd, uint gaFlags);
		[DllImport("user32.dll")]
		public static extern HWND__* GetWindow(HWND__* hWnd, uint uCmd);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int GetWindowRect(HWND__* hWnd, tagRECT* lpRect);
		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int GetClassNameW(HWND__* hWnd, StringBuilder lpClassName, int nMaxCount);
		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern uint RealGetWindowClassW(HWND__* hWnd, StringBuilder ptszClassName, uint cchClassNameMax);
		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int GetWindowTextW(HWND__* hWnd, StringBuilder lpString, int nMaxCount);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int GetWindowTextLengthW(HWND__* hWnd);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int GetWindowLongW(HWND__* hWnd, int nIndex);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern uint GetClassLongW(HWND__* hWnd, int nIndex);
		[DllImport("user32.dll")]
		public static extern int IsWindow(HWND__* hWnd);
		[DllImport("user32.dll")]
		public static extern HWND__* GetDesktopWindow();
		[DllImport("user32.dll")]
		public static extern HWND__* GetForegroundWindow();
		[DllImport("user32.dll")]
		public static extern HWND__* GetDlgItem(HWND__* hDlg, int nIDDlgItem);
		[DllImport("user32.dll")]
		public static extern int GetWindowRgn(HWND__* hWnd, HRGN__* hRgn);

		// ---- user32: cursor, keys, settings
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int GetCursorPos(tagPOINT* lpPoint);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int GetCursorInfo(CURSORINFO* pci);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr CopyIcon(IntPtr hIcon);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int GetIconInfo(IntPtr hIcon, ICONINFO* piconinfo);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int DestroyIcon(IntPtr hIcon);
		[DllImport("user32.dll")]
		public static extern short GetAsyncKeyState(int vKey);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int SystemParametersInfoW(uint uiAction, uint uiParam, void* pvParam, uint fWinIni);

		// ---- user32/gdi32: device contexts
		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int cx, int cy);
		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr h);
		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern int BitBlt(IntPtr hdc, int x, int y, int cx, int cy, IntPtr hdcSrc, int x1, int y1, uint rop);
		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern int GetDIBits(IntPtr hdc, IntPtr hbm, uint start, uint cLines, void* lpvBits, BITMAPINFO* lpbmi, uint usage);
		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern int GetObjectW(IntPtr h, int c, void* pv);
		[DllImport("gdi32.dll")]
		public static extern int DeleteDC(IntPtr hdc);
		[DllImport("gdi32.dll")]
		public static extern int DeleteObject(void* ho);
		[DllImport("gdi32.dll")]
		public static extern int DeleteObject(IntPtr ho);
		[DllImport("gdi32.dll")]
		public static extern HRGN__* CreateRectRgn(int x1, int y1, int x2, int y2);

		// ---- oleacc
		[DllImport("oleacc.dll")]
		public static extern int AccessibleObjectFromPoint(tagPOINT ptScreen, IAccessible** ppacc, tagVARIANT* pvarChild);
		[DllImport("oleacc.dll")]
		public static extern int AccessibleObjectFromWindow(HWND__* hwnd, uint dwId, Guid* riid, void** ppvObject);
		[DllImport("oleacc.dll")]
		public static extern int AccessibleObjectFromEvent(HWND__* hwnd, uint dwId, uint dwChildId, IAccessible** ppacc, tagVARIANT* pvarChild);
		[DllImport("oleacc.dll")]
		public static extern int WindowFromAccessibleObject(IAccessible* pacc, HWND__** phwnd);
		[DllImport("oleacc.dll")]
		public static extern int AccessibleChildren(IAccessible* paccContainer, int iChildStart, int cChildren, tagVARIANT* rgvarChildren, int* pcObtained);
		[DllImport("oleacc.dll", CharSet = CharSet.Unicode)]
		public static extern uint GetRoleTextW(uint lRole, StringBuilder lpszRole, uint cchRoleMax);
		[DllImport("oleacc.dll")]
		public static extern void GetOleaccVersionInfo(uint* pVer, uint* pBuild);

		// ---- oleaut32
		[DllImport("oleaut32.dll")]
		public static extern void VariantInit(tagVARIANT* pvarg);
		[DllImport("oleaut32.dll")]
		public static extern int VariantClear(tagVARIANT* pvarg);
		[DllImport("oleaut32.dll")]
		public static extern void SysFreeString(char* bstr);

	}

	/// <summary>
	/// Small helpers over the native functions used by <see cref="Accessible"/> and the target infos.
	/// </summary>
	public static unsafe class FuncHelper {
		public static void VariantInit(tagVARIANT* pvar) {
			NativeMethods.VariantInit(pvar);
		}

		public static void VariantClear(tagVARIANT* pvar) {
			NativeMethods.VariantClear(pvar);
		}

		public static void GetOleaccVersionInfo(uint* pdwVer, uint* pdwBuild) {
			NativeMethods.GetOleaccVersionInfo(pdwVer, pdwBuild);
		}

		public static void ThrowHRException(int hr, string msg) {
			var err = Marshal.GetExceptionForHR(hr);
			if (err == null)
				throw new COMException(msg, hr);
			throw new COMException(msg + ": " + err.Message, hr);
		}

		public static HWND__* GetDesktopWindow() {
			return NativeMethods.GetDesktopWindow();
		}
	}
}
