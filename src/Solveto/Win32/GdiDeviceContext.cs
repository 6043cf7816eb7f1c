using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Solveto.ClickRecorder;

namespace Solveto.Win32 {
	/// <summary>
	/// A GDI device context (HDC) owned by this object.
	/// </summary>
	public abstract class GdiDeviceContext : DisposableObject {
		private IntPtr _Handle;

		protected GdiDeviceContext(IntPtr hdc) {
			if (hdc == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			_Handle = hdc;
		}

		public IntPtr Handle {
			get { return _Handle; }
		}

		/// <summary>Screen position of the DC's (0,0).</summary>
		public virtual Point Origin {
			get { return Point.Empty; }
		}

		protected abstract void ReleaseHandle(IntPtr hdc);

		protected override void Dispose(bool disposing) {
			var hdc = _Handle;
			if (hdc != IntPtr.Zero) {
				_Handle = IntPtr.Zero;
				ReleaseHandle(hdc);
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// The DC of a whole window (GetWindowDC/ReleaseDC). For the desktop window it is the screen.
	/// </summary>
	public class GdiWindowDeviceContext : GdiDeviceContext {
		private readonly IntPtr _hWnd;
		private readonly Point _Origin;

		private GdiWindowDeviceContext(IntPtr hWnd, IntPtr hdc, Point origin)
			: base(hdc) {
			_hWnd = hWnd;
			_Origin = origin;
		}

		public static unsafe GdiWindowDeviceContext FromHwnd(IntPtr hWnd) {
			tagRECT rc;
			if (NativeMethods.GetWindowRect((HWND__*)hWnd.ToPointer(), &rc) == 0)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			var hdc = NativeMethods.GetWindowDC(hWnd);
			return new GdiWindowDeviceContext(hWnd, hdc, new Point(rc.left, rc.top));
		}

		public IntPtr Hwnd {
			get { return _hWnd; }
		}

		public override Point Origin {
			get { return _Origin; }
		}

		protected override void ReleaseHandle(IntPtr hdc) {
			NativeMethods.ReleaseDC(_hWnd, hdc);
		}
	}

	/// <summary>
	/// A memory DC (CreateCompatibleDC/DeleteDC) and the screen capture done through it.
	/// </summary>
	public class GdiMemoryDeviceContext : GdiDeviceContext {
		private const uint SRCCOPY = 0x00CC0020;
		private const uint CAPTUREBLT = 0x40000000;

		private GdiMemoryDeviceContext(IntPtr hdc)
			: base(hdc) {
		}

		public static GdiMemoryDeviceContext CreateCompatible(GdiDeviceContext dc) {
			return new GdiMemoryDeviceContext(NativeMethods.CreateCompatibleDC(dc == null ? IntPtr.Zero : dc.Handle));
		}

		protected override void ReleaseHandle(IntPtr hdc) {
			NativeMethods.DeleteDC(hdc);
		}

		/// <summary>Copies the screen area <paramref name="boundsScreen"/> as seen through the window DC of hwnd.</summary>
		public static Bitmap CaptureScreenToBitmap(IntPtr hwnd, Rectangle boundsScreen) {
			using (var dc = GdiWindowDeviceContext.FromHwnd(hwnd)) {
				return CaptureScreenToBitmap(dc, boundsScreen);
			}
		}

		/// <summary>BitBlt (SRCCOPY | CAPTUREBLT) of <paramref name="boundsScreen"/> from dc into a new 32bpp Bitmap.</summary>
		public static Bitmap CaptureScreenToBitmap(GdiDeviceContext dc, Rectangle boundsScreen) {
			Logging.ValidateArgumentIsNotNull(dc, "dc");
			int cx = boundsScreen.Width, cy = boundsScreen.Height;
			if (cx <= 0 || cy <= 0)
				throw new ArgumentException("boundsScreen");
			using (var mem = CreateCompatible(dc)) {
				var hbm = NativeMethods.CreateCompatibleBitmap(dc.Handle, cx, cy);
				if (hbm == IntPtr.Zero)
					throw new Win32Exception(Marshal.GetLastWin32Error());
				try {
					var old = NativeMethods.SelectObject(mem.Handle, hbm);
					try {
						var origin = dc.Origin;
						if (NativeMethods.BitBlt(mem.Handle, 0, 0, cx, cy, dc.Handle,
							boundsScreen.X - origin.X, boundsScreen.Y - origin.Y, SRCCOPY | CAPTUREBLT) == 0)
							throw new Win32Exception(Marshal.GetLastWin32Error());
					} finally {
						NativeMethods.SelectObject(mem.Handle, old);
					}
					return BitmapFromHbitmap(mem.Handle, hbm, cx, cy, PixelFormat.Format32bppRgb);
				} finally {
					NativeMethods.DeleteObject(hbm);
				}
			}
		}

		/// <summary>Reads a GDI bitmap (not selected in any DC) with GetDIBits into a new 32bpp Bitmap.</summary>
		internal static unsafe Bitmap BitmapFromHbitmap(IntPtr hdc, IntPtr hbm, int cx, int cy, PixelFormat format) {
			var bmp = new Bitmap(cx, cy, format);
			try {
				var bd = bmp.LockBits(new Rectangle(0, 0, cx, cy), ImageLockMode.WriteOnly, format);
				try {
					NativeMethods.BITMAPINFO bmi = new NativeMethods.BITMAPINFO();
					bmi.bmiHeader.biSize = sizeof(NativeMethods.BITMAPINFOHEADER);
					bmi.bmiHeader.biWidth = cx;
					bmi.bmiHeader.biHeight = -cy; // top-down
					bmi.bmiHeader.biPlanes = 1;
					bmi.bmiHeader.biBitCount = 32;
					bmi.bmiHeader.biCompression = 0; // BI_RGB
					if (bd.Stride == cx * 4) {
						if (NativeMethods.GetDIBits(hdc, hbm, 0, (uint)cy, bd.Scan0.ToPointer(), &bmi, 0) == 0)
							throw new Win32Exception(Marshal.GetLastWin32Error());
					} else {
						var buf = new byte[cx * 4 * cy];
						fixed (byte* p = buf) {
							if (NativeMethods.GetDIBits(hdc, hbm, 0, (uint)cy, p, &bmi, 0) == 0)
								throw new Win32Exception(Marshal.GetLastWin32Error());
							for (int y = 0; y < cy; ++y)
								Marshal.Copy(buf, y * cx * 4, bd.Scan0 + y * bd.Stride, cx * 4);
						}
					}
				} finally {
					bmp.UnlockBits(bd);
				}
			} catch {
				bmp.Dispose();
				throw;
			}
			return bmp;
		}

		/// <summary>Reads the bits of a monochrome GDI bitmap into a new 1bpp indexed Bitmap (palette black/white).</summary>
		internal static unsafe Bitmap MonochromeBitmapFromHbitmap(IntPtr hdc, IntPtr hbm, int cx, int cy) {
			var bmp = new Bitmap(cx, cy, PixelFormat.Format1bppIndexed);
			try {
				var bd = bmp.LockBits(new Rectangle(0, 0, cx, cy), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
				try {
					NativeMethods.BITMAPINFO bmi = new NativeMethods.BITMAPINFO();
					bmi.bmiHeader.biSize = sizeof(NativeMethods.BITMAPINFOHEADER);
					bmi.bmiHeader.biWidth = cx;
					bmi.bmiHeader.biHeight = -cy;
					bmi.bmiHeader.biPlanes = 1;
					bmi.bmiHeader.biBitCount = 1;
					bmi.bmiHeader.biCompression = 0;
					int stride = ((cx + 31) / 32) * 4; // DIB rows are DWORD aligned
					var buf = new byte[stride * cy];
					fixed (byte* p = buf) {
						if (NativeMethods.GetDIBits(hdc, hbm, 0, (uint)cy, p, &bmi, 0) == 0)
							throw new Win32Exception(Marshal.GetLastWin32Error());
					}
					int n = Math.Min(stride, bd.Stride);
					for (int y = 0; y < cy; ++y)
						Marshal.Copy(buf, y * stride, bd.Scan0 + y * bd.Stride, n);
				} finally {
					bmp.UnlockBits(bd);
				}
			} catch {
				bmp.Dispose();
				throw;
			}
			return bmp;
		}

		/// <summary>Size and bit depth of a GDI bitmap.</summary>
		internal static unsafe NativeMethods.BITMAP GetBitmapInfo(IntPtr hbm) {
			NativeMethods.BITMAP bm;
			if (NativeMethods.GetObjectW(hbm, sizeof(NativeMethods.BITMAP), &bm) == 0)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			return bm;
		}
	}
}
