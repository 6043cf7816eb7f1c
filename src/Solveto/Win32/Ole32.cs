/*
 * Declarations for OLE commands and COM activation, plus one helper that empties the system
 * clipboard. The enum values match the Windows SDK constants of the same names and cross interop
 * as plain integers, so the numbers must stay unchanged. CoCreateInstance is declared twice: one
 * overload turns a failing HRESULT into an exception and returns the object, while the other
 * returns the HRESULT and hands back the object through an out parameter.
 */
namespace Solveto.Win32 {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;


    public class Ole32 {
        #region from include\ocidl.h
        /// <summary>
        /// Execution options for an OLE command, as taken by IOleCommandTarget.Exec.
        /// </summary>
        internal enum OLECMDEXECOPT : int {
            OLECMDEXECOPT_DODEFAULT = 0,
            OLECMDEXECOPT_PROMPTUSER = 1,
            OLECMDEXECOPT_DONTPROMPTUSER = 2,
            OLECMDEXECOPT_SHOWHELP = 3
        }

        /// <summary>
        /// Status bits that combine with OR, for example OLECMDF_SUPPORTED | OLECMDF_ENABLED = 0x3.
        /// </summary>
        internal enum OLECMDF : int {
            OLECMDF_DEFHIDEONCTXTMENU = 0x00000020,
            OLECMDF_ENABLED = 0x00000002,
            OLECMDF_INVISIBLE = 0x00000010,
            OLECMDF_LATCHED = 0x00000004,
            OLECMDF_NINCHED = 0x00000008,
            OLECMDF_SUPPORTED = 0x00000001
        }
        #endregion

        #region from include\shobjidl.h
        internal enum OLECMDID : int {
            OLECMDID_PAGESETUP = 8,
            OLECMDID_PRINT = 6,
            OLECMDID_PRINTPREVIEW = 7,
            OLECMDID_PROPERTIES = 10,
            OLECMDID_SAVEAS = 4,
        }
        #endregion

        #region Ole32
        /// <summary>
        /// The composite values are built from the single bits: CLSCTX_INPROC = 0x1 | 0x2 = 0x3,
        /// CLSCTX_SERVER = 0x1 | 0x4 | 0x10 = 0x15, and CLSCTX_ALL = 0x15 | 0x2 = 0x17.
        /// </summary>
        [Flags]
        internal enum CLSCTX : uint {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,

            CLSCTX_INPROC = (CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER),
            CLSCTX_SERVER = (CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER),
            CLSCTX_ALL = (CLSCTX_SERVER | CLSCTX_INPROC_HANDLER)
        }

        /// <summary>
        /// Interface id of IUnknown, usable as riid to get the bare object from CoCreateInstance.
        /// </summary>
        internal static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        [DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        internal static extern object CoCreateInstance([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, CLSCTX dwClsContext, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        /// <summary>
        /// A result of 0 (HRESULT.S_OK) means success, and ppv is meaningful only then.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true)]
        internal static extern Int32 CoCreateInstance([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, CLSCTX dwClsContext, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);

        /// <summary>
        /// Puts pDataObj on the clipboard; passing null empties it.
        /// </summary>
        [DllImport("ole32.dll")]
        internal extern static int OleSetClipboard(IDataObject pDataObj);

        #endregion

        public static void ClearClipboard() {
            OleSetClipboard(null);
        }

    }
}
