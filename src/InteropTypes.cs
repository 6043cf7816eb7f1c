using System;
using System.Runtime.InteropServices;

// Native Win32/COM types (global namespace, as the native headers name them).
// Only pointers to the handle types are used; they carry no managed data.

[StructLayout(LayoutKind.Sequential)]
public struct HWND__ { public int unused; }

[StructLayout(LayoutKind.Sequential)]
public struct HRGN__ { public int unused; }

[StructLayout(LayoutKind.Sequential)]
public struct HDC__ { public int unused; }

[StructLayout(LayoutKind.Sequential)]
public struct tagRECT {
	public int left;
	public int top;
	public int right;
	public int bottom;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagPOINT {
	public int x;
	public int y;
	public tagPOINT(int x, int y) { this.x = x; this.y = y; }
}

/// <summary>VARIANT: vt + 3 reserved words + a pointer-sized union + a pointer-sized record part (16 bytes x86, 24 bytes x64).</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct tagVARIANT {
	public ushort vt;
	public ushort wReserved1;
	public ushort wReserved2;
	public ushort wReserved3;
	public IntPtr data0;
	public IntPtr data1;

	public int lVal {
		get { return unchecked((int)data0.ToInt64()); }
		set { data0 = new IntPtr(value); }
	}
	public void* pdispVal {
		get { return data0.ToPointer(); }
	}
	public char* bstrVal {
		get { return (char*)data0.ToPointer(); }
	}
}

/// <summary>COM IAccessible (IUnknown 3 + IDispatch 4 + IAccessible 21 slots); called through its vtable.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct IAccessible {
	public void** lpVtbl;
}

/// <summary>A WinEvent as received by the WinEvent hook (identity of the accessible object that raised it).</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct MSAAEVENT {
	public uint eventId;
	public IntPtr hwnd;
	public int idObject;
	public int idChild;
	public uint idEventThread;
	public uint dwmsEventTime;
}
