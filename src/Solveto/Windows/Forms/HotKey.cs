using System;
using System.Windows.Forms;
using Solveto.Win32;

namespace Solveto.Windows.Forms
{
	/// <summary>
	/// Register system-wide hotkeys with this class and it will fire an event when the hotkey is pressed
	/// </summary>
	public class HotKey : HiddenNativeWindow
	{
		/// <summary>
		/// The Modifiers Class contains constants for creating the fsModifier parameter in the
		/// RegisterHotKey function.
		/// </summary>
        public enum Modifiers : int
        {
            /// <summary>
            /// Either ALT key must be held down.
            /// </summary>
            Alt = 0x0001,
            /// <summary>
            /// Either CTRL key must be held down.
            /// </summary>
            Control = 0x0002,
            /// <summary>
            /// Either SHIFT key must be held down.
            /// </summary>
            Shift = 0x0004,
            /// <summary>
            /// Either WINDOWS key must be held down. These keys are labeled with the Windows logo.
            /// Keyboard shortcuts that involve the WINDOWS key are reserved for use by the operating system.
            /// </summary>
            Win = 0x0008,

			None = 0,
        }

		int Count;

		public HotKey()
		{
		}

        public void Add(Keys keys)
        {
            Add(Count, keys, Modifiers.None);
            Count++;
        }

        public void Add(Keys keys, Modifiers modifiers)
        {
            Add(Count, keys, modifiers);
            Count++;
        }

        public void Add(int id, Keys keys)
        {
            Add(id, keys, Modifiers.None);
        }

        public void Add(int id, Keys keys, Modifiers modifiers)
        {
			if ((keys & Keys.Shift) != 0)
				modifiers |= Modifiers.Shift;
			if ((keys & Keys.Control) != 0)
				modifiers |= Modifiers.Control;
			if ((keys & Keys.Alt) != 0)
				modifiers |= Modifiers.Alt;
			keys = keys & Keys.KeyCode;

			EnsureCreateHandle();
			if (WinUser.RegisterHotKey(Handle, id, (int)modifiers, (int)keys) == false)
				throw new System.ComponentModel.Win32Exception();
        }

        public void Remove(int id)
        {
			if (WinUser.UnregisterHotKey(Handle, id) == false)
				throw new System.ComponentModel.Win32Exception();
        }

        // Open the Event
        public event HotKeyEventHandler KeyPress;

        // Fire the Key press Event
		void OnHotKey(int lParam)
        {
			HotKeyEventHandler handler = KeyPress;
			if (handler == null)
				return;

			HotKeyEventArgs e = new HotKeyEventArgs(lParam);
			string message = "KeyPress(" + e.Keys + ", " + e.Modifiers + ")";
            System.Logging.Verbose(message, "HotKey");

			try
			{
				handler(this, e);
			}
			catch (Exception err)
			{
				System.Logging.Fail(err, "HotKey.OnKeyPress: Handlers should handle errors properly.");
			}
        }

		protected override void WndProc(ref Message m)
		{
			WinUser.WindowMessage msg = (WinUser.WindowMessage)m.Msg;
            switch (msg)
            {
			case WinUser.WindowMessage.WM_HOTKEY:
                OnHotKey(m.LParam.ToInt32());
                break;

			default:
				base.WndProc(ref m);
                break;
        	}
		}
    }

    public class HotKeyEventArgs : EventArgs
    {
        public Keys Keys;
        public HotKey.Modifiers Modifiers;

        public HotKeyEventArgs(int lParam)
        {
            Keys = (Keys)((lParam >> 16) & 0xFFFF);
            Modifiers = (HotKey.Modifiers)(lParam & 0xFFFF);
        }
    }
}
