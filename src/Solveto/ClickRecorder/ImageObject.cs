/*
 * Regions of a capture image that pointer code can hit-test, each saying whether it snaps, can be
 * selected, moved or resized, and which cursor it shows. The base class is a plain selectable
 * rectangle. The subclasses tie a region to a TargetInfo, to a capture item's mouse cursor that
 * can be dragged, or to its clip area, which is resized by its border.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Solveto.Drawing;

namespace Solveto.ClickRecorder
{
    public class ImageObject
    {
        public ImageObject(Rectangle bounds)
        {
            Bounds = bounds;
        }

        public Rectangle Bounds { get; protected set; }
        public bool IsEmpty { get { return this.Bounds.IsEmpty; } }

        public virtual bool IsSnap { get { return true; } }
        public virtual bool IsSelectable { get { return true; } }
        public virtual bool IsMovable { get { return false; } }
        public virtual bool IsResizable { get { return false; } }
        public virtual Cursor Cursor { get { return Cursors.Cross; } }
        public virtual bool HitTest(Point pt)
        {
            return Bounds.Contains(pt);
        }

        /// <summary>
        /// The base object cannot move, so this only logs a failure.
        /// </summary>
        public virtual void MoveFromOriginal(Graphics g, int dx, int dy)
        {
            Logging.Fail("MoveFromOriginal not supported");
        }
    }


    public class TargetInfoImageObject : ImageObject
    {
        private readonly TargetInfo _TargetInfo;
        public TargetInfoImageObject(TargetInfo target, Rectangle bounds)
            : base(bounds)
        {
            _TargetInfo = target;
        }

        public TargetInfo TargetInfo { get { return this._TargetInfo; } }
    }


    public class ImageMouseCursorObject : ImageObject
    {
        private readonly CaptureTargetItem _CaptureItem;
        private readonly Point _OriginalMouseLocation;
        public ImageMouseCursorObject(CaptureTargetItem item) : base(item.CursorBounds)
        {
            _CaptureItem = item;
            _OriginalMouseLocation = item.MouseLocation;
        }

        public override bool IsSnap { get { return false; } }
        public override bool IsSelectable { get { return false; } }
        public override bool IsMovable { get { return true; } }
        public override Cursor Cursor
        {
            get
            {
                return Cursors.SizeAll;
            }
        }

        /// <summary>
        /// dx and dy are totals from the location held at construction, so repeated calls during
        /// one drag don't add up. Example: an original of (10, 10) with dx 5 and dy -3 sets (15,
        /// 7). The cursor is redrawn only when a Graphics is given.
        /// </summary>
        public override void MoveFromOriginal(Graphics g, int dx, int dy)
        {
            var item = _CaptureItem;
            Logging.Assert(item != null, "CaptureItem");
            item.MouseLocation = new Point(_OriginalMouseLocation.X + dx, _OriginalMouseLocation.Y + dy);
            if (g != null)
            {
                item.DrawCursorTo(g);
            }
        }
    }


    public class ImageUserAreaObject : ImageObject
    {
        private readonly CaptureTargetItem _CaptureItem;
        /// <summary>
        /// Set by HitTest and read by Cursor and MakeRectangle. Before any hit test it holds the
        /// default value, which equals GrabHandle.None.
        /// </summary>
        private GrabHandle _GrabHandle;

        public ImageUserAreaObject(CaptureTargetItem item)
            : base(item.ClipBounds)
        {
            _CaptureItem = item;
        }

        public override bool IsSnap { get { return false; } }
        public override bool IsResizable { get { return true; } }
        public override Cursor Cursor { get { return _GrabHandle.Cursor; } }
        /// <summary>
        /// True only within the border band that GrabHandle.GetGrabHandle recognises, not in the
        /// interior.
        /// </summary>
        public override bool HitTest(Point pt)
        {
            _GrabHandle = GrabHandle.GetGrabHandle(Bounds, pt);
            return !_GrabHandle.Equals(GrabHandle.None);
        }

        /// <summary>
        /// Must follow a HitTest that returned true; with None, GrabHandle.MakeRectangle throws
        /// InvalidOperationException.
        /// </summary>
        public Rectangle MakeRectangle(Point pt)
        {
            Logging.Assert(!_GrabHandle.Equals(GrabHandle.None), "GrabHandle={0}", _GrabHandle);
            return _GrabHandle.MakeRectangle(Bounds, pt);
        }
    }
}
