/*
 * Describes one captured UI target as a node in a linked chain of targets. Each node reports its
 * bounds, window handle, accessibility data and screen image through virtual members that
 * subclasses override. Name, role and visibility are computed from the node's AccessibleInfo, and
 * Role may also read earlier nodes in the chain. Type-filtered searches and delayed-task
 * processing move forward or backward along Next and Previous.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Solveto.Collection;
using Solveto.Drawing;

namespace Solveto.ClickRecorder
{
	[Serializable]
	public abstract class TargetInfo : DisposableLinkedNodeBase<TargetInfo>
	{
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public abstract Rectangle Bounds { get; }

        public TargetInfo()
        { }

        /// <summary>
        /// The screen image is released only on an explicit dispose, not on a finalizer pass, and
        /// before the base class tears down the node.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeScreenImage();
            }
            base.Dispose(disposing);
        }

		protected virtual void CopyFrom(TargetInfo source)
		{
			Logging.ValidateArgumentIsNotNull(source);
		}

        /// <summary>
        /// Produces "TypeName[Name(Role), hWnd=..., bounds]", where the hWnd and bounds parts
        /// appear only when they are non-zero or non-empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("{0}[", this.GetType().Name);
            ToString(sb);
            sb.Append("]");

            return sb.ToString();
        }
        public virtual void ToString(StringBuilder output)
        {
            output.AppendFormat("{0}({1})", this.Name, this.Role);

            IntPtr hWnd = this.Hwnd;
            if (hWnd != IntPtr.Zero)
            {
                // The handle is printed as hex padded to at least eight digits, so 0xA1B2C prints
                // as 000A1B2C.
                output.AppendFormat(", hWnd={0:X8}", hWnd.ToInt64());
            }

            Rectangle bounds = this.Bounds;
            if (!bounds.IsEmpty)
            {
                output.AppendFormat(", {0}", bounds); 
            }
        }

		/// <summary>
		/// Hides the base List and casts it to TargetInfoCollection, asserting if the list is some
		/// other type; a node not in any list gives null.
		/// </summary>
		public new TargetInfoCollection List
		{
			get
			{
				var list = base.List;
				if (list == null)
					return null;

				var ret = list as TargetInfoCollection;
				Logging.Assert(ret != null, "{0}", list);
				return ret;
			}
		}
		
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public Rectangle BoundsClippedByParents
		{
			get
			{
				// Starts from Bounds and lets subclasses shrink it in VisibleBoundsOverride; the
				// base override does nothing, so by default this equals Bounds.
				var boundsClippedByParents = Bounds;
				VisibleBoundsOverride(ref boundsClippedByParents);
				return boundsClippedByParents;
			}
		}

		protected virtual void VisibleBoundsOverride(ref System.Drawing.Rectangle bounds)
		{ }

		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public virtual ScreenImage ScreenImage
		{ get { return null; } }

		/// <summary>
		/// The base class holds no image and returns false; Dispose calls this so that subclasses
		/// can release theirs.
		/// </summary>
		public virtual bool DisposeScreenImage()
		{ return false; }

        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public virtual IntPtr Hwnd { get { return IntPtr.Zero; } }

		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public virtual AccessibleInfo AccessibleInfo { get { return null; } }
		
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public virtual bool IsTopLevelWindow { get { return false; } }
		
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public virtual string Name
		{
			get
			{
				var accessibleInfo = this.AccessibleInfo;
				return accessibleInfo == null ? null : accessibleInfo.Name;
			}
		}

		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public virtual AccessibleRole Role
		{
			get
			{
				var ai = this.AccessibleInfo;
				// default/none または、client が報告されていたら、
				// window である可能性がある。
				if (ai != null)
				{
					var role = ai.Role;
					switch (role)
					{
						case AccessibleRole.Default:
						case AccessibleRole.None:
						case AccessibleRole.Window:
						case AccessibleRole.Client:
							{
								// 前の TargetInfo を同じ rect をもつ間順に見て、
								// role が default/none, window, client 以外の物があるかチェック。
								// もしあれば、返す。
								var bounds = ai.Bounds;
								// Walks back only while earlier nodes have the same rectangle as
								// this node's accessible bounds; the first differing rectangle
								// ends the search and the node's own role is kept.
								for (var i = Previous; i != null; i = i.Previous)
								{
									if (!bounds.Equals(i.Bounds))
										break;
									// For example, a Client node whose previous node has the same
									// rectangle and role PushButton reports PushButton.
									var cand = i.Role;
									switch (cand)
									{
										case AccessibleRole.Default:
										case AccessibleRole.None:
										case AccessibleRole.Window:
										case AccessibleRole.Client:
											continue;
										default:
											return cand;
									}
								}
							}
							break;
					}
					return role;
				}
				// A node with no accessible information reports Default rather than null.
				return AccessibleRole.Default;
			}
		}

		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public virtual string RoleText
		{
			get
			{
				var ai = this.AccessibleInfo;
				if (ai != null)
				{
					var retval = ai.RoleText;
					if (!string.IsNullOrEmpty(retval))
						return retval;
				}
				// An empty role text is turned into null, so callers only need a null check.
				return null;
			}
		}
		
		public virtual bool IsVisible
		{
			get
			{
				var ai = this.AccessibleInfo;
				if (ai != null && !ai.IsVisible)
					return false;
				// A node is hidden when its accessible state says so, or when its bounds clipped
				// by parents have an empty size.
				var bounds = this.BoundsClippedByParents;
				if (DrawingHelper.IsEmptySize(bounds))
					return false;
				return true;
			}
		}

		public virtual bool ProcessDelayedTasks(RequestPostProcessException e)
		{
			// The base passes the request on to the next node, so the call reaches the first node
			// that handles it; it returns false at the end of the chain.
			var next = Next;
			return next != null && next.ProcessDelayedTasks(e);
		}
		
		/// <summary>
		/// Searches only the nodes after this one, returning the first of type T whose Hwnd
		/// matches, or null.
		/// </summary>
		public T NextHwnd<T>(IntPtr hWnd) where T : TargetInfo
		{
			for (var e = Next; e != null; e = e.Next)
			{
				var ret = e as T;
				if (ret != null && ret.Hwnd == hWnd)
					return ret;
			}
			return null;
		}
		
		public T NextOfType<T>() where T : TargetInfo
		{
			for (var e = Next; e != null; e = e.Next)
			{
				var ret = e as T;
				if (ret != null)
					return ret;
			}
			return null;
		}
		
		public T PreviousOfType<T>() where T : TargetInfo
		{
			// Searches only the nodes before this one, nearest first.
			for (var e = Previous; e != null; e = e.Previous)
			{
				var ret = e as T;
				if (ret != null)
					return ret;
			}
			return null;
		}
	}
}
