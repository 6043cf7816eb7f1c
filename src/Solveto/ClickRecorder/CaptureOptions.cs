/*
 * Holds the capture settings and adds each new capture item to the current collection, playing an
 * optional sound and copying the drawing flags onto the item. Each constructed instance becomes
 * the static Current.
 */
using System;
using System.Media;
using Solveto.Collection;

namespace Solveto.ClickRecorder {
	public class CaptureOptions {
		private static CaptureOptions _current = null;
		public bool fDrawMouseCursor;
		public bool fHilightControl;
		public SoundPlayer CaptureSound = null;
		private CaptureItemCollection _Items;

		public CaptureOptions(CaptureItemCollection items) {
			this._Items = items;
			CaptureOptions._current = this;
		}

		public static CaptureOptions Current {
			get { return _current; }
		}
		public void SetDocument(CaptureItemCollection items) {
			this._Items = items;
		}
		public void AddNewCaptureItem(CaptureItem item) {
			var s = CaptureSound;
			if (s != null) {
				try {
					s.Play();
				}
				catch (Exception) {
					CaptureSound = null;
				}
			}
			item.DrawMouseCursor = fDrawMouseCursor;
			item.HilightControl = fHilightControl;
			_Items.Add(item);
			item.AutoPlace();
		}
		public CaptureItemCollection Items {
			get { return _Items; }
		}

	}
}
