/*
 * Frees memory that shell functions allocate and hand back to the caller. It fetches the shell
 * allocator through SHGetMalloc on every call and passes the pointer to its Free method.
 */
namespace Solveto.Win32 {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;


    class Shell32 {

        #region interfaces
        [ComImport,
        Guid("00000002-0000-0000-c000-000000000046"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMalloc {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            IntPtr Alloc(int cb);

            [PreserveSig]
            IntPtr Realloc(
                IntPtr pv,
                int cb);
            [PreserveSig]
            void Free(IntPtr pv);

            [PreserveSig]
            int GetSize(IntPtr pv);
            [PreserveSig]
            int DidAlloc(IntPtr pv);

            [PreserveSig]
            void HeapMinimize();
        };
        #endregion

        /// <summary>
        /// With PreserveSig = false, a failing HRESULT becomes an exception and the out interface
        /// becomes the return value.
        /// </summary>
        [DllImport("shell32", EntryPoint = "SHGetMalloc", ExactSpelling = true, PreserveSig = false)]
        private static extern IMalloc SHGetMalloc();

        public static void FreeSHMemory(IntPtr ptr) {
            IMalloc malloc = SHGetMalloc();
            Logging.Assert(malloc != null, "SHGetMalloc");
            malloc.Free(ptr);
        }
    }

}
