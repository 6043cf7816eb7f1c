using System;
using System.Drawing;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// A collection of <see cref="ImageObject"/>.
    /// </summary>
    public class ImageObjects : System.Collections.ObjectModel.Collection<ImageObject>, IDisposable
    {
        /// <summary>image composer</summary>
        private ImageComposer _ImageComposer;

        /// <summary>destruct</summary>
        ~ImageObjects()
        {
            DisposableHelper.WarnNotDisposed(this);
        }
        /// <summary>Release the image composer.</summary>
        public void Dispose()
        {
            DisposableHelper.Dispose(ref _ImageComposer);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Add a rectangle of a region for the composion image.
        /// </summary>
        /// <param name="bounds">screen coordinate</param>
        public void Add(Rectangle bounds)
        {
            base.Add(new ImageObject(bounds));
        }
        /// <summary>
        /// Add a rectangle of a control for the composion image.
        /// </summary>
        /// <param name="target">UI element</param>
        public void Add(TargetInfo target)
        {
            var bounds = target.BoundsClippedByParents;
            if (DrawingHelper.IsEmptySize(bounds))
            {
                Logging.Verbose("{0}.Bounds.IsEmpty, ignored", target);
                return;
            }

            base.Add(new TargetInfoImageObject(target, bounds));
        }
        /// <summary>
        /// Add a window captured image for the composion image.
        /// </summary>
        /// <param name="image">captured image with translucent</param>
        public void Add(ScreenImage image)
        {
            var composer = GetImageComposer();
            composer.DrawImage(image.Bitmap, image.Location);
        }
        /// <summary>
        /// Find image object includes the point. Search from the last added object.
        /// </summary>
        /// <param name="pt">screen coordinate</param>
        /// <returns>object which the point is included in the object bounds</returns>
        public ImageObject Find(Point pt)
        {
            for (int nIndex = this.Count - 1; nIndex >= 0; nIndex--)
            {
                ImageObject io = this[nIndex];
                if (io.HitTest(pt))
                    return io;
            }
            return null;
        }
        /// <summary>
        /// Snap the point to object bounds. If it is close to the point of interest in a predetermined distance, then it moves point.
        /// </summary>
        /// <param name="pt">screen coordinate</param>
        /// <param name="snapMax">predetermined snap distance</param>
        /// <returns>new point</returns>
        public Point Snap(Point pt, int snapMax)
        {
            int dmx = snapMax;
            int dmy = snapMax;
            Point ptn = pt;
            for (int nIndex = 0, nCount = this.Count; nIndex < nCount; nIndex++)
            {
                var io = this[nIndex];
                if (io.IsSnap)
                {
                    var rcb = io.Bounds;
                    int v0 = rcb.Top - snapMax;
                    int v1 = rcb.Bottom + snapMax;
                    ptn.X = SnapLine(ptn.X, pt.X, rcb.Left, pt.Y, v0, v1, ref dmx);
                    ptn.X = SnapLine(ptn.X, pt.X, rcb.Right, pt.Y, v0, v1, ref dmx);

                    int h0 = rcb.Left - snapMax;
                    int h1 = rcb.Right + snapMax;
                    ptn.Y = SnapLine(ptn.Y, pt.Y, rcb.Top, pt.X, h0, h1, ref dmy);
                    ptn.Y = SnapLine(ptn.Y, pt.Y, rcb.Bottom, pt.X, h0, h1, ref dmy);
                }
            }
            return ptn;
        }
        /// <summary>
        /// Gets the snapped coordinate which is the target is close to the original value, when the distance is between vfrom and vto.
        /// </summary>
        /// <param name="current">current point value</param>
        /// <param name="original">original test point value</param>
        /// <param name="target">the closest snapping</param>
        /// <param name="v">the value of an edge paralell to the snapping line</param>
        /// <param name="vfrom">the edge minimum</param>
        /// <param name="vto">the edge maximum</param>
        /// <param name="pmin">current minimum distance</param>
        /// <returns>After snapping value</returns>
        private static int SnapLine(int current, int original, int target, int v, int vfrom, int vto, ref int pmin)
        {
            if (v < vfrom || v > vto)
                return current;
            int d = Math.Abs(original - target);
            if (d > pmin)
                return current;
            pmin = d;
            return target;
        }
        /// <summary>Gets whether this object is empty or not. Spend ~0.01 microsec.</summary>
        public bool IsEmpty
        {
            get
            {
                var ic = _ImageComposer;
                return ic == null || ic.IsEmpty;
            }
        }
        /// <summary>
        /// Gets or sets the background color used for the image.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                var ic = _ImageComposer;
                return ic != null ? ic.BackgroundColor : Color.Transparent;
            }
            set
            {
                var ic = _ImageComposer;
                if (ic == null)
                {
                    if (value.A == 0)
                        return;
                }
                ic = GetImageComposer();
                ic.BackgroundColor = value;
            }
        }
        /// <summary>Gets the image composer, creating it if not yet.</summary>
        /// <returns>image composer</returns>
        public ImageComposer GetImageComposer()
        {
            var ic = _ImageComposer;
            if (ic != null)
                return ic;
            _ImageComposer = (ic = new ImageComposer());
            return ic;
        }
        /// <summary>Gets a composion image.</summary>
        /// <returns>image maybe <see langword="null"/></returns>
        public Image GetImage()
        {
            var ic = _ImageComposer;
            return ic != null ? ic.GetBitmap() : null;
        }
        /// <summary>Gets a composion image and clear the image in this instance.</summary>
        /// <returns>image maybe <see langword="null"/></returns>
        public Image DetachImage()
        {
            var ic = _ImageComposer;
            return ic != null ? ic.DetachBitmap() : null;
        }
        /// <summary>
        /// Gets the offset value from screen coordinate to image coordinate.
        /// </summary>
        public Point ImageOffset
        {
            get
            {
                var ic = _ImageComposer;
                return ic == null ? Point.Empty : ic.Bounds.Location;
            }
        }
        /// <summary>
        /// Convert screen coordinate to image composion coordinate.
        /// </summary>
        /// <param name="rc">screen coordinate</param>
        /// <returns>converted image coordinate</returns>
        public Rectangle ToImage(Rectangle rc)
        {
            var ofs = this.ImageOffset;
            rc.Offset(-ofs.X, -ofs.Y);
            return rc;
        }
        /// <summary>
        /// Convert image composion coordinate to screen coordinate.
        /// </summary>
        /// <param name="pt">image coordinate</param>
        public void FromImage(ref Point pt)
        {
            var ofs = this.ImageOffset;
            pt.Offset(ofs);
        }
    }
}
