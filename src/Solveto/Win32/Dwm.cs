/*
 * Wraps the Desktop Window Manager API with an OS version check, reading and switching desktop
 * composition, and turning blur-behind on or off for one window. Because PreserveSig is false, a
 * failing HRESULT from dwmapi becomes an exception, and the out value of DwmIsCompositionEnabled
 * becomes its return value.
 */
using System;
using System.Runtime.InteropServices;

namespace Solveto.Win32
{
    public class Dwm
    {
        [Flags]
        private enum DWM_BB
        {
            DWM_BB_ENABLE = 1,
            DWM_BB_BLURREGION = 2,
            DWM_BB_TRANSITIONONMAXIMIZED = 4
        }

        private struct DWM_BLURBEHIND
        {
            public DWM_BB dwFlags;
            public bool fEnable;
            public IntPtr hRgnBlur;
            public bool fTransitionOnMaximized;
        }

        [DllImport("dwmapi", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();

        [DllImport("dwmapi", PreserveSig = false)]
        private static extern void DwmEnableComposition(int uCompositionAction);

        [DllImport("dwmapi", PreserveSig = false)]
        private static extern void DwmEnableBlurBehindWindow(
            IntPtr hWnd,
            ref DWM_BLURBEHIND pBlurBehind);

        /// <summary>
        /// True when dwmapi is present (Windows Vista and later).
        /// </summary>
        public static Boolean IsApiAvailable
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
        }

        public static Boolean IsCompositionEnabled
        {
            // Where dwmapi is missing, the getter reports false, while the setter turns the
            // missing DLL into NotSupportedException.
            get { try { return DwmIsCompositionEnabled(); } catch (DllNotFoundException) { return false; } }
            private set { try { DwmEnableComposition(value ? 1 : 0); } catch (DllNotFoundException) { throw new NotSupportedException(); } }
        }

        /// <summary>
        /// Returns the state before the call and calls into dwmapi only when it differs, so a
        /// caller can pass the returned value back to restore it.
        /// </summary>
        public static Boolean EnableComposition(Boolean value)
        {
            var state = IsCompositionEnabled;
            if (state != value)
                IsCompositionEnabled = value;
            return state;
        }

        public static void EnableBlurBehindWindow(IntPtr hWnd, Boolean enable)
        {
            // Only the enable flag is set, so the call ignores hRgnBlur and
            // fTransitionOnMaximized.
            var pBlurBehind = new DWM_BLURBEHIND { dwFlags = DWM_BB.DWM_BB_ENABLE, fEnable = enable };
            DwmEnableBlurBehindWindow(hWnd, ref pBlurBehind);
        }
    }
}
