using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// A captured action on a UI target: the target chain (<see cref="Targets"/>, clicked element first),
    /// its screen images, the mouse cursor, the user's clip area and the composition with earlier items.
    /// </summary>
    [KnownType(typeof(MsaaTargetInfo))]
    [KnownType(typeof(HwndTargetInfo))]
    [KnownType(typeof(ScreenTargetInfo))]
    [KnownType(typeof(MsaaDelayedTargetInfo))]
    [KnownType(typeof(MsaaDelayedTargetInfoFromPoint))]
    [DataContract(IsReference = true)]
    [Serializable]
    public abstract class CaptureTargetItem : CaptureItem
    {
        [DataMember(Name = "Targets")]
        private TargetInfoCollection _Targets;
        [DataMember(Name = "SourceTarget", EmitDefaultValue = false)]
        private TargetInfo _SourceTarget;
        [DataMember(Name = "HilightTarget", EmitDefaultValue = false)]
        private TargetInfo _HilightTarget;
        [DataMember(Name = "WindowTarget", EmitDefaultValue = false)]
        private TargetInfo _WindowTarget;
        [DataMember(Name = "LastHotTrack", EmitDefaultValue = false)]
        private AccessibleInfo _LastHotTrackAccessibleInfo;
        [DataMember(Name = "MouseLocation")]
        private Point _MouseLocation;
        // saved in document.bin only: CursorImage is not a data contract
        private CursorImage _Cursor;
        [DataMember(Name = "ClipBounds", EmitDefaultValue = false)]
        private Rectangle _ClipBounds;
        [DataMember(Name = "CompositionItems", EmitDefaultValue = false)]
        private int _CompositionItemsCount;
        [DataMember(Name = "CompositionHighlights", EmitDefaultValue = false)]
        private int _CompositionHighlightsCount;

        protected CaptureTargetItem(CaptureItemType type)
            : base(type)
        {
            _Targets = new TargetInfoCollection();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Targets.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>The target chain, innermost (clicked) element first. The recorder fills it.</summary>
        public TargetInfoCollection Targets
        {
            get { return _Targets; }
        }

        /// <summary>The recorded target (one of <see cref="Targets"/>), or null for the first one.</summary>
        public TargetInfo SourceTarget
        {
            get { return _SourceTarget; }
            set { _SourceTarget = value; }
        }

        public TargetInfo SourceTargetOrFirstOrDefault
        {
            get { return _SourceTarget ?? _Targets.FirstOrDefault(); }
        }

        /// <summary>The last hot-tracked menu element, used to phrase menus.</summary>
        public AccessibleInfo LastHotTrackAccessibleInfo
        {
            get { return _LastHotTrackAccessibleInfo; }
            set { _LastHotTrackAccessibleInfo = value; }
        }

        /// <summary>The accessibility infos of the target chain, clicked element first.</summary>
        public IEnumerable<AccessibleInfo> AccessibleInfoList
        {
            get
            {
                var source = SourceTargetOrFirstOrDefault;
                if (source == null)
                    return Enumerable.Empty<AccessibleInfo>();
                return from t in source.ItemsToLast()
                       let aci = t.AccessibleInfo
                       where aci != null
                       select aci;
            }
        }

        /// <summary>Whether both items act on the same UI element.</summary>
        public bool IsTargetSame(CaptureTargetItem item)
        {
            if (item == null)
                return false;
            var t1 = SourceTargetOrFirstOrDefault;
            var t2 = item.SourceTargetOrFirstOrDefault;
            if (t1 == null || t2 == null)
                return false;
            var a1 = t1.AccessibleInfo;
            var a2 = t2.AccessibleInfo;
            if (a1 != null && a2 != null)
                return a1.EqualsObject(a2);
            return t1.Hwnd == t2.Hwnd && t1.Bounds == t2.Bounds && t1.Role == t2.Role
                && string.Equals(t1.Name, t2.Name, StringComparison.Ordinal);
        }

        //--------------------------------------
        #region CURSOR, CLIP

        /// <summary>The mouse point in screen coordinates.</summary>
        public Point MouseLocation
        {
            get { return _MouseLocation; }
            set { _MouseLocation = value; }
        }

        /// <summary>The cursor shown at <see cref="MouseLocation"/>; set by the recorder.</summary>
        public CursorImage Cursor
        {
            get { return _Cursor; }
            set { _Cursor = value; }
        }

        /// <summary>Screen bounds of the cursor image at <see cref="MouseLocation"/>.</summary>
        public Rectangle CursorBounds
        {
            get
            {
                var cursor = _Cursor;
                return cursor != null ? cursor.GetBounds(_MouseLocation) : Rectangle.Empty;
            }
        }

        public void DrawCursorTo(Graphics g)
        {
            var cursor = _Cursor;
            if (cursor != null)
                cursor.DrawCursorTo(g, _MouseLocation);
        }

        /// <summary>The user's clip area in screen coordinates; empty for none.</summary>
        public Rectangle ClipBounds
        {
            get { return _ClipBounds; }
            set { _ClipBounds = value; }
        }

        public override bool HasClip
        {
            get { return !_ClipBounds.IsEmpty; }
        }

        public override void ClearClip()
        {
            _ClipBounds = Rectangle.Empty;
        }

        #endregion

        //--------------------------------------
        #region COMPOSITION

        /// <summary>What earlier items are drawn into this item's image.</summary>
        public CaptureItemCompositionFlags CompositionFlags
        {
            get
            {
                var flags = CaptureItemCompositionFlags.None;
                if (_CompositionItemsCount > 0)
                    flags |= CaptureItemCompositionFlags.Items;
                if (_CompositionHighlightsCount > 0)
                    flags |= CaptureItemCompositionFlags.Highlights;
                return flags;
            }
        }

        public int GetCompositionItemsCount(CaptureItemCompositionFlags flags)
        {
            switch (flags)
            {
                case CaptureItemCompositionFlags.Items:
                    return _CompositionItemsCount;
                case CaptureItemCompositionFlags.Highlights:
                    return _CompositionHighlightsCount;
            }
            Logging.Fail("GetCompositionItemsCount({0})", flags);
            return 0;
        }

        public void SetCompositionItemsCount(CaptureItemCompositionFlags flags, int count)
        {
            if ((flags & CaptureItemCompositionFlags.Items) != 0)
                _CompositionItemsCount = count;
            if ((flags & CaptureItemCompositionFlags.Highlights) != 0)
                _CompositionHighlightsCount = count;
            if (IsAttached)
                RefreshTreeNode();
        }

        /// <summary>Up to count earlier target items, oldest first.</summary>
        IEnumerable<CaptureTargetItem> GetCompositionItems(int count)
        {
            var list = new List<CaptureTargetItem>();
            for (var item = Previous; item != null && list.Count < count; item = item.Previous)
            {
                var cti = item.PrimaryChildRecursiveOrSelf as CaptureTargetItem;
                if (cti != null)
                    list.Add(cti);
            }
            list.Reverse();
            return list;
        }

        #endregion

        //--------------------------------------
        #region IMAGES

        /// <summary>The screen images of the target chain, outermost first (drawing order).</summary>
        public override IEnumerable<ScreenImage> ScreenImages
        {
            get
            {
                return from t in _Targets.Reverse()
                       let si = t.ScreenImage
                       where si != null
                       select si;
            }
        }

        public override bool DisposeImages()
        {
            bool disposed = false;
            foreach (var t in _Targets)
                disposed |= t.DisposeScreenImage();
            return disposed;
        }

        public override void RenderImages(ImageObjects imgobjs, RenderOptions options)
        {
            foreach (var item in GetCompositionItems(_CompositionItemsCount))
                foreach (var si in item.ScreenImages)
                    imgobjs.Add(si);
            foreach (var si in ScreenImages)
                imgobjs.Add(si);
            if (imgobjs.IsEmpty)
                return;

            foreach (var t in _Targets)
                imgobjs.Add(t);

            var composer = imgobjs.GetImageComposer();
            var g = composer.GetGraphics();
            foreach (var item in GetCompositionItems(_CompositionHighlightsCount))
                item.DrawHilight(g);
            if (HilightControl)
                DrawHilight(g);
            if (DrawMouseCursor)
            {
                DrawCursorTo(g);
                imgobjs.Add(new ImageMouseCursorObject(this));
            }

            var area = composer.Bounds;
            var window = _WindowTarget;
            if (window != null)
            {
                var wb = window.BoundsClippedByParents;
                if (!DrawingHelper.IsEmptySize(wb) && area.IntersectsWith(wb))
                    area.Intersect(wb);
            }
            if ((options & RenderOptions.IgnoreClip) == 0)
            {
                if (HasClip && area.IntersectsWith(_ClipBounds))
                    area.Intersect(_ClipBounds);
            }
            else if (HasClip)
            {
                imgobjs.Add(new ImageUserAreaObject(this));
            }
            if (area != composer.Bounds)
                composer.SetBounds(area);
        }

        void DrawHilight(Graphics g)
        {
            var target = HilightTarget;
            if (target == null)
                return;
            var bounds = target.BoundsClippedByParents;
            if (DrawingHelper.IsEmptySize(bounds))
                return;
            using (var pen = new Pen(Color.Red, 2.0F))
            {
                pen.Alignment = PenAlignment.Inset;
                g.DrawRectangle(pen, bounds);
            }
        }

        #endregion

        //--------------------------------------
        #region EXTEND

        /// <summary>The highlighted control: the recorded target unless extended or shrunk.</summary>
        public TargetInfo HilightTarget
        {
            get { return _HilightTarget ?? SourceTargetOrFirstOrDefault; }
        }

        /// <summary>The window whose area the image shows: the outermost imaged window unless extended or shrunk.</summary>
        public TargetInfo WindowTarget
        {
            get { return _WindowTarget ?? _Targets.LastOrDefault(t => t.ScreenImage != null); }
        }

        Rectangle ImagesBounds
        {
            get
            {
                var bounds = Rectangle.Empty;
                foreach (var t in _Targets)
                {
                    if (t.ScreenImage == null)
                        continue;
                    var b = t.BoundsClippedByParents;
                    bounds = bounds.IsEmpty ? b : Rectangle.Union(bounds, b);
                }
                return bounds;
            }
        }

        public override bool ExtendControl(bool isWindow, bool isExtend, bool isTestOnly)
        {
            var current = isWindow ? WindowTarget : HilightTarget;
            if (current == null)
                return false;
            if (isWindow && isExtend && current.BoundsClippedByParents.Contains(ImagesBounds))
                return false;
            var candidate = FindTarget(current, isWindow, isExtend);
            if (candidate == null)
                return false;
            if (isTestOnly)
                return true;
            if (isWindow)
                _WindowTarget = candidate;
            else
                _HilightTarget = candidate;
            return true;
        }

        /// <summary>The next outer (extend) or inner (shrink) visible target whose bounds differ.</summary>
        static TargetInfo FindTarget(TargetInfo current, bool isWindow, bool isExtend)
        {
            var bounds = current.BoundsClippedByParents;
            for (var t = isExtend ? current.Next : current.Previous; t != null; t = isExtend ? t.Next : t.Previous)
            {
                if (!t.IsVisible)
                    continue;
                var b = t.BoundsClippedByParents;
                if (DrawingHelper.IsEmptySize(b) || b.Equals(bounds))
                    continue;
                if (isWindow && (t.Hwnd == IntPtr.Zero || t.Hwnd == current.Hwnd))
                    continue;
                return t;
            }
            return null;
        }

        #endregion

        public override void GetHintText(IList<string> list)
        {
            base.GetHintText(list);
            if (_Targets.OfType<MsaaTargetInfo>().Any(t => t.IsHwndInvalid))
                list.Add(BaseResources.TipWindowDestroyed);
            if (_Targets.OfType<MsaaDelayedTargetInfo>().Any(t => t.AccessibleInfo == null))
                list.Add(BaseResources.TipClickTooFast);
            var source = SourceTargetOrFirstOrDefault;
            if (source != null && source.Role == AccessibleRole.MenuItem)
                list.Add(BaseResources.TipMenuClick);
        }

        public override bool ProcessDelayedTasks(RequestPostProcessException e)
        {
            var first = _Targets.FirstOrDefault();
            if (first == null || !first.ProcessDelayedTasks(e))
                return false;
            if (IsAttached)
                RefreshTreeNode();
            return true;
        }

        /// <summary>Fixes the default highlight and window targets once the item is placed.</summary>
        public override void AutoPlace()
        {
            if (_HilightTarget == null)
                _HilightTarget = SourceTargetOrFirstOrDefault;
            if (_WindowTarget == null)
                _WindowTarget = WindowTarget;
        }

        public override void ToString(System.Text.StringBuilder output)
        {
            base.ToString(output);
            var target = SourceTargetOrFirstOrDefault;
            if (target != null)
                output.AppendFormat(", {0}", target);
        }
    }
}
