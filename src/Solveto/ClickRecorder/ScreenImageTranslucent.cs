using System;
using Solveto.Win32;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// Background image drawn by WM_PRINT cannot have alpha channel.
    /// This class implements to create a translucent image by several methods.
    /// </summary>
    [Serializable]
    public class ScreenImageTranslucent : ScreenImage
    {
        /// <summary>A white image for background. Use to create a translucent image by subtracting this image from another image.</summary>
        private static Form _WhiteBackground;
        /// <summary>A black image for background. Use to create a translucent image by subtracting this image from another image.</summary>
        private static Form _BlackBackground;
        /// <summary>The image captured over the <see cref="_WhiteBackground"/>.</summary>
        [NonSerialized()]
        private Bitmap _WhiteBitmap;
        /// <summary>The image captured over the <see cref="_BlackBackground"/>.</summary>
        [NonSerialized()]
        private Bitmap _BlackBitmap;

        public ScreenImageTranslucent()
        {
        }
        protected ScreenImageTranslucent(Point location, Bitmap bmpw, Bitmap bmpb) : base(null, location)
        {
            _WhiteBitmap = bmpw;
            _BlackBitmap = bmpb;
        }
        /// <summary>
        /// Capture the image of the window hWnd as a translucent window with hWndInsertAfter.
        /// </summary>
        /// <param name="hWnd">Window which is not a child or owned window of hWndInsertAfter.</param>
        /// <param name="boundsScreen">Bounds of hWnd.</param>
        /// <returns>新たに確保した translucent image.</returns>
        /// <remarks>In order to reduce to call WM_PRINT, the scroll bars and the expanded area are not cut off.
        /// Therefore, translucent images capture even areas that are located in front of the targeted window.
        /// To workaround this, Insert the white background behind the window and over hWndInsertAfter and capture an image.
        /// And capture an image over the black background. Then remove the common area of these two images.
        /// </remarks>
        public static ScreenImageTranslucent CaptureScreenImageTranslucent(IntPtr hWnd, Rectangle boundsScreen)
        {
            var hwndInsertAfter = WinUser.GetDesktopWindow();
            using (var dc = GdiWindowDeviceContext.FromHwnd(hwndInsertAfter))
            {
                Bitmap bmpw = null;
                Bitmap bmpb = null;
                try
                {
                    var bgWhite = _WhiteBackground ?? (_WhiteBackground = new Form() { BackColor = Color.White, FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false });
                    bmpw = CaptureScreenImageTranslucent(dc, boundsScreen, bgWhite, hWnd);

                    var bgBlack = _BlackBackground ?? (_BlackBackground = new Form() { BackColor = Color.Black, FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false });
                    bmpb = CaptureScreenImageTranslucent(dc, boundsScreen, bgBlack, hWnd);

                    return new ScreenImageTranslucent(boundsScreen.Location, bmpw, bmpb);
                }
                catch
                {
                    if (bmpw != null)
                        bmpw.Dispose();
                    if (bmpb != null)
                        bmpb.Dispose();
                    throw;
                }
            }
        }
        private static Bitmap CaptureScreenImageTranslucent(GdiDeviceContext dc, Rectangle boundsScreen, Form bg, IntPtr hWndInsertAfter)
        {
            WinUser.SetWindowPos(bg.Handle, hWndInsertAfter, boundsScreen,
                 WinUser.SetWindowPosFlags.SWP_SHOWWINDOW | WinUser.SetWindowPosFlags.SWP_NOACTIVATE);
            try
            {
                return GdiMemoryDeviceContext.CaptureScreenToBitmap(dc, boundsScreen);
            }
            finally
            {
                bg.Hide();
            }
        }
        protected override Bitmap GetBitmap()
        {
            var bmpw = _WhiteBitmap;
            if (bmpw != null)
            {
                var bmpb = _BlackBitmap; Logging.Assert(bmpb != null, "BlackBitmap");
                var bmpt = CalculateTranslucency(bmpw, bmpb);
                DisposeOriginalBitmaps();
                return bmpt;
            }
            return base.GetBitmap();
        }
        protected override void DisposeImage()
        {
            DisposeOriginalBitmaps();
            base.DisposeImage();
        }
        private void DisposeOriginalBitmaps()
        {
            DisposableHelper.Dispose(ref _WhiteBitmap);
            DisposableHelper.Dispose(ref _BlackBitmap);
        }
        /// <summary>
        /// Calculate the translucency by the captured image over the white background and the image over the black background.
        /// </summary>
        /// <param name="bmpw">captured image over the white background</param>
        /// <param name="bmpb">captured image over the black background</param>
        /// <returns>A bitmap having translucent pixels.</returns>
        private static Bitmap CalculateTranslucency(Bitmap bmpw, Bitmap bmpb)
        {
            Rectangle rc = new Rectangle(Point.Empty, bmpw.Size);
            if (rc.Size != bmpb.Size)
            {
                Logging.Fail("bmpw={0}, bmpb={1}", rc.Size, bmpb.Size);
                throw new ArgumentException();
            }

            // PixelFormat must be same to use BitmapData.Clone(ImageLockMode) method to change the LockMode.
            var pixelFormat = PixelFormat.Format32bppPArgb;
            var bmp = bmpw.Clone(rc, pixelFormat);
            try
            {
                var bd1 = bmp.LockBits(rc, ImageLockMode.ReadWrite, pixelFormat);
                try
                {
                    var bd0 = bmpb.LockBits(rc, ImageLockMode.ReadOnly, pixelFormat);
                    try
                    {
                        CalculateTranslucency(bd1, bd0);
                    }
                    finally
                    {
                        bmpb.UnlockBits(bd0);
                    }
                }
                finally
                {
                    bmp.UnlockBits(bd1);
                }
            }
            catch
            {
                bmp.Dispose();
                throw;
            }
            return bmp;
        }
        /// <summary>
        /// Calculate the translucency by the captured image over the white background and the image over the black background.
        /// </summary>
        /// <param name="bmp1">captured image data over the white background, receives the result</param>
        /// <param name="bmp0">captured image data over the black background</param>
        /// <remarks>
        /// Compare over-white image with over-black image. If NOT match, translucent colors are detected.
        /// pc * alpha + (1-alpha) * bw = obw
        /// pc * alpha + (1-alpha) * bb = obb
        /// alpha = 1 - (bw - bb) / 255
        /// </remarks>
        private static unsafe void CalculateTranslucency(BitmapData bmp1, BitmapData bmp0)
        {
            byte* endWhite = (byte*)bmp1.Scan0.ToPointer() + (bmp1.Stride * bmp1.Height);
            byte* pWhite = (byte*)bmp1.Scan0.ToPointer();
            byte* pBlack = (byte*)bmp0.Scan0.ToPointer();
            for (; pWhite != endWhite; pWhite += bmp1.Stride, pBlack += bmp0.Stride)
            {
                uint* pixWhite = (uint*)pWhite;
                uint* pixWhiteEnd = pixWhite + bmp1.Width;
                uint* pixBlack = (uint*)pBlack;
                for (; pixWhite < pixWhiteEnd; ++pixWhite, ++pixBlack)
                {
                    uint c1 = *pixWhite; Logging.Assert((c1 & 0xFF000000) == 0xFF000000, "c1={0:X8}", c1);
                    uint c0 = *pixBlack; Logging.Assert((c0 & 0xFF000000) == 0xFF000000, "c0={0:X8}", c0);

                    if (c1 != c0)
                    {
                        uint b1 = c1 & 0xFF;
                        uint b0 = c0 & 0xFF;

                        uint alpha = b0 - b1 + 255;
                        if (alpha <= 0)
                        {
                            Logging.Assert(alpha == 0, "alpha={0}", alpha);
                            *pixWhite = 0; // alpha = 0, and so the premultiplied colour is 0
                            continue;
                        }
                        else if (alpha > 0xFF)
                        {
                            Logging.Assert(alpha <= 0x1FF, "alpha={0}", alpha);
                            // alpha = 255, just copy target color.
                        }
                        else
                        {
                            *pixWhite = (c0 & 0xFFFFFF) | (alpha << 24);
                        }
                    }
                }
            }
        }
    }
}
