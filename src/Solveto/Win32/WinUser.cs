using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;

using nint = System.IntPtr;

namespace Solveto.Win32
{
    public class WinUser
    {
        public struct COPYDATASTRUCT
        {
            private nint dwData;
            private int cbData;
            private nint lpData;

            public COPYDATASTRUCT(nint dwData, int cbData, nint lpData)
            {
                this.dwData = dwData;
                this.cbData = cbData;
                this.lpData = lpData;
            }

            public nint Tag { get { return dwData; } }
            public byte[] Data {
                get
                {
                    byte[] data = new byte[cbData];
                    Marshal.Copy(lpData, data, 0, cbData);
                    return data;
                }
            }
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
        public static extern nint FindWindowEx(nint hwndParent,
            nint hwndChildAfter, string lpszClass,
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
        public static extern nint GetDesktopWindow();

        [DllImport("user32", EntryPoint = "PostMessage", SetLastError = true)]
        private static extern bool PostMessageCore(nint hWnd, WindowMessage Msg, nint wParam, nint lParam);

        public static bool PostMessage(nint hWnd, WindowMessage msg, int wParam, int lParam)
        {
            return PostMessageCore(hWnd, msg, new nint(wParam), new nint(lParam));
        }

        [DllImport("user32", EntryPoint = "SetWindowPos", SetLastError = true)]
        private static extern bool SetWindowPosCore(nint hWnd, nint hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        public static bool SetWindowPos(nint hWnd, nint hWndInsertAfter, Rectangle bounds, SetWindowPosFlags flags)
        {
            return SetWindowPosCore(hWnd, hWndInsertAfter, bounds.X, bounds.Y, bounds.Width, bounds.Height, flags);
        }

        [DllImport("user32", SetLastError = true)]
        public static extern nint SetActiveWindow(nint hWnd);

        [DllImport("user32", SetLastError = true)]
        public static extern bool SetForegroundWindow(nint hWnd);

        [DllImport("user32", SetLastError = true)]
        public static extern int SendMessage(nint hWnd, 
            WindowMessage Msg, int wParam, int lParam);


        [DllImport("user32", EntryPoint = "SendMessage")]
        public static extern int SendMessageCopyData(nint hWnd, 
           WindowMessage Msg, 
           nint hWndSender,
           [In] ref COPYDATASTRUCT data);

        [DllImport("user32", SetLastError = true)]
        public static extern bool RegisterHotKey(nint hWnd, int id, int fsModifiers, int vk);


        [DllImport("user32", SetLastError = true)]
        public static extern bool UnregisterHotKey(nint hWnd, int id);
        
        public static nint[] FindWindows(string className, string windowName)
        {
            nint window = nint.Zero;
            ArrayList list = new ArrayList();
            for (;;)
            {
                window = FindWindowEx(nint.Zero, window, className, windowName);
                if (window == nint.Zero)
                {
                    break;
                }
                list.Add(window);
            }
            return (nint[])list.ToArray(typeof(nint));
        }
    }
}
