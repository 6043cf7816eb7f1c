using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using Solveto.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace Solveto.ClickRecorder
{
	public class CaptureItemTreeView : TreeView
	{
		bool _IsLabelEditing;
		Rectangle _DropTargetIndicator;

		public CaptureItemTreeView()
		{
			AllowDrop = true;
			LabelEdit = true;
		}

		public CaptureItem SelectedCaptureItem
		{
			get
			{
				TreeNode node = SelectedNode;
				return CaptureItem.ItemFromNode(node);
			}
			set
			{
				TreeNode nodeOld = SelectedNode;
				if (value == null)
				{
					if (nodeOld == null)
						return;

					SelectedNode = null;
					return;
				}
				System.Logging.Assert(value.IsAttached, "!{0}.IsAttached", value);
				TreeNode nodeNew = value.TreeNode;
				if (Object.ReferenceEquals(nodeNew, nodeOld))
					return;

				SelectedNode = nodeNew;
			}
		}

		protected override void OnAfterCheck(TreeViewEventArgs e)
		{
			base.OnAfterCheck(e);

			TreeNode node = e.Node;

			CaptureItem item = CaptureItem.ItemFromNode(node);
			if (item != null)
			{
				item.Checked = node.Checked;
			}
		}

		public bool IsLabelEditing
		{
			get { return _IsLabelEditing; }
		}

        [DefaultValue(true)]
        public new bool LabelEdit
        {
            get { return base.LabelEdit; }
            set { base.LabelEdit = value; }
        }

		protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
		{
			System.Logging.Assert(!_IsLabelEditing, "IsLabelEditing");
			_IsLabelEditing = true;
			base.OnBeforeLabelEdit(e);
		}

		protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
		{
			System.Logging.Assert(_IsLabelEditing, "IsLabelEditing");
			_IsLabelEditing = false;

			string text = e.Label;
			if (e.CancelEdit == false && text != null)
			{
				TreeNode node = e.Node;

				CaptureItem item = CaptureItem.ItemFromNode(node);
				if (item == null)
					System.Logging.Fail("ItemFromNode");
				else if (text.Length == 0)
				{
					item.UserText = null;
					item.RefreshTreeNode();
				}
				else
				{
					item.UserText = text;
					item.RefreshTreeNode();
				}
			}

			base.OnAfterLabelEdit(e);
		}

		[DefaultValue(true)]
        public override bool AllowDrop
		{
			get { return base.AllowDrop; }
			set { base.AllowDrop = value; }
		}

		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			base.OnItemDrag(e);

			TreeNode node = e.Item as TreeNode;
			if (node != null)
			{
                CaptureItem item = node.Tag as CaptureItem;
				if (item != null)
				{
					SelectedNode = node;
					DataObject data = new DataObject(typeof(CaptureItem).FullName, item);
					DoDragDrop(data, DragDropEffects.Move);
				}
			}
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);

			UpdateDropInfo(e);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);

			UpdateDropInfo(e);
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);

			UpdateDropInfo(e, true);
		}

		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);

			ClearDropInfo();
		}

		void UpdateDropInfo(DragEventArgs e)
		{
			UpdateDropInfo(e, false);
		}

		void UpdateDropInfo(DragEventArgs e, bool fExecute)
		{
			IDataObject data = e.Data;
            CaptureItem itemSrc = (CaptureItem)data.GetData(typeof(CaptureItem));
            if (itemSrc == null)
			{
				ClearDropInfo();
				e.Effect = DragDropEffects.None;
				return;
			}
			if (itemSrc.List == null)
			{
				ClearDropInfo();
				e.Effect = DragDropEffects.None;
				return;
			}

			Point ptClient = new Point(e.X, e.Y);
			ptClient = PointToClient(ptClient);
			TreeViewHitTestInfo info = HitTest(ptClient);
			System.Logging.Verbose("Location={0}, Node={1}", info.Location, info.Node);

			TreeNode node = info.Node;
			bool fAppend = false;
			switch (info.Location)
			{
			case TreeViewHitTestLocations.AboveClientArea:
			case TreeViewHitTestLocations.BelowClientArea:
			case TreeViewHitTestLocations.RightOfClientArea:
			case TreeViewHitTestLocations.LeftOfClientArea:
				node = null;
				break;
			case TreeViewHitTestLocations.Image:
			case TreeViewHitTestLocations.Label:
			case TreeViewHitTestLocations.Indent:
			case TreeViewHitTestLocations.PlusMinus:
			case TreeViewHitTestLocations.RightOfLabel:
			case TreeViewHitTestLocations.StateImage:
				if (node == null)
					goto case TreeViewHitTestLocations.AboveClientArea;
				break;
			case TreeViewHitTestLocations.None:
                node = ControlHelper.LastNodeExpanded(Nodes);
				if (node == null)
				{
					System.Logging.Fail("LastNodeExpanded");
					goto case TreeViewHitTestLocations.AboveClientArea;
				}
				fAppend = true;
				break;
			default:
				System.Logging.Fail("TreeViewHitTestInfo.Location={0}", info.Location);
				goto case TreeViewHitTestLocations.AboveClientArea;
			}
			if (node == null)
			{
				ClearDropTarget();
				e.Effect = DragDropEffects.None;
				return;
			}

			CaptureItem itemDst = CaptureItem.ItemFromNode(node);
			if (itemDst == null)
			{
				System.Logging.Fail("ItemFromNode({0})", node);
				ClearDropTarget();
				e.Effect = DragDropEffects.None;
				return;
			}
			if (Object.ReferenceEquals(itemDst, itemSrc) || Object.ReferenceEquals(itemDst.Previous, itemSrc) || itemDst.IsChildOf(itemSrc))
			{
				ClearDropTarget();
				e.Effect = DragDropEffects.None;
				return;
			}

			e.Effect = DragDropEffects.Move;

			Rectangle rect = node.Bounds;
			if (fAppend)
			{
				rect = new Rectangle(rect.X, rect.Bottom - 1, rect.Width, 2);
			}
			else
			{
				rect = new Rectangle(rect.X, rect.Top - 1, rect.Width, 2);
			}
			if (!rect.Equals(_DropTargetIndicator))
			{
				// We need to redraw the rectangle
				ClearDropTarget();

				// Flush the paint queue to get rid of any pending indicators
				Update();

				using (Graphics graphics = CreateGraphics())
					graphics.FillRectangle(SystemBrushes.WindowText, rect);
				_DropTargetIndicator = rect;
			}

			if (!fExecute)
				return;

			if (e.Effect == DragDropEffects.Move)
			{
				System.Logging.Assert(itemDst != null, "item");
				System.Logging.Assert(itemSrc != null, "itemSrc");

				CaptureItem itemParentSrc = itemSrc.Parent;

				// Move the node
				itemSrc.Remove();

				if (fAppend)
				{
					itemDst.InsertAfterSelf(itemSrc);
				}
				else
				{
					itemDst.InsertBeforeSelf(itemSrc);
				}

				if (itemParentSrc != null)
					itemParentSrc.RefreshTreeNodeToRoot();
				itemSrc.RefreshTreeNodeToRoot();

				// Select the dragged node
				SelectedCaptureItem = itemSrc;
			}

			ClearDropInfo();
		}

		void ClearDropInfo()
		{
			ClearDropTarget();
		}

		void ClearDropTarget()
		{
			if (!_DropTargetIndicator.IsEmpty)
			{
				Invalidate(_DropTargetIndicator);
				_DropTargetIndicator = Rectangle.Empty;
			}
		}
	}
}
