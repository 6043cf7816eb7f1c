/*
 * Builds and orders target items for MSAA accessible objects inside a TargetInfoCollection, a
 * linked list navigated with Next, Previous, InsertBeforeSelf and InsertAfterSelf. A capture
 * starts from a screen point or an Accessible. It collects AccessibleInfo for the element and its
 * parents up to the desktop window, then inserts them child first, each inserted item serving as
 * the anchor for the next. Items for one window stay grouped beside an HwndTargetInfo, and
 * matching entries are reused. A final pass fills in info for items that still lack it. When the
 * accessibility calls must be retried, a delayed point item is inserted and the exception is
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data.Common;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using Solveto.Collection;
using Solveto.Win32;

namespace Solveto.ClickRecorder {
	[KnownType(typeof(HwndTargetInfo))]
	[KnownType(typeof(MsaaDelayedTargetInfoFromPoint))]
	[DataContract]
	[System.Serializable]
	public partial class MsaaTargetInfo: TargetInfo {
		private const int ERROR_INVALID_WINDOW_HANDLE = 1400;
		
		[DataMember(Name="AccessibleInfo")]
		private AccessibleInfo _AccessibleInfo;
		[DataMember(Name="IsHwndInvalid")]
		private bool _IsHwndInvalid;


		public MsaaTargetInfo() : base() { }

		/// <summary>
		/// The AccessibleInfo reference is copied only when the source is also an MsaaTargetInfo.
		/// </summary>
		protected override void CopyFrom(TargetInfo source) {
			base.CopyFrom(source);
			var msaa = source as MsaaTargetInfo;
			if (msaa != null) {
				this._AccessibleInfo = msaa._AccessibleInfo;
			}
		}
		protected static MsaaTargetInfo FromAccessible(Accessible acc) {
			return MsaaTargetInfo.FromAccessible(acc, null);
		}

		/// <summary>
		/// Returns the item that now holds aci, which is either an existing equal entry, a window
		/// item whose bounds match, or a new MsaaTargetInfo placed near the items for the same
		/// window.
		/// </summary>
		private static unsafe MsaaTargetInfo InsertAccessible(
			TargetInfoCollection rgtgt, TargetInfo after,
			AccessibleInfo aci) {
			var bounds = aci.Bounds;
			TargetInfo topItem = null;
			TargetInfo prevItem = null;
			HwndTargetInfo hwndInfo = null;

			var hWnd = (HWND__*)aci.Hwnd.ToPointer();
			bool fInvalidHwnd = false;
			if (hWnd != null) {
				// Searching from after keeps a parent next to the child just inserted rather than
				// matching an earlier run for the same window.
				if (after != null) {
					topItem = after.OfHwndFirstOrDefault(new IntPtr(hWnd));
				} else {
					topItem = rgtgt.OfHwndFirstOrDefault(new IntPtr(hWnd));
				}

				if (topItem != null) {
					// Scans the consecutive run of items for this window. prevItem ends as the
					// run's last item and hwndInfo as a window item seen in it.
					for (var ti = topItem; ; ) {
						var msaaInfo = ti as MsaaTargetInfo;
						if (msaaInfo != null) {
							var aci2 = ti.AccessibleInfo;
							if (aci2 != null
								&& aci.EqualsObject(aci2)) {
								return msaaInfo;
							}

							var hwndInfo1 = ti as HwndTargetInfo;
							if (hwndInfo1 != null) {
								// A window item whose window bounds equal the element's bounds
								// takes this info. Its old info first moves into a new item placed
								// before it.
								if (bounds.Equals(hwndInfo1.WindowBounds)) {
									hwndInfo1.MoveAccessibleBeforeSelf();
									hwndInfo1.CaptureAccessible(aci);
									return hwndInfo1;
								} else hwndInfo = hwndInfo1;
							}
						}
						prevItem = ti;
						ti = ti.Next;
						if (ti == null) break;
						if (ti.Hwnd.ToPointer() != hWnd) break;
					}
				}
				// No window item in the run, so one is created. An invalid-window-handle error
				// only marks the result, and other errors propagate.
				if (hwndInfo == null) {
					try {
						hwndInfo = HwndTargetInfo.FromHwnd(
							hWnd, HwndTargetInfoType.Msaa);
					} catch (Exception e) {
						if (Win32Error.IsWin32(e, ERROR_INVALID_WINDOW_HANDLE)) {
							fInvalidHwnd = true;
						} else throw;
					}
					if (!fInvalidHwnd) {
						// Placement order: after the existing run; else before the parent window's
						// item; else after the last item that is not a desktop or screen item;
						// else after the anchor; else at the start of the collection.
						if (prevItem != null) {
							prevItem.InsertAfterSelf(hwndInfo);
							prevItem = hwndInfo;
						} else {
							var parentItem = rgtgt
								.OfHwndFirstOrDefault(hwndInfo.HwndParent);
							if (parentItem != null) {
								parentItem.InsertBeforeSelf(hwndInfo);
							} else {
								var lastItem = rgtgt.LastOrDefault();
								if (HwndTargetInfo
									.IsDesktopOrScreenTargetInfo(lastItem)) {
									do {
										lastItem = lastItem.Previous;
									} while (HwndTargetInfo
										.IsDesktopOrScreenTargetInfo(lastItem));
								}
								if (lastItem != null) {
									lastItem.InsertAfterSelf(hwndInfo);
								} else if (after != null) {
									after.InsertAfterSelf(hwndInfo);
								} else {
									rgtgt.Insert(hwndInfo);
								}

							}
							prevItem = hwndInfo;
							topItem = hwndInfo;
						}

						hwndInfo.AddParentHwnds(aci.Bounds.Location);

						// When the bounds match, the new window item holds the info itself and no
						// separate MSAA item is made.
						if (bounds.Equals(hwndInfo.WindowBounds)) {
							hwndInfo.CaptureAccessible(aci);
							return hwndInfo;
						}
					}
				}
				
			}

			var mti = MsaaTargetInfo.FromAccessible(null, aci);

			if (fInvalidHwnd) mti.IsHwndInvalid = true;
			if (topItem == null) {
				if (after != null)
					after.InsertAfterSelf(mti);
				else
					rgtgt.Insert(mti);
				return mti;
			}
			// An element with empty bounds cannot be placed by containment, so it goes at the head
			// of the run, or after the anchor if the anchor is the head.
			if (bounds.IsEmpty) {
				if (object.ReferenceEquals(after, topItem))
					after.InsertAfterSelf(mti);
				else
					topItem.InsertBeforeSelf(mti);
				return mti;
			}
			// Places the item before the first item in the run whose bounds contain the element's
			// bounds. Reaching the run's end places it after that end, or before it when the end
			// is the window item.
			for (var ti2 = topItem; ti2 != null; ti2 = ti2.Next) {
				if (ti2.Bounds.Contains(bounds)) {
					if (object.ReferenceEquals(after, ti2))
						after.InsertAfterSelf(mti);
					else
						ti2.InsertBeforeSelf(mti);
					return mti;
				}
				if (object.ReferenceEquals(ti2, prevItem)) {
					if (object.ReferenceEquals(ti2, hwndInfo))
						ti2.InsertBeforeSelf(mti);
					else ti2.InsertAfterSelf(mti);
					return mti;
				}
			}
			prevItem.InsertAfterSelf(mti);
			return mti;
		}
		private static void InsertAccessibles(TargetInfoCollection rgtgt,
			TargetInfo after, IEnumerable<AccessibleInfo> rgaci) {
			// Each returned item becomes the anchor for the next, so a child-first list is laid
			// out in chain order.
			foreach (var aci in rgaci) {
				after = InsertAccessible(rgtgt, after, aci);
			}
		}
		public static void InsertDelayedFromPoint(TargetInfoCollection rgtgt, Point pt) {
			rgtgt.Insert(new MsaaDelayedTargetInfoFromPoint(pt));
		}
		public static void InsertAccessiblesFromPoint(
			TargetInfoCollection rgtgt,
			Point pt) {
			// The delayed point item records the capture for a later retry, and the rethrow lets
			// the caller know a retry is needed.
			try {
				InsertAccessiblesFromPointCore(rgtgt, pt);
			}catch(RequestPostProcessException) {
				InsertDelayedFromPoint(rgtgt, pt);
				throw;
			}
		}
		/// <summary>
		/// The desktop window is the limit, so the chain stops below the desktop. The Accessible is
		/// disposed before insertion because only the collected info is used.
		/// </summary>
		protected static unsafe void InsertAccessiblesFromPointCore(
			TargetInfoCollection rgtgt,
			Point pt) {
			IEnumerable<AccessibleInfo> rgaci = null;
			{
				var acc = Accessible.FromPoint(pt);
				if (acc != null) {
					try {
						var lim = FuncHelper.GetDesktopWindow();
						rgaci = acc.GetAccessibleInfoUntilHwndLim(lim);
					} finally {
						if (acc != null) acc.Dispose();
					}
					InsertAccessibles(rgtgt, null, rgaci);
					CaptureAccessiblesWhereNull(rgtgt);
				}
			}
		}

		public static void InsertAccessiblesFromAccessible(
			TargetInfoCollection rgtgt,
			Accessible acc, AccessibleInfo aci) {
			if (aci == null)
				aci = acc.GetAccessibleInfo();
			// The element is inserted first, then its parents are inserted after the returned
			// item.
			InsertAccessible(rgtgt, null, aci).AddParentAccessibles(acc);
		}

		public static void InsertAccessiblesFromAccessible(
			TargetInfoCollection rgtgt,
			Accessible acc)
			{
			InsertAccessiblesFromAccessible(rgtgt, acc, null);
			}

		/// <summary>
		/// The parent chain is inserted after this item in the collection that holds it (List).
		/// </summary>
		protected unsafe void AddParentAccessibles(Accessible acc) {
			IEnumerable<AccessibleInfo> rgaci = null;
			var rgtgt = this.List;
			var parent = acc.GetParent();
			if (parent != null) {
				try {
					var lim = FuncHelper.GetDesktopWindow();
					rgaci = parent.GetAccessibleInfoUntilHwndLim(lim);
				} finally {
					if (parent != null) parent.Dispose();
				}
				InsertAccessibles(rgtgt, this, rgaci);
				CaptureAccessiblesWhereNull(rgtgt);
			}
		}

		/// <summary>
		/// Fills the info for every MSAA item that still has none but reports a window handle.
		/// </summary>
		protected static unsafe void CaptureAccessiblesWhereNull(TargetInfoCollection rgtgt) {
			foreach (TargetInfo ti in rgtgt) {
				if (ti.AccessibleInfo != null) continue;

				var msaa = ti as MsaaTargetInfo;
				if (msaa != null) {
					var hWnd = (HWND__*)msaa.Hwnd.ToPointer();
					if (hWnd != null)
						msaa.CaptureAccessibleFromHwnd(hWnd);
				}
			}
		}
		/// <summary>
		/// Bounds and Hwnd come from the captured info, and are empty or zero until info is
		/// captured.
		/// </summary>
		public override System.Drawing.Rectangle Bounds {
			get {
				var aci = this.AccessibleInfo;
				if (aci != null) return aci.Bounds;
				return Rectangle.Empty;
			}
		}
		public override IntPtr Hwnd {
			get {
				var aci = this.AccessibleInfo;
				if (aci != null) return aci.Hwnd;
				return IntPtr.Zero;
			}
		}

		public bool IsHwndInvalid {
			[return: MarshalAs(UnmanagedType.U1)]
			get { return _IsHwndInvalid; }
			[param: MarshalAs(UnmanagedType.U1)]
			protected set { _IsHwndInvalid = value; }
		}
		public override AccessibleInfo AccessibleInfo {
			get { return _AccessibleInfo; }
		}

		protected void CaptureAccessible(Accessible acc, AccessibleInfo aci) {
			if (aci == null) aci = acc.GetAccessibleInfo();
			CaptureAccessible(aci);
		}
		protected void CaptureAccessible(Accessible acc) {
			CaptureAccessible(acc.GetAccessibleInfo());
		}
		protected void CaptureAccessible(AccessibleInfo aci) {
			this._AccessibleInfo = aci;
		}

		/// <summary>
		/// Hands the current info to a new item placed before this one and clears it here, so this
		/// item can capture different info.
		/// </summary>
		protected void MoveAccessibleBeforeSelf() {
			var aci = this._AccessibleInfo;
			if (aci != null) {
				var msaa = MsaaTargetInfo.FromAccessible(null, aci);
				this.InsertBeforeSelf(msaa);
				this._AccessibleInfo = null;
			}
		}

		/// <summary>
		/// Starts from the accessible object for the window (object id 0) and climbs parents until
		/// the info reports this same window, then stores it. Each replaced object is disposed, and
		/// the finally block disposes the last one.
		/// </summary>
		public unsafe void CaptureAccessibleFromHwnd(HWND__* hWnd) {
			var acc = Accessible.FromHwnd(hWnd, 0u);
			if (acc != null) {
				try {
					for (; ; ) {
						var aci = acc.GetAccessibleInfo();
						if (aci != null) {
							if (aci.Hwnd.ToPointer() == hWnd) {
								this.CaptureAccessible(aci);
								break;
							}
						}
						var parent = acc.GetParent();
						if (parent == null) break;
						if (acc != null) acc.Dispose();
						acc = parent;
					}
				} finally {
					if (acc != null) acc.Dispose();
				}
			}
		}
	}
}
