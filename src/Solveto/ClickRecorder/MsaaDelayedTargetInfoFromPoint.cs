/*
 * Stores a screen point for a delayed MSAA target. When delayed tasks run, it resolves the
 * accessible object at that point. It then captures that object and inserts its parent chain after
 * itself.
 */
using System;
using System.Drawing;
using System.Data.Common;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Solveto.Collection;
using Solveto.Win32;

namespace Solveto.ClickRecorder {
	[DataContract]
	[Serializable]
	public class MsaaDelayedTargetInfoFromPoint: MsaaDelayedTargetInfo {
		[DataMember(Name = "Point")]
		private Point _ptScreen;

		public MsaaDelayedTargetInfoFromPoint(Point ptScreen)
			: base() {
			_ptScreen = ptScreen;
		}
		public MsaaDelayedTargetInfoFromPoint(): base() { }

		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Point Point {
			get { return _ptScreen; }
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool ProcessDelayedTasks(RequestPostProcessException e) {
			if (this.AccessibleInfo != null) {
				return base.ProcessDelayedTasks(e);
			}
			var acc = Accessible.FromPoint(_ptScreen);
			if (acc == null) return true;
			try {
				CaptureAccessible(acc);
				AddParentAccessibles(acc);
			} finally {
				if (acc != null) acc.Dispose();
			}
			return true;
		}
	}
}
