using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Solveto.ClickRecorder;
using Solveto.Win32;
using Solveto.Drawing;

namespace Solveto.ClickRecorder {
	/// <summary>
	/// The image of a mouse cursor (HCURSOR) with its hot spot, read once from GDI and kept as a managed bitmap.
	/// Captured cursors are cached by handle.
	/// </summary>
	[Serializable]
	[DataContract(IsReference = true)]
	public unsafe class CursorImage : IDisposable {
		private const int CURSOR_SHOWING = 0x00000001;

		[NonSerialized]
		private IntPtr _Handle;
		[DataMember(Name = "Hotspot")]
		private Point _Hotspot;
		[DataMember(Name = "Bitmap")]
		private Bitmap _Bitmap;

		private static readonly Dictionary<IntPtr, CursorImage> _Cache = new Dictionary<IntPtr, CursorImage>();

		private CursorImage(IntPtr hCursor, Point hotspot, Bitmap bmp) {
			_Handle = hCursor;
			_Hotspot = hotspot;
			_Bitmap = bmp;
		}

		/// <summary>HCURSOR this image was read from (zero after deserialization).</summary>
		public IntPtr Handle {
			get { return _Handle; }
		}

		public Point Hotspot {
			get { return _Hotspot; }
		}

		public Size Size {
			get { return _Bitmap == null ? Size.Empty : _Bitmap.Size; }
		}

		/// <summary>ARGB image of the cursor.</summary>
		public Bitmap Bitmap {
			get { return _Bitmap; }
		}

		/// <summary>Screen position of the cursor (GetCursorPos).</summary>
		public static Point GetCursorPosition() {
			tagPOINT pt;
			if (NativeMethods.GetCursorPos(&pt) == 0)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			return new Point(pt.x, pt.y);
		}

		/// <summary>
		/// Captures the current cursor (GetCursorInfo). Returns null if the cursor is hidden.
		/// </summary>
		public static CursorImage CaptureCurrent(out Point position) {
			NativeMethods.CURSORINFO ci = new NativeMethods.CURSORINFO();
			ci.cbSize = sizeof(NativeMethods.CURSORINFO);
			if (NativeMethods.GetCursorInfo(&ci) == 0)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			position = new Point(ci.ptScreenPos.x, ci.ptScreenPos.y);
			if ((ci.flags & CURSOR_SHOWING) == 0 || ci.hCursor == IntPtr.Zero)
				return null;
			return FromHcursor(ci.hCursor);
		}

		/// <summary>The (cached) image of a cursor handle.</summary>
		public static CursorImage FromHcursor(IntPtr hCursor) {
			if (hCursor == IntPtr.Zero)
				throw new ArgumentNullException("hCursor");
			CursorImage ci;
			lock (_Cache) {
				if (_Cache.TryGetValue(hCursor, out ci) && ci._Bitmap != null)
					return ci;
			}
			// copy first: the cursor of another process can be destroyed while we read it.
			IntPtr hCopy = NativeMethods.CopyIcon(hCursor);
			if (hCopy == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			try {
				Point hotspot;
				Bitmap bmp = IconHelper.ArgbBitmapFromHicon(hCopy, out hotspot);
				ci = new CursorImage(hCursor, hotspot, bmp);
			} finally {
				NativeMethods.DestroyIcon(hCopy);
			}
			lock (_Cache) {
				_Cache[hCursor] = ci;
			}
			return ci;
		}

		/// <summary>Bounds of the cursor image when its hot spot is at pt.</summary>
		public Rectangle GetBounds(Point pt) {
			return new Rectangle(pt.X - _Hotspot.X, pt.Y - _Hotspot.Y, Size.Width, Size.Height);
		}

		/// <summary>Draws the cursor with its hot spot at pt.</summary>
		public void DrawCursorTo(Graphics g, Point pt) {
			var bmp = _Bitmap;
			if (bmp == null) return;
			g.DrawImage(bmp, GetBounds(pt));
		}

		public static void DisposeAndClearCache() {
			CursorImage[] rg;
			lock (_Cache) {
				rg = new CursorImage[_Cache.Count];
				_Cache.Values.CopyTo(rg, 0);
				_Cache.Clear();
			}
			foreach (var ci in rg)
				ci.Dispose();
		}

		public void Dispose() {
			DisposableHelper.Dispose(ref _Bitmap);
		}
	}
}

namespace Solveto.Drawing {
	/// <summary>
	/// Reads icons and cursors (HICON) into managed bitmaps through GetIconInfo and GetDIBits.
	/// </summary>
	public static unsafe class IconHelper {
		/// <summary>
		/// The mask and colour bitmaps of an icon. For a monochrome icon, <paramref name="mask"/> is a 1bpp bitmap of
		/// twice the height (AND mask over XOR mask) and <paramref name="color"/> is null.
		/// </summary>
		public static void BitmapsFromHicon(IntPtr hIcon, out Bitmap mask, out Bitmap color) {
			mask = null;
			color = null;
			NativeMethods.ICONINFO ii;
			if (NativeMethods.GetIconInfo(hIcon, &ii) == 0)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			try {
				var hdc = NativeMethods.CreateCompatibleDC(IntPtr.Zero);
				if (hdc == IntPtr.Zero)
					throw new Win32Exception(Marshal.GetLastWin32Error());
				try {
					if (ii.hbmMask != IntPtr.Zero) {
						var bm = GdiMemoryDeviceContext.GetBitmapInfo(ii.hbmMask);
						mask = GdiMemoryDeviceContext.MonochromeBitmapFromHbitmap(hdc, ii.hbmMask, bm.bmWidth, bm.bmHeight);
					}
					if (ii.hbmColor != IntPtr.Zero) {
						var bm = GdiMemoryDeviceContext.GetBitmapInfo(ii.hbmColor);
						color = GdiMemoryDeviceContext.BitmapFromHbitmap(hdc, ii.hbmColor, bm.bmWidth, bm.bmHeight, PixelFormat.Format32bppArgb);
					}
				} finally {
					NativeMethods.DeleteDC(hdc);
				}
			} catch {
				DisposableHelper.TryDispose(ref mask);
				DisposableHelper.TryDispose(ref color);
				throw;
			} finally {
				if (ii.hbmMask != IntPtr.Zero) NativeMethods.DeleteObject(ii.hbmMask);
				if (ii.hbmColor != IntPtr.Zero) NativeMethods.DeleteObject(ii.hbmColor);
			}
		}

		/// <summary>One ARGB bitmap of an icon or cursor (mask applied) and its hot spot.</summary>
		public static Bitmap ArgbBitmapFromHicon(IntPtr hIcon, out Point hotspot) {
			NativeMethods.ICONINFO ii;
			if (NativeMethods.GetIconInfo(hIcon, &ii) == 0)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			hotspot = new Point(ii.xHotspot, ii.yHotspot);
			if (ii.hbmMask != IntPtr.Zero) NativeMethods.DeleteObject(ii.hbmMask);
			if (ii.hbmColor != IntPtr.Zero) NativeMethods.DeleteObject(ii.hbmColor);

			Bitmap mask, color;
			BitmapsFromHicon(hIcon, out mask, out color);
			try {
				if (mask == null && color == null)
					return null;
				int cx = (color ?? mask).Width;
				int cy = color != null ? color.Height : mask.Height / 2;
				var result = new Bitmap(cx, cy, PixelFormat.Format32bppArgb);
				bool colorHasAlpha = color != null && HasAlpha(color);
				for (int y = 0; y < cy; ++y) {
					for (int x = 0; x < cx; ++x) {
						bool and = mask != null && y < mask.Height && mask.GetPixel(x, y).R != 0;
						Color c;
						if (color != null) {
							var cc = color.GetPixel(x, y);
							if (colorHasAlpha)
								c = cc;
							else
								c = and ? Color.Transparent : Color.FromArgb(255, cc);
						} else {
							bool xor = mask.GetPixel(x, y + cy).R != 0;
							if (and)
								c = xor ? Color.Black /* inverted screen */ : Color.Transparent;
							else
								c = xor ? Color.White : Color.Black;
						}
						result.SetPixel(x, y, c);
					}
				}
				return result;
			} finally {
				DisposableHelper.TryDispose(ref mask);
				DisposableHelper.TryDispose(ref color);
			}
		}

		private static bool HasAlpha(Bitmap bmp) {
			for (int y = 0; y < bmp.Height; ++y)
				for (int x = 0; x < bmp.Width; ++x)
					if (bmp.GetPixel(x, y).A != 0) return true;
			return false;
		}
	}
}
