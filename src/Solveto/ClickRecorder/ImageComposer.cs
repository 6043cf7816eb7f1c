/*
 * Builds one bitmap from images and icons drawn at points in an outer coordinate space. The bitmap
 * sits at _LeftTopOfBitmap in that space and, while auto-extend is on, grows to the union of
 * everything drawn. SetBoundsCore reallocates the bitmap and copies the old pixels across.
 * GetGraphics caches a Graphics translated so callers draw in outer coordinates. Paths that
 * reallocate, expose or detach the bitmap dispose that Graphics first.
 */
using Solveto.Drawing;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Solveto.Win32;

namespace Solveto.ClickRecorder
{
    public class ImageComposer : DisposableObject
    {

        private Point _LeftTopOfBitmap;
        private Bitmap _Bitmap;
        private Color _BackgroundColor;
        private bool _IsAutoExtendDisabled;


        //--------------------------------------
        #region DISPOSE

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeBitmap();
            }
            base.Dispose(disposing);
        }

        #endregion


        //--------------------------------------
        #region PROPERTY

        public bool IsEmpty { get { return (_Bitmap == null); } }

        /// <summary>
        /// The composer still owns the bitmap. Dropping the cached Graphics means a later
        /// GetGraphics creates a new one.
        /// </summary>
        public Bitmap GetBitmap()
        {
            DisposeGraphics();
            return _Bitmap;
        }

        /// <summary>
        /// Hands ownership to the caller and leaves the composer empty, so the next DrawImage
        /// starts a new bitmap at its own point.
        /// </summary>
        public Bitmap DetachBitmap()
        {
            Bitmap result = this._Bitmap;
            if (result == null)
                return null;
            DisposeGraphics();
            _Bitmap = null;
            return result;
        }

        private void DisposeBitmap()
        {
            DisposeGraphics();
            DisposableHelper.TryDispose(ref _Bitmap);
        }
        #endregion


        //--------------------------------------
        #region COLOR

        public Color BackgroundColor
        {
            // Read only when a bitmap is created or enlarged, so changing it does not repaint the
            // current bitmap. An alpha of 0 leaves new area transparent.
            get { return _BackgroundColor; }
            set
            {
                Color current = _BackgroundColor;
                if (value.Equals(current))
                    return;
                _BackgroundColor = value;
            }
        }
        #endregion


        //--------------------------------------
        #region PT and SIZE

        public Rectangle Bounds
        {
            get
            {
                Bitmap bm = this._Bitmap;
                if (bm == null)
                    return Rectangle.Empty;
                return new Rectangle(_LeftTopOfBitmap, bm.Size);
            }
        }

        /// <summary>
        /// Example: with the bitmap at (100, 50), the outer point (130, 60) becomes (30, 10).
        /// </summary>
        private void TranslateToBitmapCoordinate(ref Point pt)
        {
            pt.X -= _LeftTopOfBitmap.X;
            pt.Y -= _LeftTopOfBitmap.Y;
        }
        #endregion


        //--------------------------------------
        #region SET BOUNDS
        //--------------------------------------

        public void SetBounds(Rectangle value)
        {
            // Non-positive sizes are logged and ignored here, whereas SetBoundsCore throws for
            // them.
            if (value.Width <= 0 || value.Height <= 0)
            {
                Logging.Fail("ImageComposer.UnionBounds({0})", value);
                return;
            }
            SetBoundsCore(value);
        }

        /// <summary>
        /// Creates a 32bpp ARGB bitmap of the new size, cleared to the background when its alpha
        /// isn't 0, and draws the old bitmap at its offset from the new origin. Example: an old
        /// bitmap at (10, 10) with new bounds at (0, 5) lands at (10, 5), and anything outside the
        /// new bounds is cut off. The fields are assigned only after the copy, so if allocation or
        /// copying throws, the old bitmap and position remain.
        /// </summary>
        private void SetBoundsCore(Rectangle bounds)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0)
                throw new ArgumentException();

            DisposeGraphics();

            Bitmap bm;
            try
            {
                bm = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
            }
            catch (Exception ex)
            {
                Logging.Fail(ex, "Bitmap({0})", bounds);
                throw;
            }

            // copy
            try
            {
                Color bgcol = this.BackgroundColor;
                Bitmap current = this._Bitmap;
                if (current != null)
                {
                    using (Graphics dGraphics = Graphics.FromImage(bm))
                    {
                        if (bgcol.A != 0)
                            dGraphics.Clear(bgcol);
                        Point pt = _LeftTopOfBitmap;
                        pt.Offset(-bounds.Left, -bounds.Top);
                        dGraphics.DrawImage(current, pt);
                    }

                    current.Dispose();
                }
                else if (bgcol.A != 0)
                {
                    using (Graphics dGraphics = Graphics.FromImage(bm))
                    {
                        dGraphics.Clear(bgcol);
                    }
                }
            }
            catch
            {
                bm.Dispose();
                throw;
            }

            _Bitmap = bm;
            _LeftTopOfBitmap = bounds.Location;
        }

        #endregion


        //--------------------------------------
        #region UNION BOUNDS
        //--------------------------------------


        public bool IsAutoExtendBounds
        {
            // Stored inverted, so the field's default of false means auto-extend is on.
            get { return !_IsAutoExtendDisabled; }
            set { _IsAutoExtendDisabled = !value; }
        }

        /// <summary>
        /// Does nothing when value already fits, and an empty composer takes value as it is.
        /// Example: current (0, 0, 100, 100) and value (80, 80, 50, 50) give (0, 0, 130, 130).
        /// </summary>
        private void UnionBounds(Rectangle value)
        {
            if (value.Width <= 0 || value.Height <= 0)
            {
                Logging.Fail("ImageComposer.UnionBounds({0})", value);
                return;
            }
            Rectangle current = this.Bounds;
            if (!current.IsEmpty)
            {
                if (current.Contains(value))
                    return;
                value = Rectangle.Union(current, value);
            }
            Logging.Assert(value.Width >= current.Width && !(value.Height < current.Height), "Current={0}, Value={1}", current, value);
            SetBounds(value);
        }

        #endregion


        //--------------------------------------
        #region DISPOSE GRAPHICS
        //--------------------------------------

        private Graphics _Graphics;

        /// <summary>
        /// The Graphics is translated by minus _LeftTopOfBitmap and stays cached until something
        /// disposes it. Without a bitmap this throws InvalidOperationException.
        /// </summary>
        public Graphics GetGraphics()
        {
            Graphics result = this._Graphics;
            if (result != null)
                return result;

            Bitmap bm = this._Bitmap;
            if (bm == null)
            {
                Logging.Fail("{0}.Bitmap==null", this);
                throw new InvalidOperationException();
            }
            // GDI+ cannot create a Graphics on an indexed-format image, so the bitmap is first
            // re-created at the same bounds in 32bpp ARGB.
            if ((bm.PixelFormat & PixelFormat.Indexed) != 0)
            {
                Rectangle bounds = Bounds;
                SetBoundsCore(bounds); // reset DC
                bm = this._Bitmap;
            }
            result = Graphics.FromImage(bm);
            try
            {
                if (!_LeftTopOfBitmap.Equals(Point.Empty))
                {
                    System.Drawing.Drawing2D.Matrix m = result.Transform;
                    m.Translate(-_LeftTopOfBitmap.X, -_LeftTopOfBitmap.Y);
                    result.Transform = m;
                }
                _Graphics = result;
                return result;
            }
            catch
            {
                result.Dispose();
                throw;
            }
        }



        public void DisposeGraphics()
        {
            DisposableHelper.Dispose(ref _Graphics);
        }

        #endregion


        //--------------------------------------
        #region DRAWING
        //--------------------------------------

        public void DrawImage(Image img, Point pt)
        {
            Logging.ValidateArgumentIsNotNull(img);

            // For the first image, a plain copy at pt suffices when the background is transparent
            // or the image has no alpha. Otherwise the bounds path runs, so the new bitmap is
            // cleared to the background before the image is blended over it.
            if (_Bitmap == null)
            {
                Color bgcol = this.BackgroundColor;
                PixelFormat format = img.PixelFormat;
                if (bgcol.A == 0 || (format & (PixelFormat.Alpha | PixelFormat.PAlpha)) == 0)
                {
                    _Bitmap = new Bitmap(img);
                    _LeftTopOfBitmap = pt;
                    return;
                }
            }
            // With auto-extend off, drawing is clipped to the current bounds, and on an empty
            // composer GetGraphics throws.
            if (IsAutoExtendBounds)
            {
                Rectangle imgBounds = new Rectangle(pt, img.Size);
                UnionBounds(imgBounds);
            }

            Graphics g = GetGraphics();
            g.DrawImage(img, pt);
        }


        /// <summary>
        /// The mask path is tried only when the icon lies wholly inside Bounds. Otherwise, or when
        /// that path declines, Graphics.DrawIcon draws the icon.
        /// </summary>
        public void DrawIcon(Icon icon, Point location)
        {
            Logging.ValidateArgumentIsNotNull(icon);
            if (!Bounds.Contains(new Rectangle(location, icon.Size)))
            {
                Logging.Verbose("ImageComposer.DrawIcon does not support clipping");
            }
            else
            {
                if (TryDrawIconMask(icon.Handle, location))
                    return;
            }

            {
                Graphics g = this.GetGraphics();
                g.DrawIcon(icon, location.X, location.Y);
            }
        }

        /// <summary>
        /// Handles only handles that yield a 1bpp mask and no color bitmap. The mask is drawn
        /// straight into the bitmap in bitmap coordinates, hence the translated point and GetBitmap
        /// dropping the cached Graphics. Returns false, after logging any exception, so DrawIcon
        /// falls back. Both temporary bitmaps are disposed in every case.
        /// </summary>
        private bool TryDrawIconMask(IntPtr hIcon, Point location)
        {
            Bitmap mask = null;
            Bitmap color = null;
            try
            {
                try
                {
                    IconHelper.BitmapsFromHicon(hIcon, out mask, out color);
                    if (mask != null && mask.PixelFormat == PixelFormat.Format1bppIndexed && color == null)
                    {
                        Point pt = location;
                        TranslateToBitmapCoordinate(ref pt);
                        Bitmap dest = GetBitmap();
                        BitmapHelper.DrawIconMask(dest, mask, pt);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Fail(ex, "TryDrawIcon failed");
                    return false;
                }
            }
            finally
            {
                if (mask != null)
                    mask.Dispose();
                if (color != null)
                    color.Dispose();
            }
            return false;
        }
        #endregion
    }
}
