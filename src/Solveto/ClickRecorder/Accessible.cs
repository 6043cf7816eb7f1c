/*
 * Wraps an MSAA IAccessible pointer and a child id as a disposable object, and finds the
 * accessible object at a screen point by hit testing down to the deepest element. Errors from
 * accessibility calls go through shared HRESULT handlers. Not-implemented and member-not-found are
 * tolerated. The input-sync-call error becomes a RequestPostProcessException so the caller can
 * retry later. Other failures either throw or are recorded on an AccessibleInfo. Equality and
 * hashing use the pointer and the child id, and IsDisposed reports true once the pointer is null.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualC;
using Solveto;
using Solveto.Win32;

namespace Solveto.ClickRecorder {
	public partial class Accessible: DisposableObject {
		private const int CHILDID_SELF = 0;
		private const int VT_I4 = 3;
		private const int E_NOTIMPL = unchecked((int)0x80004001);
		private const int DISP_E_MEMBERNOTFOUND = unchecked((int)0x80020003);
		private const int RPC_E_CANTCALLOUT_ININPUTSYNCCALL = unchecked((int)0x8001010D);

		private unsafe IAccessible* pIAccessible;
		private int _ChildId;

		/// <summary>
		/// If Initialize throws, the base dispose runs before the exception propagates, so a
		/// half-built wrapper is not left holding resources.
		/// </summary>
		private unsafe Accessible(IAccessible* pia, int childId, [MarshalAs(UnmanagedType.U1)] bool fAddRef) {
			bool fSuccess = false;
			try {
				Initialize(pia, childId, fAddRef);
				fSuccess = true;
			} finally {
				if (!fSuccess) base.Dispose(true);
			}
		}
		/// <summary>
		/// Same cleanup rule as the constructor above, but for the object itself (CHILDID_SELF)
		/// rather than one of its children.
		/// </summary>
		private unsafe Accessible(IAccessible* pia, [MarshalAs(UnmanagedType.U1)] bool fAddRef) {
			bool fSuccess = false;
			try {
				Initialize(pia, CHILDID_SELF, fAddRef);
				fSuccess = true;
			}
			finally {
				if (!fSuccess) base.Dispose(true);
			}
		}

		private static unsafe Accessible FromVarChild(IAccessible* pia, tagVARIANT* pvarChild) {
			return FromVarChild(pia, pvarChild, false, CHILDID_SELF);
		}

		public static unsafe Accessible TryCreate(MSAAEVENT* msaa) {
			return TryCreate(msaa->hwnd, msaa->idObject, msaa->idChild);
		}

		/// <summary>
		/// Descends through repeated HitTest calls until one returns null, disposing each
		/// intermediate object, so the caller owns only the deepest hit. Example: window, then
		/// pane, then button; the window and pane are disposed and the button is returned.
		/// </summary>
		public static Accessible FromPointWithHitTest(Point ptScreen) {
			Accessible acc = FromPoint(ptScreen);
			Accessible res = acc.HitTest(ptScreen);
			if (res != null) {
				for (; ; ) {
					if (acc != null) acc.Dispose();
					acc = res;
					res = res.HitTest(ptScreen);
					if (res == null) break;
				}
			}
			return acc;
		}

		/// <summary>
		/// MSAA methods take the child id as a VARIANT, so the id is packed as a 4-byte integer
		/// (VT_I4).
		/// </summary>
		private unsafe void InitializeChildId(tagVARIANT* pvar) {
			FuncHelper.VariantInit(pvar);
			pvar->vt = VT_I4;
			pvar->lVal = _ChildId;
		}

		public uint Role {
			get {
				string d;
				return GetRole(out d);
			}
		}
		public string RoleName {
			get {
				// A role value that is not defined in AccessibleRole gives its number as text.
				return ((AccessibleRole)Role).ToString();
			}
		}

		/// <summary>
		/// Null stays null and an empty BSTR becomes string.Empty; other text is copied up to its
		/// terminating null and filtered through RemoveInvalidChars.
		/// </summary>
		private static unsafe string BstrToString(char* bstr) {
			if (bstr == null) return null;
			if (*bstr == '\0') return string.Empty;
			return TextSettings.RemoveInvalidChars(
					new string(bstr));
		}

		/// <summary>
		/// A failed HRESULT yields null only when HandleAccessibleHResultOrDefault tolerates it;
		/// otherwise that handler throws first.
		/// </summary>
		private static unsafe string BstrToString(char* bstr, int hr, string msg) {
			if (hr < 0) {
				HandleAccessibleHResultOrDefault(hr, msg);
				return null;
			}
			return BstrToString(bstr);
		}

		public unsafe string Name {
			get {
				return TryGetName(CHILDID_SELF);
			}
		}

		/// <summary>
		/// Walks from this object up through its parents and collects info child first. It stops
		/// before the first entry whose window is hWndLim, or when no parent remains. This object
		/// is never disposed here, and each parent is disposed once it has been passed. Example:
		/// button, then dialog, then desktop, with the limit set to the desktop, gives [button,
		/// dialog].
		/// </summary>
		public unsafe List<AccessibleInfo> GetAccessibleInfoUntilHwndLim(HWND__* hWndLim) {
			Accessible acc = this;
			try {
				List<AccessibleInfo> rgaci = new List<AccessibleInfo>();

				for (;;) {
					var aci = acc.GetAccessibleInfo();
					if (aci.Hwnd.ToPointer() == hWndLim) break;
					rgaci.Add(aci);
					var parent = acc.GetParent();
					if (parent == null) break;
					if (!object.ReferenceEquals(this, acc)) acc.Dispose();
					acc = parent;
				}
				return rgaci;
			}
			finally {
				if (!object.ReferenceEquals(this, acc)
					&& acc != null)
					acc.Dispose();
			}
		}

		/// <summary>
		/// The matching child is nulled in the array, so the finally block disposes every other
		/// child but hands the match to the caller, who must dispose it.
		/// </summary>
		public Accessible HitTestByLocation(Point ptScreen) {
			Accessible[] childItems = GetChildItems();
			try {
				for (int i = 0; i < childItems.Length; ++i) {
					var acc = childItems[i];
					var rc = acc.Location;
					if (rc.Contains(ptScreen)) {
						childItems[i] = null;
						return acc;
					}
				}
			}
			finally {
				for (int i = 0; i < childItems.Length; ++i)
					DisposableHelper.TryDispose(ref childItems[i]);
			}
			return null;
		}

		public static unsafe void GetFileVersion(uint* pdwVer, uint* pdwBuild) {
			FuncHelper.GetOleaccVersionInfo(pdwVer, pdwBuild);
		}

		private unsafe void ReleaseIAccessible() {
			DisposeIAccessible(ref pIAccessible);
		}

		public unsafe bool IsDisposed {
			[return: MarshalAs(UnmanagedType.U1)]
			get { return pIAccessible == null; }
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Equals(Accessible acc) {
			if (acc == null) return false;
			if (pIAccessible == acc.pIAccessible
				&& _ChildId == acc._ChildId)
				return true;
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Equals(object obj) {
			return Equals(obj as Accessible);
		}

		/// <summary>
		/// Combines the same two fields that Equals compares, so equal wrappers produce equal
		/// hashes.
		/// </summary>
		public override unsafe int GetHashCode() {
			return _ChildId.GetHashCode() ^ new IntPtr(pIAccessible).GetHashCode();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsPostProcessRequired(int hr) {
			return hr == RPC_E_CANTCALLOUT_ININPUTSYNCCALL;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsPostProcessRequired(Exception err) {
			return IsPostProcessRequired(
				Marshal.GetHRForException(err));
		}

		private static void HandleAccessibleHResult(int hr, string msg) {
			if (hr < 0) {
				if (hr == RPC_E_CANTCALLOUT_ININPUTSYNCCALL)
					throw new RequestPostProcessException(
						msg, RPC_E_CANTCALLOUT_ININPUTSYNCCALL);
				FuncHelper.ThrowHRException(hr, msg);
				return;
			}
		}

		/// <summary>
		/// E_NOTIMPL and DISP_E_MEMBERNOTFOUND are treated as an unsupported property rather than
		/// an error.
		/// </summary>
		private static void HandleAccessibleHResultOrDefault(int hr, string msg) {
			if (hr < 0 && hr != E_NOTIMPL
				&& hr != DISP_E_MEMBERNOTFOUND)
				HandleAccessibleHResult(hr, msg);
		}

		/// <summary>
		/// Unlike HandleAccessibleHResult, ordinary failures are recorded on aci instead of thrown;
		/// only the input-sync-call error still throws.
		/// </summary>
		private static void HandleCritialHResultOrDefault(int hr, string msg,
			AccessibleInfo aci) {
			if (hr != E_NOTIMPL) {
				if (hr == RPC_E_CANTCALLOUT_ININPUTSYNCCALL)
					throw new RequestPostProcessException(msg, RPC_E_CANTCALLOUT_ININPUTSYNCCALL);
				else if (hr == DISP_E_MEMBERNOTFOUND) { }
				else if (hr < 0)
					aci.AddError(hr, msg);
			}
		}
		/// <summary>
		/// The finally block keeps base disposal running even if releasing the pointer throws.
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				try {
					ReleaseIAccessible();
				}
				finally {
					base.Dispose(true);
				}
			}
			else base.Dispose(false);
		}
	}
}
