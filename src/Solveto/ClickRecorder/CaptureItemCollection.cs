/*
 * Holds the child items of one CaptureItem as a disposable linked list, or a top-level list when
 * there is no owner, and tells each item which TreeNodeCollection it belongs in.
 * OnCollectionChanged passes removed items a null container and added items the owner's node
 * collection, then refreshes the owner's tree path. OnUIContainerChanged sends the current
 * container to every item again. DeleteUnusedItems and DeleteUnusedImages prune unchecked entries
 * in one backward walk that also descends into groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;
using Solveto.Collection;

namespace Solveto.ClickRecorder
{
    [Serializable]
    [KnownType(typeof(CaptureItem))]
    [XmlInclude(typeof(CaptureItem))]
    [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
    public class CaptureItemCollection : DisposableLinkedListCollection<CaptureItem>
    {
        private readonly CaptureItem _Owner;


        public CaptureItemCollection()
        {
        }

        public CaptureItemCollection(CaptureItem owner)
        {
            _Owner = owner;
        }

        public CaptureItem Owner { get { return this._Owner; } }


        /// <summary>
        /// Passes CaptureItem.NextItemsRecursiveMinLim the first item and, as the limit, the next
        /// sibling of that item's parent, or null when it has no parent. An empty collection yields
        /// an empty sequence.
        /// </summary>
        public IEnumerable<CaptureItem> ItemsRecursive()
        {
            CaptureItem first = this.FirstOrDefault();
            if (first == null)
                return Enumerable.Empty<CaptureItem>();
            CaptureItem nextParent = first.Parent;
            CaptureItem minLim = nextParent != null ? nextParent.Next : null;
            return CaptureItem.NextItemsRecursiveMinLim(first, minLim);
        }

        /// <summary>
        /// Null when there is no owner or the owner has no TreeNode yet; items then receive null as
        /// their container.
        /// </summary>
        protected virtual TreeNodeCollection UIContainer
        {
            get
            {
                CaptureItem item = Owner;
                if (item != null)
                {
                    TreeNode tn = item.TreeNode;
                    if (tn != null)
                        return tn.Nodes;
                }

                return null;
            }
        }
        protected internal virtual void OnUIContainerChanged(EventArgs e)
        {
            TreeNodeCollection nodes = UIContainer;
            foreach (CaptureItem item in this)
            {
                item.RaiseUIContainerChanged(this, nodes);
            }
        }


        /// <summary>
        /// Removed items are detached before added ones attach, so in a replacement the old items
        /// let go first. The owner's nodes up to the root are refreshed only while the owner is
        /// attached. The base handler runs last, after the items and the owner reflect the change.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var oi = e.OldItems;
            if (oi != null)
            {
                foreach (CaptureItem item in oi)
                {
                    item.RaiseUIContainerChanged(this, null);
                }
            }

            //add
            var ni = e.NewItems;
            if (ni != null)
            {
                TreeNodeCollection nodes = UIContainer;
                foreach (CaptureItem item in ni)
                {
                    item.RaiseUIContainerChanged(this, nodes);
                }
            }


            var owner = this.Owner;
            if (owner != null && owner.IsAttached)
                owner.RefreshTreeNodeToRoot();


            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Reads the owner under the same "Owner" key that GetObjectData writes, so the two keys
        /// must stay identical.
        /// </summary>
        public CaptureItemCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _Owner = (CaptureItem)info.GetValue("Owner", typeof(CaptureItem));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Owner", _Owner);
        }

        /// <summary>
        /// Deletes unchecked items, and unchecked groups with no checked descendant. Children
        /// inside a kept group only lose their images, because the recursive pass always runs with
        /// item deletion off.
        /// </summary>
        public void DeleteUnusedItems()
        {
            DeleteUnusedImagesCore(true, false, null);
        }

        public void DeleteUnusedImages()
        {
            DeleteUnusedImagesCore(false, false, null);
        }


        /// <summary>
        /// Walks from the last item to the first. fWasDrawOver records whether the item visited
        /// just before, which is the next item in list order, has composition flags other than
        /// None; when it does, the current item keeps its images. Example: for unchecked A followed
        /// by B with flags, B sets the flag, so A is neither deleted nor stripped. The return value
        /// is the flag left after the first item, which a group hands on to the item before it.
        /// </summary>
        private bool DeleteUnusedImagesCore(bool fDeleteItem, bool fWasDrawOver, CaptureItem except)
        {
            CaptureItem item = this.LastOrDefault();
            while(item != null)
            {
                bool unchecked_ = !item.Checked;
                // Taken before any Delete, so the walk can still step back once the current item
                // is deleted.
                CaptureItem prev = item.Previous;
                bool delImages = (!fWasDrawOver) && unchecked_ && !ReferenceEquals(item, except);

                CaptureParentItem grp = item as CaptureParentItem;
                if (grp != null)
                {
                    if (fDeleteItem && delImages)
                    {
                        var childs = grp.ChildItemsRecursive;
                        bool anyChecked = childs.Any( i => i.Checked );
                        // A group is deleted whole only when none of its descendants is checked;
                        // otherwise its children are processed.
                        if(!anyChecked)
                        {
                            item.Delete();
                            Logging.Assert(!fWasDrawOver, "fWasDrawOver");
                            item = prev;
                            continue;
                        }
                    }
                    {
                        // Children are pruned with item deletion off and the incoming flag, and
                        // the group's PrimaryChild always keeps its images. The result becomes the
                        // flag for the item before the group.
                        CaptureItem child = grp.PrimaryChild;
                        fWasDrawOver = grp.ChildItems.DeleteUnusedImagesCore(false, fWasDrawOver, child);
                    }
                }
                else
                {
                    if (delImages)
                    {
                        if (fDeleteItem)
                        {
                            item.Delete();
                            Logging.Assert(!fWasDrawOver, "fWasDrawOver");
                            item = prev;
                            continue;
                        }
                        item.DeleteImages();
                    }

                    // Only a CaptureTargetItem carries composition flags; any other non-group item
                    // is logged and clears the flag.
                    CaptureTargetItem targetItem = item as CaptureTargetItem;
                    if (targetItem != null)
                        fWasDrawOver = (targetItem.CompositionFlags != CaptureItemCompositionFlags.None);
                    else
                    {
                        Logging.Fail("item={0}", item);
                        fWasDrawOver = false;
                    }
                }


                item = prev;
                continue;
            }

            return fWasDrawOver;
        }
    }
}
