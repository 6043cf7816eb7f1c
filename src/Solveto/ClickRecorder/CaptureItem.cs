/*
 * Defines the abstract base for recorded capture steps. Each step is a node in a linked tree whose
 * lists are CaptureItemCollection objects, with each list's Owner acting as the parent. Display
 * text comes from the derived WriteTextTo, either plain or HTML-encoded. A wrapper item hands
 * image, clip, cursor and highlight settings down its PrimaryChild chain to the item that really
 * holds them. The Next/Previous properties walk the tree in pre-order through FirstChild, Next and
 * Parent, and each item keeps a lazily built WinForms TreeNode whose Tag points back to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Web;
using Solveto;
using System.ComponentModel;
using System.Diagnostics;
using Solveto.IO;
using Solveto.Collection;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// The KnownType list lets DataContractSerializer read and write the derived item types and
    /// drawing structs, and IsReference = true keeps object identity, so an item reached twice in
    /// the graph is written once and referenced after that.
    /// </summary>
    [KnownType(typeof(IntPtr))]
    [KnownType(typeof(Point))]
    [KnownType(typeof(Rectangle))]
    [KnownType(typeof(CaptureMouseItem))]
    [KnownType(typeof(CaptureKeyItem))]
    [KnownType(typeof(CaptureGroupItem))]
    [DataContract(IsReference = true)]
    [System.Serializable()]
    public abstract class CaptureItem : Solveto.Collection.DisposableLinkedNodeBase<CaptureItem> 
    {
        private CaptureItemType _Type;
        private String _UserText;
        private Boolean _IsChecked;
        /// <summary>
        /// Serialized under the name "IsMouseCursorVisible" and left out when false; it is only
        /// read or written while this item has no PrimaryChild.
        /// </summary>
        [DataMember(Name = "IsMouseCursorVisible", EmitDefaultValue = false)]
        private Boolean _IsMouseCursorVisible;
        [DataMember(Name = "IsHilightControl", EmitDefaultValue = false)]
        private Boolean _IsHilightControl;
        /// <summary>
        /// Built on demand by EnsureUINode and replaced by OnUIContainerChanged; it is not a
        /// DataMember, so a deserialized item starts without a tree node.
        /// </summary>
        [NonSerialized()]
        private TreeNode _UINode;

        /// <summary>
        /// Derived items write their generated description here; Text and TextHtml wrap the target
        /// in a SmartTextWriter before calling it.
        /// </summary>
        public abstract void WriteTextTo(TextWriter output);

        public CaptureItem()
        {
        }

        public CaptureItem(CaptureItemType type)
        {
            this.CaptureType = type;
        }

        /// <summary>
        /// The images are released through the virtual DisposeImages before the node is unlinked
        /// from its list and disposed.
        /// </summary>
        public void Delete()
        {
            this.DeleteImages();
            this.RemoveAndDispose();
        }

        /// <summary>
        /// Type of the Item.
        /// </summary>
        [DataMember()]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public CaptureItemType CaptureType
        {
            get { return _Type; }
            protected set { _Type = value; }
        }

        /// <summary>
        /// True only for MouseDown and MouseUp; every other type, including higher-level mouse
        /// types, gives false.
        /// </summary>
        public bool IsRawMouse
        {
            get
            {
                switch (this.CaptureType)
                {
                    case CaptureItemType.MouseDown:
					case CaptureItemType.MouseUp:
                        return true;
                }
                return false;
            }
        }

        public bool IsChange
        {
            get
            {
                switch (this.CaptureType)
                {
					case CaptureItemType.StateChange:
					case CaptureItemType.ValueChange:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Text defined by the user.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DefaultValue(null)]
        public String UserText
        {
            get { return _UserText; }
            set { _UserText = value; }
        }

        /// <summary>
        /// User's text or auto-generated text.
        /// </summary>
        public String Text
        {
            get
            {
                // Only null triggers generation, so a user text of "" is shown as is and hides the
                // generated text.
                String text = this.UserText;
                if (text == null)
                {
                    StringBuilder sb = new StringBuilder(128);
                    SmartTextWriter ctw = new SmartTextWriter(new StringWriter(sb));
                    this.WriteTextTo(ctw);
                    text = sb.ToString();
                }
                return text;
            }
        }

        public String TextHtml
        {
            get
            {
                String text = this.UserText;
                if (text != null)
                {
                    // User text is encoded in one call, while generated text is encoded as it
                    // passes from the SmartTextWriter into the HtmlEncodeTextWriter, so whatever
                    // SmartTextWriter emits ends up encoded.
                    return HttpUtility.HtmlEncode(text);
                }
                StringBuilder sb = new StringBuilder(128);
                HtmlEncodeTextWriter hew = new HtmlEncodeTextWriter(new StringWriter(sb));
                SmartTextWriter ctw = new SmartTextWriter(hew);
                this.WriteTextTo(ctw);
                return sb.ToString();
            }
        }

        /// <summary>
        /// The base adds nothing to the list; derived items may append hint lines.
        /// </summary>
        public virtual void GetHintText(IList<string> list)
        {
        }

        [DefaultValue(false)]
        [DataMember(Name = "IsChecked", EmitDefaultValue = false)]
        public Boolean Checked
        {
            get { return _IsChecked; }
            set
            {
                // Setting the same value does nothing; on a change the tree node is refreshed only
                // while it sits in a TreeView.
                if (value != _IsChecked)
                {
                    _IsChecked = value;
                    if (this.IsAttached)
                    {
                        this.RefreshTreeNode();
                    }
                }
            }
        }

        /// <summary>
        /// With the base ToString(StringBuilder) this yields the runtime type name followed by the
        /// type in brackets, for example "CaptureMouseItem[MouseDown]".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}[", GetType().Name);
            ToString(sb);
            sb.Append("]");
            return sb.ToString();
        }

        public virtual void ToString(StringBuilder output)
        {
            output.AppendFormat("{0}", this.CaptureType);
        }

        /// <summary>
        /// Empty by default; items that own screenshots override this, and HasImage and
        /// SwapOutImages read it.
        /// </summary>
        public virtual IEnumerable<ScreenImage> ScreenImages
        {
            get
            {
                return Enumerable.Empty<ScreenImage>();
            }
        }
        /// <summary>
        /// First checks this item's own images, then asks the PrimaryChild, which recurses down the
        /// whole primary chain.
        /// </summary>
        public bool HasImage
        {
            get
            {
                IEnumerable<ScreenImage> si = this.ScreenImages;
                if (si != null && si.Any())
                {
                    return true;
                }
                CaptureItem pc = this.PrimaryChild;
                return pc != null ? pc.HasImage : false;
            }
        }

        /// <summary>
        /// Options used with RenderImages().
        /// </summary>
        [FlagsAttribute]
        public enum RenderOptions
        {
            /// <summary>
            /// None, Default and Print all share value 0, and IgnoreClip and Editor share bit 1, so
            /// a flag test cannot tell Editor apart from IgnoreClip.
            /// </summary>
            None = 0,
            Default = 0,
            Print = 0,
            IgnoreClip = 1,
            Editor = 1,
        }

        /// <summary>
        /// Creates an image from this capture item.
        /// </summary>
        /// <param name="background">Follows the background color. If it's colorless, background color is transparent.</param>
        /// <param name="options">Render options.</param>
        /// <returns></returns>
        public Image CreateImage(Color background, RenderOptions options)
        {
            // A wrapper renders its deepest primary child instead of itself, so its own
            // RenderImages override is never reached while it has one.
            CaptureItem pc = this.PrimaryChild;
            if (pc != null)
            {
                return pc.CreateImage(background, options);
            }
            using (ImageObjects imgobjs = new ImageObjects())
            {
                // A fully transparent color such as Color.Empty (A = 0) leaves the ImageObjects
                // default background untouched, and the resulting image's background is then
                // transparent.
                if (background.A != 0)
                {
                    imgobjs.BackgroundColor = background;
                }
                this.RenderImages(imgobjs, options);
                // Returns null when nothing was rendered; otherwise the image is detached before
                // the using block disposes the ImageObjects, so the caller owns the returned
                // image.
                if (imgobjs.IsEmpty)
                {
                    return null;
                }
                Image image = imgobjs.DetachImage();
                Logging.Assert(image != null, "DetachImage");
                return image;
            }
        }

        /// <summary>
        /// Renders images.
        /// </summary>
        /// <param name="imgobjs"></param>
        public virtual void RenderImages(ImageObjects imgobjs, RenderOptions options)
        {
        }

        /// <summary>
        /// Delete all images.
        /// </summary>
        /// <returns></returns>
        public bool DeleteImages()
        {
            return this.DisposeImages();
        }

        /// <summary>
        /// The base owns no images and returns false to report that nothing was released.
        /// </summary>
        public virtual bool DisposeImages()
        {
            return false;
        }

        public bool SwapOutImages()
        {
            bool bModified = false;
            foreach (ScreenImage si in this.ScreenImages)
            {
                // The |= operator does not short-circuit, so SwapOut runs on every image, and the
                // result is true if at least one of them changed.
                bModified |= si.SwapOut();
            }
            return bModified;
        }

        /// <summary>
		/// Draw mouse position on this image ?
		/// </summary>
        [DefaultValue(false)]
		public Boolean DrawMouseCursor
		{
            // A wrapper forwards reads and writes to its PrimaryChild, so the setting lives on the
            // innermost item, and a wrapper's own field is ignored while it has a child.
            get
            {
                CaptureItem pc = this.PrimaryChild;
                if (pc != null)
                    return pc.DrawMouseCursor;
                return _IsMouseCursorVisible;
            }
            set
            {
                CaptureItem pc = this.PrimaryChild;
                if (pc != null)
                    pc.DrawMouseCursor = value;
                else
                    _IsMouseCursorVisible = value;
            }
		}

        [DefaultValue(false)]
        public Boolean HilightControl
        {
            get
            {
                CaptureItem pc = this.PrimaryChild;
                if (pc != null)
                    return pc.HilightControl;
                return _IsHilightControl;
            }
            set
            {
                CaptureItem pc = this.PrimaryChild;
                if (pc != null)
                    pc.HilightControl = value;
                else
                    _IsHilightControl = value;
            }
        }

        /// <summary>
        /// Returns false when there is no primary child; otherwise the answer comes from the
        /// deepest override along the chain.
        /// </summary>
        public virtual Boolean ExtendControl(bool isWindow, bool isExtend, bool isTestOnly)
		{
			CaptureItem pc = PrimaryChild;
			if (pc == null)
				return false;
			return pc.ExtendControl(isWindow, isExtend, isTestOnly);
		}

        public virtual Boolean HasClip
        {
            get
            {
                CaptureItem pc = this.PrimaryChild;
                return pc != null ? pc.HasClip : false;
            }
        }

        public virtual void ClearClip()
        {
            CaptureItem pc = this.PrimaryChild;
            if (pc != null)
                pc.ClearClip();
        }
        
        /// <summary>
        /// Climbs list by list through each list's Owner until a list turns out to be a
        /// CaptureDocument. It returns null as soon as some ancestor is in no list or the top owner
        /// is null.
        /// </summary>
        public CaptureDocument Document
        {
            get
            {
                CaptureItem item = this;
                do
                {
                    CaptureItemCollection ccol = item.List;
                    if (ccol == null)
                        return null;
                    CaptureDocument cdoc = ccol as CaptureDocument;
                    if (cdoc != null)
                        return cdoc;
                    item = ccol.Owner;
                }
                while (item != null);
                return null;
            }
        }
        /// <summary>
        /// Hides the base List with a typed cast; a null base list passes through as null.
        /// </summary>
        public new CaptureItemCollection List
        {
            get { return (CaptureItemCollection)base.List; }
        }
        public CaptureItem Parent
        {
            get
            {
                CaptureItemCollection ccol = this.List;
                return ccol != null ? ccol.Owner : null;
            }
        }
        /// <summary>
        /// Tests ancestors at any depth and never matches the item itself; a null argument is
        /// rejected by the validation call.
        /// </summary>
        public Boolean IsChildOf(CaptureItem item)
        {
            Logging.ValidateArgumentIsNotNull(item);
            for (CaptureItem p = this.Parent; p != null; p = p.Parent)
            {
                if (ReferenceEquals(p, item))
                    return true;
            }
            return false;
        }
        public virtual CaptureItem FirstChild
        {
            get { return null; }
        }
        public virtual CaptureItem LastChild
        {
            get { return null; }
        }
        /// <summary>
        /// Unique child of this item.
        /// Must override in a derived class.
        /// Calls the override from a wrapper class.
        /// </summary>
        public virtual CaptureItem PrimaryChild
        {
            get { return null; }
        }
        /// <summary>
        /// Follows PrimaryChild until an item has none and returns that item, or this item itself
        /// when it has no primary child.
        /// </summary>
        public CaptureItem PrimaryChildRecursiveOrSelf
        {
            get
            {
                CaptureItem item = this;
                for (; ; )
                {
                    CaptureItem item2 = item.PrimaryChild;
                    if (item2 == null)
                        return item;
                    item = item2;
                }
            }
        }
        /// <summary>
        /// Process after deserialized.
        /// </summary>
        public virtual void AutoPlace()
        {
        }
        /// <summary>
        /// Gets the next adjacent item or the first child.
        /// Doesn't rise.
        /// </summary>
        public CaptureItem NextItemRecursive
        {
            // Pre-order successor: the first child if there is one, otherwise the nearest Next
            // sibling of this item or of an ancestor. With A holding B and C, and D after A: A→B,
            // B→C, C→D (C has no Next, so A.Next is taken), and D→null if nothing follows.
            get
            {
                CaptureItem item2 = this.FirstChild;
                if (item2 != null)
                    return item2;
                for (CaptureItem item = this; item != null; item = item.Parent)
                {
                    item2 = item.Next;
                    if (item2 != null)
                        return item2;
                }
                return null;
            }
        }
        /// <summary>
        /// Gets the previous adjacent item or the upper parent.
        /// Doesn't drop.
        /// </summary>
        public CaptureItem PrevItemRecursive
        {
            get
            {
                // Pre-order predecessor, the inverse of NextItemRecursive: the previous sibling's
                // deepest last descendant, or the parent when there is no previous sibling. In the
                // example above: D→C, C→B, B→A.
                CaptureItem item = this.Previous;
                if (item == null)
                    return this.Parent;
                CaptureItem item2 = item.LastChildRecursive;
                return item2 != null ? item2 : item;
            }
        }
        public CaptureItem LastChildRecursive
        {
            get
            {
                // Null when there are no children; otherwise it follows LastChild down to the
                // deepest last descendant.
                CaptureItem item = this.LastChild;
                if (item == null)
                    return null;
                for (; ; )
                {
                    CaptureItem item2 = item.LastChild;
                    if (item2 == null)
                        return item;
                    item = item2;
                }
            }
        }
        /// <summary>
        /// Enumerates all child items.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CaptureItem> ChildItemsRecursive
        {
            // Yields pre-order items from the successor up to, but not including, the first item
            // after this subtree. With no children both ends are the same item, so nothing is
            // yielded.
            get { return NextItemsRecursiveMinLim(NextItemRecursive, NextItemAfterChildren); }
        }
        public IEnumerable<CaptureItem> SelfAndChildItemsRecursive
        {
            get { return NextItemsRecursiveMinLim(this, NextItemAfterChildren); }
        }
        /// <summary>
        /// Gets the item that follows this item and all its children: the next item after its last descendant.
        /// </summary>
        CaptureItem NextItemAfterChildren
        {
            // With A holding B and C, and D after A, LastChildRecursive is C and C's successor is
            // D; a childless item falls back to its own successor.
            get { return (LastChildRecursive ?? this).NextItemRecursive; }
        }
        public IEnumerable<CaptureItem> SelfAndNextItemsRecursive
        {
            get { return NextItemsRecursiveMinLim(this, null); }
        }
        public IEnumerable<CaptureItem> NextItemsRecursive
        {
			get { return NextItemsRecursiveMinLim(NextItemRecursive, null); }
        }
		/// <summary>
		/// Lazy iterator: each step is computed from the current item, so changing the tree during
		/// enumeration changes the walk. Reaching null ends normally when lim is null; with a
		/// non-null lim it means lim was never met, so a failure is logged and the walk stops.
		/// </summary>
		internal static IEnumerable<CaptureItem> NextItemsRecursiveMinLim(CaptureItem start, CaptureItem lim)
		{
			for (CaptureItem item = start; item != lim; item = item.NextItemRecursive)
			{
				if (item == null)
				{
					Logging.Fail("null?");
					break;
				}
				yield return item;
			}
		}
        /// <summary>
        /// Enumerates all previous items.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CaptureItem> PrevItemsRecursive
        {
			get { return PrevItemsRecursiveMinLim(PrevItemRecursive, null); }
        }
        public IEnumerable<CaptureItem> SelfAndPrevItemsRecursive
        {
            get { return PrevItemsRecursiveMinLim(this, null); }
        }
        /// <summary>
        /// The backward counterpart, stepping through PrevItemRecursive with the same null
        /// handling.
        /// </summary>
        static IEnumerable<CaptureItem> PrevItemsRecursiveMinLim(CaptureItem start, CaptureItem lim)
		{
			for (CaptureItem item = start; item != lim; item = item.PrevItemRecursive)
			{
				if (item == null)
				{
					Logging.Fail("null?");
					break;
				}
				yield return item;
			}
		}
        /// <summary>
        /// Finds a previous item by a predicate.
        /// </summary>
        /// <returns></returns>
        public CaptureItem FindPrevItem(Func<CaptureItem, bool> predicate)
        {
            // Checks only the earlier siblings in the same list, nearest first; it neither
            // descends into them nor climbs to the parent.
            for (CaptureItem item = this.Previous; item != null; item = item.Previous)
                if (predicate(item))
                    return item;
            return null;
        }
        public CaptureItem FindPrevItem(CaptureItemType type)
        {
            return FindPrevItem(i => i.CaptureType == type);
        }
        public CaptureItem FindFirstChildItemRecursive(CaptureItemType type)
        {
            // Returns the first descendant of the given type in pre-order, or null when none
            // matches; the item itself is not checked.
            return (from i in this.ChildItemsRecursive where i.CaptureType == type select i).FirstOrDefault();
        }

        /// <summary>
        /// True only when a node exists and is currently in a TreeView; a built but detached node
        /// counts as not attached.
        /// </summary>
        public bool IsAttached
        {
            get
            {
                TreeNode node = _UINode;
                return node != null ? node.TreeView != null : false;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TreeNode TreeNode
        {
            get
            {
                return this.EnsureUINode();
            }
        }
        /// <summary>
        /// The node is stored in _UINode before RefreshTreeNode runs, because RefreshTreeNode reads
        /// that field and logs a failure when it is null.
        /// </summary>
        TreeNode EnsureUINode()
        {
            TreeNode node = _UINode;
            if (node != null)
            {
                Logging.Assert(ReferenceEquals(this, node.Tag), "{0}: Wrong tag", this);
                return node;
            }
            node = new TreeNode();
            node.Tag = this;
            _UINode = node;
            this.RefreshTreeNode();
            return node;
        }
        /// <summary>
        /// Assumes the Tag is a CaptureItem, so another type makes the cast throw. A null Tag is
        /// logged and null is returned, and a mismatch between the item's node and this node is
        /// only asserted.
        /// </summary>
        public static CaptureItem ItemFromNode(TreeNode node)
        {
            if (node == null)
                return null;
            CaptureItem item = (CaptureItem)node.Tag;
            if (item == null)
            {
                Logging.Fail("Tag={0}", node.Tag);
            }
            else
            {
                Logging.Assert(ReferenceEquals(item._UINode, node), "{0}: UINode differ", item);
            }
            return item;
        }
        internal void RaiseUIContainerChanged(CaptureItemCollection items, TreeNodeCollection uic)
        {
            this.OnUIContainerChanged(items, uic);
        }
        /// <summary>
        /// Drops any existing node, taking it out of its TreeView if it is in one, and then builds
        /// a fresh node for the new container. The new node is appended when this is the last item;
        /// otherwise it is inserted at this item's index in items, which assumes the list and the
        /// TreeNodeCollection are in the same order.
        /// </summary>
        protected virtual void OnUIContainerChanged(CaptureItemCollection items, TreeNodeCollection uic)
        {
            TreeNode node = _UINode;
            if (node != null)
            {
                TreeView tv = node.TreeView;
                if (tv != null)
                {
                    if (node.IsSelected)
                    {
                        // The selection is cleared before Remove so the TreeView does not keep a
                        // removed node as its SelectedNode.
                        tv.SelectedNode = null;
                    }
                    node.Remove();
                }
                _UINode = null;
                node = null;
            }
            if (uic != null)
            {
                if (node == null)
                {
                    node = this.EnsureUINode();
                }
                int i;
                if (this.Next == null)
                {
                    uic.Add(node);
                }
                else if ((i = items.IndexOf(this)) < 0)
                {
                    // A negative index means the item is not in items; the failure is logged and
                    // no node is added to uic.
                    Logging.Fail("IndexOf({0})={1}", this, i);
                }
                else
                {
                    uic.Insert(i, node);
                }
            }
        }
        public void RefreshTreeNode()
        {
            TreeNode node = _UINode;
            if (node == null)
            {
                Logging.Fail("{0}.UINode");
                return;
            }
            node.Checked = this.Checked;
            Int32 imgi = 0;
            // Icon index: 4 for a CaptureParentItem, 2 for an item with images (HasImage also
            // looks through the primary chain), and 0 otherwise. Bit 1 is then added for a
            // CaptureTargetItem with composition flags, so a parent with flags gets 5 and an image
            // item with flags gets 3.
            if (this is CaptureParentItem)
            {
                imgi = 4;
            }
            else if (this.HasImage)
            {
                imgi = 2;
            }
            CaptureTargetItem cti = this as CaptureTargetItem;
            if (cti != null && cti.CompositionFlags != CaptureItemCompositionFlags.None)
            {
                imgi |= 1;
            }
            node.ImageIndex = imgi;
            node.SelectedImageIndex = imgi;
            node.Text = this.Text;
        }
        /// <summary>
        /// Refreshes every ancestor too, because an ancestor's icon and text can depend on
        /// descendants through HasImage.
        /// </summary>
        public void RefreshTreeNodeToRoot()
        {
            for (CaptureItem item = this; item != null; item = item.Parent)
            {
                item.RefreshTreeNode();
            }
        }
        public void Expand()
        {
            // Returns early when not attached, since reading TreeNode would otherwise build a node
            // that is not in any view.
            if (!this.IsAttached)
                return;
            TreeNode node = this.TreeNode;
            node.Expand();
        }
        /// <summary>
        /// Call this only when you click something programmatically.
        /// </summary>
        public void MakeVisible()
        {
            if (!this.IsAttached)
            {
                Logging.Fail("IsAttached");
                return;
            }
            // Expands only the ancestor nodes, so this node becomes reachable in the tree without
            // expanding its own children.
            TreeNode node = this.TreeNode;
            for (TreeNode tchild = node.Parent; tchild != null; tchild = tchild.Parent)
            {
                tchild.Expand();
            }
        }

        /// <summary>
        /// Do heavy processes here.
        /// </summary>
        /// <returns>true if processed</returns>
        public virtual bool ProcessDelayedTasks(RequestPostProcessException e)
        {
            return false;
        }
    }
}
