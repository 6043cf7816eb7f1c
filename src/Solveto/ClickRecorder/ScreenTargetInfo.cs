/*
 * Records the monitor bounds and working area of the screen showing a target's window, as an item
 * inserted right after that target.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data.Common;
using System.Runtime.Serialization;
using Solveto.Collection;
using Solveto.Win32;
namespace Solveto.ClickRecorder {
	[DataContract]
	[Serializable]
	public class ScreenTargetInfo: TargetInfo {
		[DataMember(Name = "ScreenBounds")]
		private Rectangle _ScreenBounds;
		[DataMember(Name = "WorkingArea")]
		private Rectangle _WorkingArea;
		public ScreenTargetInfo() : base() { }
		public static ScreenTargetInfo AddScreen(TargetInfo t) {
			var hWnd = t.Hwnd;
			// A target without a window handle cannot be mapped to a screen.
			if (hWnd == IntPtr.Zero)
				throw new ArgumentException();
			var scr = System.Windows.Forms.Screen.FromHandle(hWnd);
			var sti = new ScreenTargetInfo();
			sti._ScreenBounds = scr.Bounds;
			sti._WorkingArea = scr.WorkingArea;
			t.InsertAfterSelf(sti);
			return sti;
		}
		/// <summary>
		/// Reports the working area, not the full screen bounds.
		/// </summary>
		public override Rectangle Bounds {
			get { return _WorkingArea; }
		}
	}
}
