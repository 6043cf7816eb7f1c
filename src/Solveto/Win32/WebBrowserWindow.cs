/*
 * Wraps the browser windows the shell reports, through COM interop, and offers static helpers to
 * open a URL and read the browser version from the registry. GetWindows creates the shell windows
 * collection, casts it to the IShellWindows declaration, and yields one wrapper for each item
 * exposing IWebBrowser2. Those wrappers read location and document data from the COM object on
 * every property access. The HtmlDocument property turns the raw DOM object into a Windows Forms
 * HtmlDocument by reflection on non-public members. Errors while opening a URL, reading the
 * registry or enumerating windows are logged instead of thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Solveto.Win32
{
    /// <summary>
    /// http://support.microsoft.com/default.aspx?scid=kb;en-us;236271
    /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/winfunctions/shellwindows.asp
    /// </summary>
    public partial class WebBrowserWindow
    {
        /// <summary>
        /// This COM browser object backs every instance property; it is set once in the constructor
        /// and is never null.
        /// </summary>
        readonly IWebBrowser2 _WebBrowser;

        /// <summary>
        /// The constructor is private, so wrappers come only from GetWindows; a null object is
        /// rejected by the argument check.
        /// </summary>
        WebBrowserWindow(IWebBrowser2 wb)
        {
            Logging.ValidateArgumentIsNotNull(wb, "IWebBrowser2");
            _WebBrowser = wb;
        }

        public static void GoToWeb(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            // Forwards the Uri's string form to the string overload, which does the work.
            GoToWeb(uri.ToString());
        }

        public static void GoToWeb(string url)
        {
            // An empty string is rejected the same way as null, with ArgumentNullException.
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url");
            }

            try
            {
                // With UseShellExecute the URL is handed to the shell, which opens it with the
                // handler registered for its scheme. Any exception from starting it is logged and
                // swallowed, so callers never see it.
                var startInfo = new ProcessStartInfo(url);
                startInfo.Verb = "open";
                startInfo.UseShellExecute = true;
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Logging.Fail(ex, "Failed to show {0}", url);
            }
        }


        public static string IeVersionText
        {
            get
            {
                try
                {
                    // Returns null when the key or its Version value is missing, and also on any
                    // exception, which is logged. A non-string value is turned into text with
                    // ToString.
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
                    {
                        if (key == null)
                        {
                            return null;
                        }

                        object value = key.GetValue("Version");
                        if (value == null)
                        {
                            return null;
                        }

                        return value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    Logging.Fail(ex);
                    return null;
                }
            }
        }

        public static IEnumerable<WebBrowserWindow> GetWindows()
        {
            // As an iterator, this body runs only when the result is enumerated, and again for
            // each new enumeration, creating a fresh shell windows object each time.
            var shell = new ShellWindowsClass();
            // The as-cast queries the COM object for IShellWindows; if that fails, it is logged
            // and the sequence is empty.
            var shellWindows = shell as IShellWindows;
            if (shellWindows == null)
            {
                Logging.Fail("IShellWindows");
                yield break;
            }

            // Null items and items without IWebBrowser2 are logged and skipped, so the sequence
            // can be shorter than the collection.
            foreach (object obj in shellWindows)
            {
                if (obj == null)
                {
                    Logging.Fail("Window");
                    continue;
                }

                var wb = obj as IWebBrowser2;
                if (wb == null)
                {
                    Logging.Fail("Not IWebBrowser2");
                    continue;
                }

                yield return new WebBrowserWindow(wb);
            }
        }

        public string LocationUrl
        {
            get
            {
                return _WebBrowser.LocationURL;
            }
        }
        public Uri LocationUri
        {
            get
            {
                // LocationURL must be absolute; a relative or malformed value makes the Uri
                // constructor throw UriFormatException.
                return new Uri(LocationUrl, UriKind.Absolute);
            }
        }

        public string LocationName
        {
            get
            {
                return _WebBrowser.LocationName;
            }
        }

        public object DomDocument
        {
            get
            {
                // Returned as the raw IDispatch object without wrapping; null passes through.
                return _WebBrowser.Document;
            }
        }

        public HtmlDocument HtmlDocument
        {
            get
            {
                object doc = DomDocument;
                if (doc == null)
                {
                    return null;
                }

                // The HtmlDocument constructor used here is non-public, so it is reached by
                // reflection with a new internal HtmlShimManager and the DOM object. GetType with
                // throwOnError true throws if that internal type is absent from the loaded
                // System.Windows.Forms assembly.
                Type type = typeof(HtmlDocument);
                var assembly = type.Assembly;
                Logging.Assert(assembly != null, "typeof(HtmlDocument).Assembly");

                var shimManagerType = assembly.GetType("System.Windows.Forms.HtmlShimManager", true);
                // The true argument permits the non-public parameterless constructor. A new shim
                // manager is made on every read, so each access returns a separate wrapper.
                var shimManager = Activator.CreateInstance(shimManagerType, true);
                Logging.Assert(shimManager != null, "HtmlShimManager");

                object html = Activator.CreateInstance(type,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance, null, new object[] { shimManager, doc }, null, null);
                Logging.Assert(html != null, "CreateInstance");

                var result = html as HtmlDocument;
                Logging.Assert(result != null, "CreateInstance->{0}", html);
                return result;
            }
        }

        /// <summary>
        /// This is a dual interface called through the vtable in declaration order. Every member
        /// holds a slot, including ones this class never calls, so none may be removed or
        /// reordered. DispId -4 is the standard enumerator id, which lets foreach walk the
        /// collection.
        /// </summary>
        [ComImport, Guid("85CB6900-4D95-11CF-960C-0080C7F4EE85"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
        interface IShellWindows : IEnumerable
        {
            [DispId(0x60020000)]
            int Count { get; }
            [DispId(0)]
            object Item(object index);
            [DispId(-4)]
            new IEnumerator GetEnumerator();
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [DispId(0x60020003)]
            void Register(object pid, int HWND, int swClass, out int plCookie);
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [DispId(0x60020004)]
            void RegisterPending(int lThreadId, ref object pvarloc, ref object pvarlocRoot, int swClass, out int plCookie);
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [DispId(0x60020005)]
            void Revoke(int lCookie);
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [DispId(0x60020006)]
            void OnNavigate(int lCookie, ref object pvarloc);
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [DispId(0x60020007)]
            void OnActivated(int lCookie, bool fActive);
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [DispId(0x60020008)]
            object FindWindowSW(ref object pvarloc, ref object pvarlocRoot, int swClass, out int pHWND, int swfwOptions);
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [DispId(0x60020009)]
            void OnCreated(int lCookie, object punk);
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [DispId(0x6002000A)]
            void ProcessAttachDetach(bool fAttach);
        }

        /// <summary>
        /// The values are positional, 0 to 4, and must line up with the integer ready state that
        /// the COM ReadyState property returns.
        /// </summary>
        internal enum WebBrowserReadyState
        {
            Uninitialized,
            Loading,
            Loaded,
            Interactive,
            Complete
        }

        /// <summary>
        /// This is also a dual interface called through its vtable, so member order and signatures
        /// must match the COM definition exactly. Members not called here still keep the later ones
        /// at the right slots.
        /// </summary>
        [ComImport]
        [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FOleAutomation)]
        [SuppressUnmanagedCodeSecurity]
        [Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E")]
        internal interface IWebBrowser2
        {
            [DispId(100)]
            void GoBack();
            [DispId(101)]
            void GoForward();
            [DispId(102)]
            void GoHome();
            [DispId(103)]
            void GoSearch();
            [DispId(104)]
            void Navigate(
                            [In]
                            string Url,
                            [In]
                        ref object flags,
                            [In]
                        ref object targetFrameName,
                            [In]
                        ref object postData,
                            [In]
                        ref object headers);

            [DispId(-550)]
            void Refresh();

            [DispId(105)]
            void Refresh2([In]
                           ref object level);

            [DispId(106)]
            void Stop();

            [DispId(200)]
            object Application { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

            [DispId(201)]
            object Parent { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

            [DispId(202)]
            object Container { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

            [DispId(203)]
            object Document { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

            [DispId(204)]
            bool TopLevelContainer { get; }

            [DispId(205)]
            string Type { get; }

            [DispId(206)]
            int Left { get; set; }

            [DispId(207)]
            int Top { get; set; }

            [DispId(208)]
            int Width { get; set; }

            [DispId(209)]
            int Height { get; set; }

            [DispId(210)]
            string LocationName { get; }

            [DispId(211)]
            string LocationURL { get; }

            [DispId(212)]
            bool Busy { get; }

            [DispId(300)]
            void Quit();

            [DispId(301)]
            void ClientToWindow(
                                 out int pcx,
                                 out int pcy);

            [DispId(302)]
            void PutProperty(
                              [In]
                              string property,
                              [In]
                              object vtValue);

            [DispId(303)]
            object GetProperty(
                                [In]
                                string property);

            [DispId(0)]
            string Name { get; }

            [DispId(-515)]
            int HWND { get; }

            [DispId(400)]
            string FullName { get; }

            [DispId(401)]
            string Path { get; }

            [DispId(402)]
            bool Visible { get; set; }

            [DispId(403)]
            bool StatusBar { get; set; }

            [DispId(404)]
            string StatusText { get; set; }

            [DispId(405)]
            int ToolBar { get; set; }

            [DispId(406)]
            bool MenuBar { get; set; }

            [DispId(407)]
            bool FullScreen { get; set; }

            [DispId(500)]
            void Navigate2(
                            [In]
                        ref object URL,
                            [In]
                        ref object flags,
                            [In]
                        ref object targetFrameName,
                            [In]
                        ref object postData,
                            [In]
                        ref object headers);

            [DispId(501)]
            Ole32.OLECMDF QueryStatusWB(
                                   [In]
                                   Ole32.OLECMDID cmdID);

            [DispId(502)]
            void ExecWB(
                         [In]
                         Ole32.OLECMDID cmdID,
                         [In]
                         Ole32.OLECMDEXECOPT cmdexecopt,
                         ref object pvaIn,
                         IntPtr pvaOut);

            [DispId(503)]
            void ShowBrowserBar(
                                 [In]
                             ref object pvaClsid,
                                 [In]
                             ref object pvarShow,
                                 [In]
                             ref object pvarSize);

            [DispId(-525)]
            WebBrowserReadyState ReadyState { get; }

            [DispId(550)]
            bool Offline { get; set; }

            [DispId(551)]
            bool Silent { get; set; }

            [DispId(552)]
            bool RegisterAsBrowser { get; set; }

            [DispId(553)]
            bool RegisterAsDropTarget { get; set; }

            [DispId(554)]
            bool TheaterMode { get; set; }

            [DispId(555)]
            bool AddressBar { get; set; }

            [DispId(556)]
            bool Resizable { get; set; }
        }
    }
}
