using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// An item holding child items; it shows the image and text of its <see cref="PrimaryChild"/>.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public abstract class CaptureParentItem : CaptureItem
    {
        [DataMember(Name = "ChildItems")]
        private readonly CaptureItemCollection _ChildItems;

        protected CaptureParentItem(CaptureItemType type)
            : base(type)
        {
            _ChildItems = new CaptureItemCollection(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _ChildItems.Dispose();
            }
            base.Dispose(disposing);
        }

        public CaptureItemCollection ChildItems
        {
            get { return _ChildItems; }
        }

        public override CaptureItem FirstChild
        {
            get { return _ChildItems.FirstOrDefault(); }
        }

        public override CaptureItem LastChild
        {
            get { return _ChildItems.LastOrDefault(); }
        }

        /// <summary>
        /// The child whose image and target stand for this group, chosen by the group type.
        /// </summary>
        public override CaptureItem PrimaryChild
        {
            get
            {
                CaptureTargetItem oiWindow = null;
                CaptureTargetItem oiControl = null;
                CaptureTargetItem clMouse = null;
                CaptureParentItem miContextMenu = null;
                CaptureParentItem miMenu = null;
                bool bWindowIsForeground = false;

                for (CaptureItem od = this.LastChild; od != null; od = od.Previous)
                {
                    switch (od.CaptureType)
                    {
                        case CaptureItemType.WindowForeground:
                            if (oiWindow == null)
                                oiWindow = od as CaptureTargetItem;
                            break;
                        case CaptureItemType.StateChange:
                        case CaptureItemType.ValueChange:
                            if (oiControl == null)
                                oiControl = od as CaptureTargetItem;
                            break;
                        case CaptureItemType.MouseDown:
                        case CaptureItemType.MouseUp:
                            if (clMouse == null)
                                clMouse = od as CaptureTargetItem;
                            break;
                        case CaptureItemType.MenuPopupStart:
                        case CaptureItemType.MenuPopupEnd:
                            if (miContextMenu == null)
                            {
                                miContextMenu = od as CaptureParentItem;
                                bWindowIsForeground = (oiWindow == null);
                            }
                            else if (miMenu == null)
                            {
                                miMenu = od as CaptureParentItem;
                            }
                            break;
                    }
                }

                CaptureTargetItem ci;
                switch (this.CaptureType)
                {
                    case CaptureItemType.MouseClickGroup:
                        if (oiWindow == null)
                            ci = clMouse;
                        else if (clMouse == null)
                            ci = oiWindow;
                        else if (!oiWindow.IsTargetSame(clMouse))
                            ci = oiWindow;
                        else
                            ci = clMouse;
                        break;
                    case CaptureItemType.MouseRightClickGroup:
                        if (miContextMenu == null)
                        {
                            miContextMenu = miMenu;
                            if (miMenu == null)
                                return null;
                        }
                        ci = miContextMenu.PrimaryChild as CaptureTargetItem;
                        if (ci == null)
                            return null;
                        break;
                    case CaptureItemType.MouseDragGroup:
                        ci = clMouse ?? oiWindow;
                        break;
                    case CaptureItemType.MenuActivated:
                        if (miContextMenu != null && (bWindowIsForeground || clMouse == null))
                        {
                            ci = miContextMenu.PrimaryChild as CaptureTargetItem;
                            if (ci == null)
                                return null;
                            break;
                        }
                        ci = clMouse;
                        break;
                    default:
                        return null;
                }

                if (ci == null)
                    return null;

                var target = ci.SourceTargetOrFirstOrDefault;
                if (target == null || target.Name == null || target.Role == AccessibleRole.None)
                {
                    // Look for a change item to specify the click target name
                    var ciChange = FindChangeFor(ci);
                    if (ciChange != null)
                        ci = ciChange;
                }
                return ci;
            }
        }

        static string TargetName(CaptureTargetItem item)
        {
            var target = item.SourceTargetOrFirstOrDefault;
            return target != null ? target.Name : null;
        }

        CaptureTargetItem FindChangeFor(CaptureTargetItem item)
        {
            string name = TargetName(item);
            CaptureTargetItem ci = null;
            for (CaptureItem od = this.LastChildRecursive; od != null; od = od.PrevItemRecursive)
            {
                var change = od as CaptureTargetItem;
                if (change == null)
                    continue;
                if (ReferenceEquals(od, item))
                    break;
                var type = od.CaptureType;
                if (type != CaptureItemType.StateChange && type != CaptureItemType.ValueChange)
                    continue;
                string nameChange = TargetName(change);
                if (nameChange == null)
                    ci = change;
                else if (name != null && string.Equals(nameChange, name, StringComparison.Ordinal))
                    return change;
            }
            return ci;
        }

        public override bool DisposeImages()
        {
            CaptureItem pc = this.PrimaryChild;
            return pc != null ? pc.DisposeImages() : false;
        }

        public override void RenderImages(ImageObjects imgobjs, RenderOptions options)
        {
            CaptureItem pc = this.PrimaryChild;
            if (pc != null)
                pc.RenderImages(imgobjs, options);
        }

        public override void GetHintText(IList<string> list)
        {
            CaptureItem pc = this.PrimaryChild;
            if (pc != null)
                pc.GetHintText(list);
        }

        public override bool ProcessDelayedTasks(RequestPostProcessException e)
        {
            bool processed = false;
            foreach (CaptureItem item in _ChildItems)
                processed |= item.ProcessDelayedTasks(e);
            return processed;
        }

        public override void AutoPlace()
        {
            foreach (CaptureItem item in _ChildItems)
                item.AutoPlace();
        }

        protected override void OnUIContainerChanged(CaptureItemCollection items, TreeNodeCollection uic)
        {
            base.OnUIContainerChanged(items, uic);
            if (uic != null)
                _ChildItems.OnUIContainerChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// A group of items of one user action (MouseClickGroup, MouseRightClickGroup, MouseDragGroup, MenuActivated).
    /// </summary>
    /// <remarks>Created with <c>new CaptureGroupItem(type)</c>; items are added to <see cref="CaptureParentItem.ChildItems"/>.</remarks>
    [DataContract(IsReference = true)]
    [Serializable]
    public class CaptureGroupItem : CaptureParentItem
    {
        public CaptureGroupItem(CaptureItemType type)
            : base(type)
        {
        }

        public override void WriteTextTo(TextWriter output)
        {
            var ci = this.PrimaryChild as CaptureTargetItem;
            switch (this.CaptureType)
            {
                case CaptureItemType.MouseClickGroup:
                case CaptureItemType.MouseRightClickGroup:
                    if (ci != null && !ci.IsRawMouse)
                    {
                        ci.WriteTextTo(output);
                        return;
                    }
                    {
                        var mouse = ci as CaptureMouseItem;
                        TextSettings.Mouse(output, CaptureItemType.MouseClick, ci, mouse != null ? mouse.ButtonId : 0, mouse != null ? mouse.ModifierKeys : Keys.None);
                    }
                    return;
                case CaptureItemType.MouseDragGroup:
                    {
                        var down = FindFirstChildItemRecursive(CaptureItemType.MouseDown) as CaptureTargetItem;
                        var up = ci != null && ci.CaptureType == CaptureItemType.MouseUp ? ci : null;
                        TextSettings.MouseDrag(output, down, up);
                    }
                    return;
                case CaptureItemType.MenuActivated:
                    {
                        var down = FindFirstChildItemRecursive(CaptureItemType.MouseDown) as CaptureMouseItem;
                        TextSettings.MenuClick(output, ci, down != null ? down.ButtonId : 0, down != null ? down.ModifierKeys : Keys.None);
                    }
                    return;
            }
            if (ci != null)
                ci.WriteTextTo(output);
        }
    }
}
