/*
 * Marker subclass of MsaaTargetInfo for targets whose accessible data is resolved later.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;
using Solveto.Collection;
using Solveto.Win32;

namespace Solveto.ClickRecorder {
	[DataContract]
	[Serializable]
	public class MsaaDelayedTargetInfo: MsaaTargetInfo {
		public MsaaDelayedTargetInfo(): base() { }
	}
}
