/*
 * Exports captured steps to a Word document over COM. Open reads a template whose first table row
 * or paragraph is the block for steps with images and whose next one is for text-only steps,
 * creates the output document and, unless copying to the clipboard, asks for a file and saves
 * there at once. Each Write copies the matching block to the end of the output, fills in the step
 * number and text, and replaces the block's placeholder graphic with the step's image. Close saves
 * or copies to the clipboard, and Dispose releases the held COM objects and quits Word.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Solveto.Windows.Forms;

using Word = Microsoft.Office.Interop.Word;

namespace Solveto.ClickRecorder.DocWriter {
	public class DocWordWriter : DocWriter {
		/// <summary>
		/// Embed stores a copy of each image inside the document, Link only references an image
		/// file saved beside it, and LinkAndEmbed does both.
		/// </summary>
		public enum PictureMode : int {
			Embed = 0,
			Link = 1,
			LinkAndEmbed = 2,
		}

		PictureMode _mode;
		/// <summary>
		/// worddoc is the output and wordtempl the opened template; caret is a range in worddoc
		/// kept collapsed at its end, and rngItem and rngItemText are the template blocks for steps
		/// with and without an image, which may be the same object.
		/// </summary>
		Word.Document worddoc;
		Word.Document wordtempl;
		Word.Range caret;
		Word.Range rngItem;
		Word.Range rngItemText;

		public DocWordWriter(PictureMode mode) {
			_mode = mode;
		}

		public override string Id {
			get {
				// Embed keeps the bare id "Word"; the other modes give "Word.Link" or
				// "Word.LinkAndEmbed".
				if (_mode == PictureMode.Embed) {
					return "Word";
				}
				return "Word." + _mode.ToString();
			}
		}

		public override string ToString() {
			string name;
			switch (_mode) {
				case PictureMode.Embed:
					name = "DocWordWriter";
					break;
				case PictureMode.Link:
					name = "DocWordWriterLink";
					break;
				case PictureMode.LinkAndEmbed:
					name = "DocWordWriterLinkAndEmbed";
					break;
				default:
					throw new NotImplementedException("PictureMode." + _mode.ToString());
			}
			return Solveto.Resources.ResourceManager.GetString(name);
		}

		public override bool CanSaveImage {
			get { return true; }
		}

		public override bool CanChooseImageFormat {
			get { return IsImageSeparateFile; }
		}

		public override bool IsImageSeparateFile {
			get { return _mode != PictureMode.Embed; }
		}

		public override bool CanCopyToClipboard {
			// The link modes resolve image paths against FileName, which clipboard output sets to
			// null, so only Embed allows it.
			get { return _mode == PictureMode.Embed; }
		}

		public override int OptionsTab {
			get { return OptionsForm.TabWord; }
		}

		public override void Dispose() {
			if (caret != null) {
				if (Marshal.IsComObject(caret)) Marshal.ReleaseComObject(caret);
				caret = null;
			}
			if (worddoc != null) {
				WordUtil.Close(worddoc, false);
				worddoc = null;
			}
			if (rngItem != null) {
				if (Marshal.IsComObject(rngItem)) Marshal.ReleaseComObject(rngItem);
				// With a one-block template rngItemText is the same object as rngItem; clearing it
				// here keeps it from being released twice.
				if (rngItemText == rngItem) {
					rngItemText = null;
				}
				rngItem = null;
			}
			if (rngItemText != null) {
				if (Marshal.IsComObject(rngItemText)) Marshal.ReleaseComObject(rngItemText);
				rngItemText = null;
			}
			if (wordtempl != null) {
				WordUtil.Close(wordtempl, false);
				wordtempl = null;
			}
			WordUtil.Quit();
		}

		public override bool Open(IWin32Window owner, bool fClipboard) {
			if (!ReadTemplate(owner)) {
				return false;
			}
			CreateWordDocument();
			if (fClipboard) {
				FileName = null;
			} else {
				Word.Document doc = worddoc;
				Word.Application app = ((Word._Document)doc).Application;
				try {
					int saveFormat = ((Word._Document)doc).SaveFormat;
					string filter;
					// The filter for the document's current format is listed first; a .doc source
					// also offers .docx when Word's major version is 12 or higher.
					if (saveFormat == (int)Word.WdSaveFormat.wdFormatXMLDocument) {
						filter = Solveto.Resources.FileFilterWordXml + "|" + Solveto.Resources.FileFilterWord;
					} else {
						if (saveFormat != (int)Word.WdSaveFormat.wdFormatDocument) {
							System.Logging.Fail("Unknown SaveFormat={0}", saveFormat);
						}
						filter = Solveto.Resources.FileFilterWord;
						Version version = WordUtil.VersionAsVersion(app);
						if (version != null && version.Major >= 12) {
							filter = filter + "|" + Solveto.Resources.FileFilterWordXml;
						}
					}
					if (!ShowSaveFileDialog(owner, filter)) {
						return false;
					}
					string dir = Path.GetDirectoryName(FileName);
					((Word._Application)app).ChangeFileOpenDirectory(dir);
				} finally {
					// The Application reference taken from the document is released on every path,
					// including the cancel return.
					if (Marshal.IsComObject(app)) Marshal.ReleaseComObject(app);
				}
				System.Logging.Assert(FileName != null, "FileName");
				// Saving now under the chosen name lets Close later call Save with no path.
				if (!SaveWordDocument(FileName)) {
					return false;
				}
			}
			ResizeImageByProperty = Settings.IsImageResizeByPropertyWord;
			if (_mode == PictureMode.Embed) {
				System.Logging.Assert(ImageCodecInfo == null, "!ImageCodecInfo");
				// Embedded pictures go through a temporary file, so Embed needs a BMP codec; the
				// link modes must already have a codec set.
				ImageCodecInfo = ((ExportForm)owner).GetImageCodec("image/bmp");
			}
			System.Logging.Assert(ImageCodecInfo != null, "ImageCodecInfo");
			return base.Open(owner, fClipboard);
		}

		void CreateWordDocument() {
			System.Logging.Assert(worddoc == null, "worddoc");
			string path = Settings.WordDocTemplate;
			if (path != null) {
				path = path.Trim();
				// A template setting of only whitespace counts as none, and a new document is
				// created instead.
				if (path == "") {
					path = null;
				}
			}
			if (path != null) {
				worddoc = WordUtil.OpenDocument(path);
			} else {
				worddoc = WordUtil.CreateDocument(path);
			}
			object missing = Missing.Value;
			// The caret starts as the whole document and is collapsed to its end, so the first
			// step goes after any existing content.
			caret = ((Word._Document)worddoc).Range(ref missing, ref missing);
			CollapseCaretToEnd();
		}

		protected override void Write(CaptureItem item, Image img) {
			string text = item.Text;
			// rng is the same COM object as caret, so every change to rng below also moves the
			// caret.
			CollapseCaretToEnd();
			Word.Range rng = caret;
			// Steps with an image use the first template block; text-only steps use the second, or
			// the first when the template has only one.
			Word.Range template = img != null ? rngItem : rngItemText;
			template.Copy();
			rng.Paste();
			// After each successful replacement the range is widened again to the whole pasted row
			// or paragraph, so the next search covers all of it.
			if (WordUtil.ReplaceSpecial(rng, "1", Step.ToString())) {
				ExpandToItem(rng);
			}
			if (WordUtil.ReplaceSpecial(rng, "文章", text)) {
				ExpandToItem(rng);
			}
			if (WordUtil.ReplaceSpecial(rng, "Text", text)) {
				ExpandToItem(rng);
			}
			// ^g is Word's find code for a graphic; the found placeholder picture is deleted and
			// the new picture is inserted at its place.
			if (img != null && WordUtil.FindSpecial(rng, "^g")) {
				object unit = Word.WdUnits.wdCharacter;
				object count = 1;
				rng.Delete(ref unit, ref count);

				string path;
				object linkToFile;
				object saveWithDocument = true;
				bool isTemporary;
				switch (_mode) {
					case PictureMode.Embed:
						linkToFile = false;
						// An embedded picture is copied into the document, so its temporary file
						// is deleted right after insertion.
						isTemporary = true;
						path = SaveAsTemporary(img);
						break;
					case PictureMode.Link:
					case PictureMode.LinkAndEmbed:
						if (_mode == PictureMode.Link) {
							// Link keeps only the reference; LinkAndEmbed also stores a copy in
							// the document.
							saveWithDocument = false;
						}
						linkToFile = true;
						isTemporary = false;
						path = Save(img);
						path = Path.Combine(ImageSubDir, path);
						break;
					default:
						throw new ApplicationException("Unsupported PictureMode." + _mode);
				}
				System.Logging.Assert(path != null, "path");
				// A relative path is resolved against the document's folder: if Save returns
				// a.png, ImageSubDir is img and the output is C:\out\doc.docx, the picture comes
				// from C:\out\img\a.png.
				if (!Path.IsPathRooted(path)) {
					string dir = Path.GetDirectoryName(FileName);
					path = Path.Combine(dir, path);
				}

				Word.InlineShapes shapes = rng.InlineShapes;
				try {
					object missing = Missing.Value;
					Word.InlineShape shape = shapes.AddPicture(path, ref linkToFile, ref saveWithDocument, ref missing);
					try {
						if (ResizeImageByProperty) {
							Size size = Settings.GetResizedImageSize(img);
							if (!size.IsEmpty && size.Width > 0 && size.Height > 0) {
								// Word scales are percentages of the picture's own size: a
								// 1600-pixel-wide image resized to 400 gives 25, floored at 1, and
								// the same value on both axes keeps the aspect ratio.
								float scale = (float)size.Width / img.Size.Width * 100f;
								scale = Math.Max(scale, 1f);
								shape.ScaleHeight = shape.ScaleWidth = scale;
							}
						}
					} finally {
						if (Marshal.IsComObject(shape)) Marshal.ReleaseComObject(shape);
					}
				} finally {
					if (Marshal.IsComObject(shapes)) Marshal.ReleaseComObject(shapes);
				}
				if (isTemporary) {
					System.Logging.Verbose("Deleting temporary file: " + path, "DocWordWriter.Write");
					File.Delete(path);
				}
				ExpandToItem(rng);
			}
			// Leaves the caret after the new item so the next Write appends below it.
			CollapseCaretToEnd();
		}

		public override void Close() {
			if (worddoc != null) {
				if (FileName != null) {
					try {
						System.Logging.Assert(FileName != null, "FileName");
						// A null path saves to the file chosen in Open.
						SaveWordDocument(null);
					} finally {
						Dispose();
					}
				} else {
					// Clipboard output copies from the document start to the caret, covering every
					// appended step.
					object start = 0;
					object end = caret.End;
					Word.Range rng = ((Word._Document)worddoc).Range(ref start, ref end);
					rng.Copy();
					if (Marshal.IsComObject(rng)) Marshal.ReleaseComObject(rng);
				}
			}
			base.Close();
		}

		bool SaveWordDocument(string path) {
			try {
				Word.Document doc = worddoc;
				if (string.IsNullOrEmpty(path)) {
					((Word._Document)doc).Save();
				} else {
					object fileName = path;
					object fileFormat;
					string ext = Path.GetExtension(path);
					// The extension picks the format; any other extension logs a failure and
					// passes a missing format, leaving the choice to Word.
					if (string.Equals(ext, ".docx", StringComparison.OrdinalIgnoreCase)) {
						fileFormat = (int)Word.WdSaveFormat.wdFormatXMLDocument;
					} else if (string.Equals(ext, ".doc", StringComparison.OrdinalIgnoreCase)) {
						fileFormat = (int)Word.WdSaveFormat.wdFormatDocument;
					} else {
						System.Logging.Fail("Unknown extension {0} for file {1}", ext, path);
						fileFormat = Missing.Value;
					}
					object missing = Missing.Value;
					((Word._Document)doc).SaveAs(ref fileName, ref fileFormat, ref missing, ref missing, ref missing,
						ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
				}
			} catch (COMException ex) {
				ApplicationHelper.ShowError(this.MainForm, ex);
				return false;
			}
			return true;
		}

		bool ReadTemplate(IWin32Window owner) {
			System.Logging.Assert(this.MainForm != null, "MainForm");
			if (this.MainForm == null) {
				return true;
			}
			// Retries until the template reads, each time after the user edits the settings in the
			// options dialog; WordNotFoundException or a cancelled dialog ends it with false.
			while (true) {
				try {
					ReadTemplate(Settings.WordTemplate);
					return true;
				} catch (WordUtil.WordNotFoundException ex) {
					ApplicationHelper.ShowError(owner, ex);
					return false;
				} catch (Exception ex) {
					this.MainForm.ShowErrorText(Solveto.Resources.CannotReadTemplate, ex);
					if (OptionsForm.ShowOptionsForm(owner, this.MainForm, OptionsTab) != DialogResult.OK) {
						return false;
					}
				}
			}
		}

		void ReadTemplate(string path) {
			// FindTemplate is given two default document names to use with the configured path.
			path = FindTemplate(path, new string[] { "標準.doc", "Normal.doc" });
			System.Logging.Assert(wordtempl == null, "wordtempl");
			wordtempl = WordUtil.OpenDocument(path);
			object pos = 0;
			System.Logging.Assert(rngItem == null, "rngItem");
			System.Logging.Assert(rngItemText == null, "rngItemText");
			rngItem = ((Word._Document)wordtempl).Range(ref pos, ref pos);
			ExpandToItem(rngItem);
			// The text-only block starts where the first block ends; if no range can be made
			// there, the catch makes both fields refer to the first block.
			pos = rngItem.End;
			try {
				rngItemText = ((Word._Document)wordtempl).Range(ref pos, ref pos);
				ExpandToItem(rngItemText);
			} catch {
				if (rngItemText != null && rngItem != rngItemText) {
					if (Marshal.IsComObject(rngItemText)) Marshal.ReleaseComObject(rngItemText);
				}
				rngItemText = rngItem;
			}
		}

		void CollapseCaretToEnd() {
			Word.Range rng = caret;
			if (rng == null) {
				System.Logging.Fail("Caret");
				return;
			}
			object direction = Word.WdCollapseDirection.wdCollapseEnd;
			rng.Collapse(ref direction);
		}

		void ExpandToItem(Word.Range rng) {
			// Collapses to the start, then expands to the enclosing table row; outside a table the
			// range stays empty, so it is expanded to the paragraph instead.
			rng.End = rng.Start;
			object unit = Word.WdUnits.wdRow;
			rng.Expand(ref unit);
			if (rng.Start == rng.End) {
				unit = Word.WdUnits.wdParagraph;
				rng.Expand(ref unit);
			}
		}
	}
}
