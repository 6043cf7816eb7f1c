/*
 * Declares user32 functions, message numbers, style flags and the WM_COPYDATA payload structure,
 * used to find windows, send or post messages, position and activate windows and register hot
 * keys. Thin wrappers adapt .NET types to the native signatures: PostMessage widens int arguments
 * to IntPtr and SetWindowPos unpacks a Rectangle. FindWindows repeats FindWindowEx to collect
 * every top-level window that matches.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Solveto.Win32
{
    public class WinUser
    {
        /// <summary>
        /// Field order and types follow the native COPYDATASTRUCT layout: a tag value, a byte count
        /// and a pointer to the data.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            private IntPtr dwData;
            private int cbData;
            private IntPtr lpData;

            public COPYDATASTRUCT(IntPtr dwData, int cbData, IntPtr lpData)
            {
                this.dwData = dwData;
                this.cbData = cbData;
                this.lpData = lpData;
            }

            public IntPtr Tag { get { return dwData; } }
            /// <summary>
            /// Copies cbData bytes from the pointer into a new array; the pointer is only valid
            /// while the sender's data exists, which for a received WM_COPYDATA means during
            /// handling of that message.
            /// </summary>
            public byte[] Data {
                get
                {
                    byte[] data = new byte[cbData];
                    Marshal.Copy(lpData, data, 0, cbData);
                    return data;
                }
            }
            /// <summary>
            /// Reads a null-terminated UTF-16 string from lpData without looking at cbData, so the
            /// sender must include the terminator.
            /// </summary>
            public string StringData
            {
                get { return Marshal.PtrToStringUni(lpData); }
            }
        }

        [Flags]
        public enum ExtendedWindowStyles : uint
        {
            NoActivate = 0x08000000
        }

        [Flags]
        public enum WindowStyles : uint
        {
            Minimize = 0x20000000,
            Visible = 0x10000000,
            Disabled = 0x08000000,
        }

        [DllImport("user32", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent,
            IntPtr hwndChildAfter, string lpszClass,
            string lpszWindow);

        public enum WindowMessage
        {
            Activate    = 0x6,
            ActivateApp = 0x1C,            
            CopyData    = 0x4A,
            NCCalcSize  = 0x83,
            NCHitTest   = 0x84,
            NCPaint     = 0x85,
            NCActivate  = 0x86,
            NCLeftButtonDown = 0xA1, /* Non-client mouse message */
            NCLeftButtonUp   = 0xA2, /* Non-client mouse message */
            SysCommand  = 0x112,
            /// <summary>
            /// WM_HOTKEY message
            /// Posted when the user presses a hot key registered - wParam = hot-key identifier ( the low word of lParam is the modifier and the high word is the vk.)
            /// </summary>
            HotKey      = 0x312, // WM_HOTKEY
            WM_HOTKEY   = HotKey,
            /// <summary>
            /// WM_USER: the first message number free for a window class's own messages.
            /// </summary>
            WM_USER     = 0x400
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE          = 0x0001,
            SWP_NOMOVE          = 0x0002,
            SWP_NOZORDER        = 0x0004,
            SWP_NOACTIVATE      = 0x0010,
            SWP_SHOWWINDOW      = 0x0040,
            SWP_HIDEWINDOW      = 0x0080,
        }

        [DllImport("user32")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32", EntryPoint = "PostMessage", SetLastError = true)]
        private static extern bool PostMessageCore(IntPtr hWnd, WindowMessage Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The int parameters are widened to IntPtr; a false return means the post failed, with the
        /// reason available from Marshal.GetLastWin32Error.
        /// </summary>
        public static bool PostMessage(IntPtr hWnd, WindowMessage msg, int wParam, int lParam)
        {
            return PostMessageCore(hWnd, msg, new IntPtr(wParam), new IntPtr(lParam));
        }

        [DllImport("user32", EntryPoint = "SetWindowPos", SetLastError = true)]
        private static extern bool SetWindowPosCore(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        /// <summary>
        /// The Rectangle supplies X, Y, width and height as the native x, y, cx and cy.
        /// </summary>
        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, Rectangle bounds, SetWindowPosFlags flags)
        {
            return SetWindowPosCore(hWnd, hWndInsertAfter, bounds.X, bounds.Y, bounds.Width, bounds.Height, flags);
        }

        [DllImport("user32", SetLastError = true)]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32", SetLastError = true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32", SetLastError = true)]
        public static extern int SendMessage(IntPtr hWnd, 
            WindowMessage Msg, int wParam, int lParam);


        /// <summary>
        /// Same SendMessage entry point, with a COPYDATASTRUCT passed by reference for WM_COPYDATA
        /// and wParam carrying the sending window.
        /// </summary>
        [DllImport("user32", EntryPoint = "SendMessage")]
        public static extern int SendMessageCopyData(IntPtr hWnd, 
           WindowMessage Msg, 
           IntPtr hWndSender,
           [In] ref COPYDATASTRUCT data);

        [DllImport("user32", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);


        [DllImport("user32", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
        
        /// <summary>
        /// Passing the previous result as hwndChildAfter continues the search after that window,
        /// and a zero parent limits it to top-level windows. The loop ends when FindWindowEx
        /// returns zero, so an empty array means no match; a null class or window name matches any.
        /// </summary>
        public static IntPtr[] FindWindows(string className, string windowName)
        {
            IntPtr window = IntPtr.Zero;
            ArrayList list = new ArrayList();
            for (;;)
            {
                window = FindWindowEx(IntPtr.Zero, window, className, windowName);
                if (window == IntPtr.Zero)
                {
                    break;
                }
                list.Add(window);
            }
            return (IntPtr[])list.ToArray(typeof(IntPtr));
        }
    }
}
