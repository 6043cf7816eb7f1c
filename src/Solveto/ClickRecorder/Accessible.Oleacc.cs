using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Solveto;
using Solveto.Win32;

namespace Solveto.ClickRecorder {
	/// <summary>
	/// The part of <see cref="Accessible"/> that calls oleacc and the IAccessible vtable.
	/// </summary>
	public partial class Accessible {
		private const int S_OK = 0;
		private const int S_FALSE = 1;
		private const ushort VT_EMPTY = 0;
		private const ushort VT_DISPATCH = 9;
		private static Guid IID_IAccessible = new Guid("618736E0-3C3D-11CF-810C-00AA00389B71");

		// IAccessible vtable slots.
		private const int SLOT_QueryInterface = 0;
		private const int SLOT_AddRef = 1;
		private const int SLOT_Release = 2;
		private const int SLOT_get_accParent = 7;
		private const int SLOT_get_accChildCount = 8;
		private const int SLOT_get_accName = 10;
		private const int SLOT_get_accRole = 13;
		private const int SLOT_get_accState = 14;
		private const int SLOT_accLocation = 22;
		private const int SLOT_accHitTest = 24;

		private unsafe void Initialize(IAccessible* pia, int childId, [MarshalAs(UnmanagedType.U1)] bool fAddRef) {
			if (pia == null)
				throw new ArgumentNullException("pia");
			if (fAddRef)
				AddRef(pia);
			pIAccessible = pia;
			_ChildId = childId;
		}

		public int ChildId {
			get { return _ChildId; }
		}

		#region IUnknown

		private static unsafe uint AddRef(void* punk) {
			var vtbl = *(void***)punk;
			return ((delegate* unmanaged[Stdcall]<void*, uint>)vtbl[SLOT_AddRef])(punk);
		}

		private static unsafe uint Release(void* punk) {
			var vtbl = *(void***)punk;
			return ((delegate* unmanaged[Stdcall]<void*, uint>)vtbl[SLOT_Release])(punk);
		}

		/// <summary>QueryInterface(IID_IAccessible) of any COM object; null if it has no IAccessible.</summary>
		private static unsafe IAccessible* QueryIAccessible(void* punk) {
			if (punk == null) return null;
			var vtbl = *(void***)punk;
			void* pv = null;
			Guid iid = IID_IAccessible;
			int hr = ((delegate* unmanaged[Stdcall]<void*, Guid*, void**, int>)vtbl[SLOT_QueryInterface])(punk, &iid, &pv);
			if (hr < 0) return null;
			return (IAccessible*)pv;
		}

		public static unsafe void DisposeIAccessible(ref IAccessible* p) {
			var pia = p;
			if (pia != null) {
				p = null;
				Release(pia);
			}
		}

		#endregion

		/// <summary>
		/// Creates an Accessible from an IAccessible and a child VARIANT (VT_I4 child id, VT_DISPATCH child object
		/// or VT_EMPTY = <paramref name="childIdDefault"/>). The VARIANT is cleared.
		/// </summary>
		/// <param name="fAddRef">true if <paramref name="pia"/> stays owned by the caller; false if its reference is handed over.</param>
		private static unsafe Accessible FromVarChild(IAccessible* pia, tagVARIANT* pvarChild, [MarshalAs(UnmanagedType.U1)] bool fAddRef, int childIdDefault) {
			try {
				switch (pvarChild->vt) {
					case VT_I4: {
							var acc = new Accessible(pia, pvarChild->lVal, fAddRef);
							fAddRef = true;
							return acc;
						}
					case VT_DISPATCH: {
							var piaChild = QueryIAccessible(pvarChild->pdispVal);
							if (piaChild == null) return null;
							return new Accessible(piaChild, CHILDID_SELF, false);
						}
					case VT_EMPTY: {
							if (pia == null) return null;
							var acc = new Accessible(pia, childIdDefault, fAddRef);
							fAddRef = true;
							return acc;
						}
					default:
						return null;
				}
			} finally {
				if (!fAddRef && pia != null)
					Release(pia);
				FuncHelper.VariantClear(pvarChild);
			}
		}

		public static unsafe Accessible TryCreate(IntPtr hwnd, int idObject, int idChild) {
			IAccessible* pia = null;
			tagVARIANT varChild;
			FuncHelper.VariantInit(&varChild);
			int hr = NativeMethods.AccessibleObjectFromEvent((HWND__*)hwnd.ToPointer(), unchecked((uint)idObject), unchecked((uint)idChild), &pia, &varChild);
			if (hr < 0 || pia == null)
				return null;
			return FromVarChild(pia, &varChild, false, CHILDID_SELF);
		}

		public static unsafe Accessible FromPoint(Point ptScreen) {
			IAccessible* pia = null;
			tagVARIANT varChild;
			FuncHelper.VariantInit(&varChild);
			int hr = NativeMethods.AccessibleObjectFromPoint(new tagPOINT(ptScreen.X, ptScreen.Y), &pia, &varChild);
			if (hr < 0 || pia == null) {
				HandleAccessibleHResultOrDefault(hr, "AccessibleObjectFromPoint");
				return null;
			}
			return FromVarChild(pia, &varChild, false, CHILDID_SELF);
		}

		public static unsafe Accessible FromHwnd(HWND__* hWnd, uint idObject) {
			void* pv = null;
			Guid iid = IID_IAccessible;
			int hr = NativeMethods.AccessibleObjectFromWindow(hWnd, idObject, &iid, &pv);
			if (hr < 0 || pv == null) {
				HandleAccessibleHResultOrDefault(hr, "AccessibleObjectFromWindow");
				return null;
			}
			return new Accessible((IAccessible*)pv, false);
		}

		/// <summary>accHitTest; null if the point is outside or hits this element itself.</summary>
		public unsafe Accessible HitTest(Point ptScreen) {
			var pia = pIAccessible;
			if (pia == null) throw new ObjectDisposedException(GetType().Name);
			if (_ChildId != CHILDID_SELF) return null;
			tagVARIANT varChild;
			FuncHelper.VariantInit(&varChild);
			int hr = ((delegate* unmanaged[Stdcall]<IAccessible*, int, int, tagVARIANT*, int>)pia->lpVtbl[SLOT_accHitTest])(pia, ptScreen.X, ptScreen.Y, &varChild);
			if (hr != S_OK) {
				FuncHelper.VariantClear(&varChild);
				HandleAccessibleHResultOrDefault(hr, "accHitTest");
				return null;
			}
			if (varChild.vt == VT_I4 && varChild.lVal == CHILDID_SELF)
				return null;
			var acc = FromVarChild(pia, &varChild, true, CHILDID_SELF);
			if (acc != null && Equals(acc)) {
				acc.Dispose();
				return null;
			}
			return acc;
		}

		public unsafe uint GetRole(out string description) {
			description = null;
			var pia = pIAccessible;
			if (pia == null) throw new ObjectDisposedException(GetType().Name);
			tagVARIANT varChild, varRole;
			InitializeChildId(&varChild);
			FuncHelper.VariantInit(&varRole);
			int hr = ((delegate* unmanaged[Stdcall]<IAccessible*, tagVARIANT, tagVARIANT*, int>)pia->lpVtbl[SLOT_get_accRole])(pia, varChild, &varRole);
			try {
				if (hr < 0) {
					HandleAccessibleHResultOrDefault(hr, "get_accRole");
					return 0;
				}
				if (varRole.vt != VT_I4) return 0;
				uint role = unchecked((uint)varRole.lVal);
				description = GetRoleText((AccessibleRole)role);
				return role;
			} finally {
				FuncHelper.VariantClear(&varRole);
			}
		}

		private unsafe int GetState(out uint state) {
			state = 0;
			var pia = pIAccessible;
			tagVARIANT varChild, varState;
			InitializeChildId(&varChild);
			FuncHelper.VariantInit(&varState);
			int hr = ((delegate* unmanaged[Stdcall]<IAccessible*, tagVARIANT, tagVARIANT*, int>)pia->lpVtbl[SLOT_get_accState])(pia, varChild, &varState);
			if (hr >= 0 && varState.vt == VT_I4)
				state = unchecked((uint)varState.lVal);
			FuncHelper.VariantClear(&varState);
			return hr;
		}

		/// <summary>Calls one of the get_accXxx(VARIANT, BSTR*) methods.</summary>
		private unsafe int GetBstrProperty(int slot, int childId, out string value) {
			value = null;
			var pia = pIAccessible;
			if (pia == null) throw new ObjectDisposedException(GetType().Name);
			tagVARIANT varChild;
			FuncHelper.VariantInit(&varChild);
			varChild.vt = VT_I4;
			varChild.lVal = childId;
			char* bstr = null;
			int hr = ((delegate* unmanaged[Stdcall]<IAccessible*, tagVARIANT, char**, int>)pia->lpVtbl[slot])(pia, varChild, &bstr);
			try {
				if (hr >= 0)
					value = BstrToString(bstr);
			} finally {
				if (bstr != null)
					NativeMethods.SysFreeString(bstr);
			}
			return hr;
		}

		public unsafe string TryGetName(int childId) {
			string name;
			int hr = GetBstrProperty(SLOT_get_accName, childId, out name);
			if (hr < 0) {
				HandleAccessibleHResultOrDefault(hr, "get_accName");
				return null;
			}
			return name;
		}

		public unsafe Rectangle Location {
			get {
				var pia = pIAccessible;
				if (pia == null) throw new ObjectDisposedException(GetType().Name);
				int x = 0, y = 0, cx = 0, cy = 0;
				tagVARIANT varChild;
				InitializeChildId(&varChild);
				int hr = ((delegate* unmanaged[Stdcall]<IAccessible*, int*, int*, int*, int*, tagVARIANT, int>)pia->lpVtbl[SLOT_accLocation])(pia, &x, &y, &cx, &cy, varChild);
				if (hr < 0) {
					HandleAccessibleHResultOrDefault(hr, "accLocation");
					return Rectangle.Empty;
				}
				return new Rectangle(x, y, cx, cy);
			}
		}

		/// <summary>accParent; for a simple child element, the object that holds it. null at the top.</summary>
		public unsafe Accessible GetParent() {
			var pia = pIAccessible;
			if (pia == null) throw new ObjectDisposedException(GetType().Name);
			if (_ChildId != CHILDID_SELF)
				return new Accessible(pia, CHILDID_SELF, true);
			void* pdisp = null;
			int hr = ((delegate* unmanaged[Stdcall]<IAccessible*, void**, int>)pia->lpVtbl[SLOT_get_accParent])(pia, &pdisp);
			if (hr != S_OK || pdisp == null) {
				if (hr < 0) HandleAccessibleHResultOrDefault(hr, "get_accParent");
				return null;
			}
			try {
				var piaParent = QueryIAccessible(pdisp);
				if (piaParent == null) return null;
				return new Accessible(piaParent, CHILDID_SELF, false);
			} finally {
				Release(pdisp);
			}
		}

		public unsafe Accessible[] GetChildItems() {
			var pia = pIAccessible;
			if (pia == null) throw new ObjectDisposedException(GetType().Name);
			if (_ChildId != CHILDID_SELF)
				return new Accessible[0];
			int count = 0;
			int hr = ((delegate* unmanaged[Stdcall]<IAccessible*, int*, int>)pia->lpVtbl[SLOT_get_accChildCount])(pia, &count);
			if (hr < 0) {
				HandleAccessibleHResultOrDefault(hr, "get_accChildCount");
				return new Accessible[0];
			}
			if (count <= 0)
				return new Accessible[0];
			var rgvar = new tagVARIANT[count];
			int obtained = 0;
			var list = new List<Accessible>(count);
			fixed (tagVARIANT* pvar = rgvar) {
				for (int i = 0; i < count; ++i)
					FuncHelper.VariantInit(&pvar[i]);
				hr = NativeMethods.AccessibleChildren(pia, 0, count, pvar, &obtained);
				try {
					if (hr < 0) {
						HandleAccessibleHResultOrDefault(hr, "AccessibleChildren");
						return new Accessible[0];
					}
					for (int i = 0; i < obtained; ++i) {
						if (pvar[i].vt == VT_I4 && pvar[i].lVal == CHILDID_SELF) continue;
						var acc = FromVarChild(pia, &pvar[i], true, CHILDID_SELF);
						if (acc != null) list.Add(acc);
					}
				} finally {
					for (int i = 0; i < count; ++i)
						FuncHelper.VariantClear(&pvar[i]);
				}
			}
			return list.ToArray();
		}

		public unsafe IntPtr GetHwnd() {
			var pia = pIAccessible;
			if (pia == null) throw new ObjectDisposedException(GetType().Name);
			HWND__* hWnd = null;
			int hr = NativeMethods.WindowFromAccessibleObject(pia, &hWnd);
			if (hr < 0) {
				HandleAccessibleHResultOrDefault(hr, "WindowFromAccessibleObject");
				return IntPtr.Zero;
			}
			return new IntPtr(hWnd);
		}

		/// <summary>
		/// Takes a snapshot of all properties of this element. Failing properties are recorded as errors of the info.
		/// </summary>
		public unsafe AccessibleInfo GetAccessibleInfo() {
			var pia = pIAccessible;
			if (pia == null) throw new ObjectDisposedException(GetType().Name);
			var aci = new AccessibleInfo();
			string s;
			int hr;

			aci.Hwnd = GetHwnd();
			aci.ChildId = _ChildId;
			aci.ObjectId = new IntPtr(pia);

			hr = GetBstrProperty(SLOT_get_accName, _ChildId, out s);
			HandleCritialHResultOrDefault(hr, "Name", aci);
			aci.Name = s;

			{
				tagVARIANT varChild, varRole;
				InitializeChildId(&varChild);
				FuncHelper.VariantInit(&varRole);
				hr = ((delegate* unmanaged[Stdcall]<IAccessible*, tagVARIANT, tagVARIANT*, int>)pia->lpVtbl[SLOT_get_accRole])(pia, varChild, &varRole);
				HandleCritialHResultOrDefault(hr, "Role", aci);
				if (hr >= 0 && varRole.vt == VT_I4) {
					aci.Role = (AccessibleRole)varRole.lVal;
					aci.RoleText = GetRoleText(aci.Role);
				}
				FuncHelper.VariantClear(&varRole);
			}

			uint state;
			hr = GetState(out state);
			HandleCritialHResultOrDefault(hr, "State", aci);
			aci.State = (AccessibleStates)state;

			{
				int x = 0, y = 0, cx = 0, cy = 0;
				tagVARIANT varChild;
				InitializeChildId(&varChild);
				hr = ((delegate* unmanaged[Stdcall]<IAccessible*, int*, int*, int*, int*, tagVARIANT, int>)pia->lpVtbl[SLOT_accLocation])(pia, &x, &y, &cx, &cy, varChild);
				HandleCritialHResultOrDefault(hr, "Location", aci);
				if (hr >= 0)
					aci.Bounds = new Rectangle(x, y, cx, cy);
			}
			return aci;
		}

		/// <summary>oleacc version (major.minor.build.qfe).</summary>
		public static unsafe Version GetFileVersion() {
			uint ver = 0, build = 0;
			GetFileVersion(&ver, &build);
			return new Version((int)(ver >> 16), (int)(ver & 0xFFFF), (int)(build >> 16), (int)(build & 0xFFFF));
		}

		public static string GetRoleText(AccessibleRole role) {
			var sb = new StringBuilder(128);
			uint len = NativeMethods.GetRoleTextW(unchecked((uint)role), sb, (uint)sb.Capacity);
			if (len == 0) return null;
			return sb.ToString();
		}
	}
}
