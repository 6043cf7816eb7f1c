using System;
using System.Runtime.InteropServices;

namespace Solveto.Win32
{
    public partial class WebBrowserWindow
    {
        /// <summary>
        /// The ShellWindows coclass (CLSID_ShellWindows); <c>new</c> creates it through COM.
        /// </summary>
        [ComImport, Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39"), ClassInterface(ClassInterfaceType.None)]
        class ShellWindowsClass
        {
        }
    }
}
