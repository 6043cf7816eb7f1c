/*
 * Wraps an invisible, zero-sized, minimized window of the STATIC class. Its handle is created on
 * demand by EnsureCreateHandle and destroyed by Dispose. Subclasses set Text before creation to
 * give the window a caption.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Solveto.Win32;

namespace Solveto.Windows.Forms
{
	public class HiddenNativeWindow : NativeWindow, IDisposable

	{
		protected string Text = "";

		public HiddenNativeWindow()
		{
		}
		#region IDisposable Members

		public void Dispose()
		{
			DestroyHandle();
			// The handle is already destroyed, so finalization is suppressed.
			GC.SuppressFinalize(this);
		}

		protected void EnsureCreateHandle()
		{
			if (Handle != IntPtr.Zero) return;
			CreateHandle();
		}

		protected void CreateHandle()
		{
			var cp = new CreateParams();
			// Text is read only here, so changing it after the handle exists does not retitle the
			// window.
			cp.Caption = Text;
			cp.ClassName = "STATIC";
			cp.X = cp.Y = cp.Width = cp.Height = 0;
			cp.Style = (int)WinUser.WindowStyles.Minimize;
			cp.ExStyle = 0;
			OperatingSystem os = Environment.OSVersion;
			if (os.Platform == PlatformID.Win32NT)
			{
				if (os.Version.Major >= 5)
				{
					// On NT 5 and later the window also gets the no-activate extended style, so it
					// does not become the active window.
					cp.ExStyle |= (int)WinUser.ExtendedWindowStyles.NoActivate;
				}
			}
			CreateHandle(cp);
		}
		#endregion
	}
}
