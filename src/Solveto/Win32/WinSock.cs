/*
 * Declares the Winsock namespace-lookup entry points and the query-set structure they take. A
 * lookup follows a fixed order. WSALookupServiceBegin fills a handle from the restrictions.
 * WSALookupServiceNext is then called repeatedly with that handle and a results buffer whose
 * length is passed in and out. WSALookupServiceEnd releases the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Solveto.Win32
{
	internal class WinSock
	{
		/// <summary>
		/// Sequential layout and this field order must mirror the native structure. CharSet.Auto
		/// marshals the strings as Unicode on NT-based Windows.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		struct WSAQUERYSET 
		{
			public Int32    dwSize;
			public String   szServiceInstanceName;
			public IntPtr   lpServiceClassId;
			public IntPtr   lpVersion;
			public String   lpszComment;
			public Int32    dwNameSpace;
			public IntPtr   lpNSProviderId;
			public String   lpszContext;
			public Int32    dwNumberOfProtocols;
			public IntPtr   lpafpProtocols;
			public String   lpszQueryString;
			public Int32    dwNumberOfCsAddrs;
			public IntPtr   lpcsaBuffer;
			public Int32    dwOutputFlags;
			public IntPtr   Blob;
		}
		[DllImport("ws2_32.dll", EntryPoint="WSALookupServiceBegin",
				CharSet=CharSet.Auto, SetLastError=true)]
		extern private static Int32 WSALookupServiceBegin(
			WSAQUERYSET lpqsRestrictions, Int32 dwControlFlags, ref Int32 lphLookup);
		
		[DllImport("ws2_32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		extern private static Int32 WSALookupServiceNext(
			Int32 hLookup, Int32 dwControlFlags, ref Int32 lpdwBufferLength, IntPtr pqsResults);

		[DllImport("ws2_32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		extern private static Int32 WSALookupServiceEnd(Int32 hLookup);
	}
}
