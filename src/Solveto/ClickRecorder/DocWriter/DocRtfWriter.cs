/*
 * Builds an RTF document in an in-memory RichTextBox. Open picks a target file or the clipboard
 * and creates the box, each Write appends a step's text and pastes its image, and Close turns the
 * box's Rtf into the file or clipboard content before disposing the box. Images pass through the
 * system clipboard, so its earlier content is lost while writing.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Solveto.ClickRecorder.DocWriter {
	public class DocRtfWriter : DocWriter {
		public RichTextBox RichTextBox;

		public override string Id {
			get { return "Rtf"; }
		}

		public override string ToString() {
			return Solveto.Resources.DocRtfWriter;
		}

		public override bool CanSaveImage {
			get { return true; }
		}

		public override bool CanChooseImageFormat {
			get { return false; }
		}

		public override bool IsImageSeparateFile {
			get { return false; }
		}

		public override bool CanCopyToClipboard {
			get { return true; }
		}

		public override int OptionsTab {
			get { return OptionsForm.TabText; }
		}

		public override bool Open(IWin32Window owner, bool fClipboard) {
			if (fClipboard) {
				FileName = null;
			} else if (!ShowSaveFileDialog(owner, Solveto.Resources.FileFilterRtf)) {
				return false;
			}
			if (RichTextBox == null) {
				RichTextBox = new RichTextBox();
			}
			return base.Open(owner, fClipboard);
		}

		protected override void Write(CaptureItem item, Image img) {
			string text = item.Text;
			if (Settings.TextAutoNumber) {
				// With auto-numbering on, step 3 with text "Click OK" becomes "3. Click OK"
				// followed by a newline.
				text = string.Concat(new object[] { Step, ". ", text, "\n" });
			} else {
				text += "\n";
			}
			RichTextBox.AppendText(text);
			if (img != null) {
				// The image is inserted by putting it on the clipboard and pasting at the caret,
				// and the clipboard is cleared afterwards.
				Clipboard.SetImage(img);
				RichTextBox.Paste();
				Solveto.Win32.Ole32.ClearClipboard();
				RichTextBox.AppendText("\n");
			}
		}

		public override void Close() {
			if (RichTextBox != null) {
				try {
					// A null FileName means clipboard output, set in Open.
					if (FileName != null) {
						StreamWriter writer = new StreamWriter(FileName);
						writer.Write(RichTextBox.Rtf);
						writer.Close();
					} else {
						DataObject data = new DataObject(DataFormats.Rtf, RichTextBox.Rtf);
						Clipboard.SetDataObject(data, true);
					}
				} finally {
					// Runs even when saving fails, so the RichTextBox is always released.
					Dispose();
				}
			}
			base.Close();
		}

		public override void Dispose() {
			if (RichTextBox != null) {
				RichTextBox.Dispose();
				RichTextBox = null;
			}
		}
	}
}
