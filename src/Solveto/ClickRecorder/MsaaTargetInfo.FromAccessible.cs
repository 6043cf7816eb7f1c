using System;

namespace Solveto.ClickRecorder {
	public partial class MsaaTargetInfo {
		/// <summary>A target for one accessible element; <paramref name="aci"/> is read from <paramref name="acc"/> when null.</summary>
		public static MsaaTargetInfo FromAccessible(Accessible acc, AccessibleInfo aci) {
			var t = new MsaaTargetInfo();
			t.CaptureAccessible(acc, aci);
			return t;
		}
	}
}
