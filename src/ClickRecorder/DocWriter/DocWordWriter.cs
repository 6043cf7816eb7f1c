/*
 * Writes recorded steps into a Word document by copying blocks from a template and filling them
 * in. Open reads the template, asks for an output file (or none, for the clipboard) and creates
 * the working document. Each Write pastes one block at the caret, fills in the step number and
 * text, and inserts the picture. Close either saves to the file or copies the result to the
 * clipboard. The template, its two item ranges and the caret are COM objects kept in fields
 * between these calls, so Open must run before Write, and Dispose releases them all.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Solveto.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace ClickRecorder.DocWriter
{
	public class DocWordWriter : DocWriter
	{
		/// <summary>
		/// Sets how AddPicture stores each screenshot: Embed keeps it only inside the document,
		/// Link only refers to a saved file, and LinkAndEmbed does both.
		/// </summary>
		public enum PictureMode
		{
			Embed,
			Link,
			LinkAndEmbed,
		}

		private PictureMode _mode;
		private Word.Document worddoc;
		private Word.Document wordtempl;
		private Word.Range caret;
		/// <summary>
		/// First item block of the template, used for steps that have an image; it spans the first
		/// table row, or the first paragraph when the template has no table.
		/// </summary>
		private Word.Range rngItem;
		/// <summary>
		/// Block right after rngItem, used for text-only steps; it is the same object as rngItem
		/// when no second block could be read.
		/// </summary>
		private Word.Range rngItemText;

		public override string Id
		{
			get
			{
				if (_mode == PictureMode.Embed)
					return "Word";
				else
					return "Word." + _mode.ToString();
			}
		}
		public override string ToString()
		{
			switch (_mode)
			{
				case PictureMode.Embed:
					return Resources.GetString("DocWordWriter");
				case PictureMode.Link:
					return Resources.GetString("DocWordWriterLink");
				case PictureMode.LinkAndEmbed:
					return Resources.GetString("DocWordWriterLinkAndEmbed");
				default:
					throw new NotImplementedException("PictureMode." + _mode.ToString());
			}
		}

		public override bool CanSaveImage
		{
			get { return true; }
		}
		public override bool CanChooseImageFormat
		{
			get { return IsImageSeparateFile; }
		}
		public override bool IsImageSeparateFile
		{
			get { return (_mode != PictureMode.Embed); }
		}
		public override bool CanCopyToClipboard
		{
			get { return (_mode == PictureMode.Embed); }
		}
		/// <summary>
		/// 「出力オプション」ダイアログを開いた時に選択するタブ
		/// </summary>
		public override int OptionsTab
		{
			get { return OptionsForm.TabWord; }
		}
		public DocWordWriter(PictureMode mode)
		{
			_mode = mode;
		}

		/// <summary>
		/// 文章を閉じる
		/// （フォームのCloseではなく、文章のCloseです。
		/// </summary>
		public override void Dispose()
		{
			if (caret != null)
			{
				Marshal.ReleaseComObject(caret);
				caret = null;
			}
			if (worddoc != null)
			{
				WordUtil.Close(worddoc, false);
				worddoc = null;
			}
			// When rngItemText is the same object as rngItem, it is set to null here so that the
			// one object is not released twice.
			if (rngItem != null)
			{
				Marshal.ReleaseComObject(rngItem);
				if (rngItemText == rngItem)
					rngItemText = null;
				rngItem = null;
			}
			if (rngItemText != null)
			{
				Marshal.ReleaseComObject(rngItemText);
				rngItemText = null;
			}
			if (wordtempl != null)
			{
				WordUtil.Close(wordtempl, false);
				wordtempl = null;
			}
			WordUtil.Quit();
		}
		/// <summary>
		/// 文章を新しく開く
		/// </summary>
		/// <returns>正常に開けたならtrue</returns>
		public override bool Open(IWin32Window owner, bool fClipboard)
		{
			// The template is read before the save dialog, so a template failure stops the export
			// before the user picks a file.
			if (!ReadTemplate(owner))
				return false;

			if (fClipboard)
			{
				FileName = null;
			}
			else
			{
				if (!ShowSaveFileDialog(owner, Resources.GetString("FileFilterWord")))
					return false;
			}

			CreateWordDocument();
			// For a file export, Word's file-open folder is set to the output folder; the Link
			// modes later pass picture paths relative to ImageSubDir.
			if (FileName != null)
			{
				string folder = Path.GetDirectoryName(FileName);
				Word.Application app = worddoc.Application;
				app.ChangeFileOpenDirectory(folder);
				Marshal.ReleaseComObject(app);
			}
			ResizeImageByProperty = Settings.IsResizeByProperty("Word");

			if (_mode == PictureMode.Embed)
			{
				// Embedの場合は透過部分が黒く汚くなるのでBMP限定にする
				Logging.Assert(ImageCodecInfo == null, "!ImageCodecInfo");
				ImageCodecInfo = ((ExportForm)owner).GetImageCodec(@"image/bmp");
			}
			Logging.Assert(ImageCodecInfo != null, "ImageCodecInfo");

			return base.Open(owner, fClipboard);
		}

		/// <summary>
		/// Word文章を開く
		/// </summary>
		private void CreateWordDocument()
		{
			Logging.Assert(worddoc == null, "worddoc");

			// A blank or whitespace-only template path counts as none. When a path is set, that
			// document is opened and, for a file export, at once saved under FileName, so the output
			// starts as a copy of it.
			string path = Settings.WordDocTemplate;
			if (path != null)
			{
				path = path.Trim();
				if (path == "")
					path = null;
			}
			if (path != null)
			{
				worddoc = WordUtil.OpenDocument(path);
				if (FileName != null)
					SaveWordDocument();
			}
			else
				worddoc = WordUtil.CreateDocument(path);

			object missing = Missing.Value;
			// The caret starts as the whole document and is collapsed to its end, so the first
			// block goes after any existing content.
			caret = worddoc.Range(ref missing, ref missing);
			CollapseCaretToEnd();
		}

		protected override void Write(string text, Image img)
		{
			CollapseCaretToEnd();
			// rng is the caret object itself, so every move of rng below also moves the caret.
			Word.Range rng = caret;

			// Steps with an image copy the rngItem block and text-only steps copy rngItemText; the
			// block is pasted through the clipboard.
			Word.Range rngFrom = (img != null) ? rngItem : rngItemText;
			rngFrom.Copy();
			rng.Paste();
			// After each replacement that succeeds, rng is expanded again from its start to the
			// whole row or paragraph, so the next search covers the full pasted block.
			if (WordUtil.ReplaceSpecial(rng, "1", Step.ToString()))
				ExpandToItem(rng);
			if (WordUtil.ReplaceSpecial(rng, "文章", text))
				ExpandToItem(rng);
			if (WordUtil.ReplaceSpecial(rng, "Text", text))
				ExpandToItem(rng);
			if (img != null && WordUtil.FindSpecial(rng, "^g"))
			{
				// The graphic marker that was found is deleted, and the picture is inserted in its
				// place.
				rng.Delete(Word.WdUnits.wdCharacter, 1);
				bool tempFile = false;
				string path;
				object linkToFile = true;
				object saveWithDoc = true;
				// Embed inserts a stored, unlinked picture from a temporary file that is deleted
				// afterwards; Link links without storing; LinkAndEmbed links and stores.
				switch (_mode)
				{
					case PictureMode.Embed:
						linkToFile = false;
						tempFile = true;
						path = SaveAsTemporary(img);
						break;
					case PictureMode.Link:
						saveWithDoc = false;
						path = Save(img);
						path = Path.Combine(ImageSubDir, path);
						break;
					case PictureMode.LinkAndEmbed:
						path = Save(img);
						path = Path.Combine(ImageSubDir, path);
						break;
					default:
						throw new ApplicationException("Unsupported PictureMode." + _mode);
				}
				Logging.Assert(path != null, "path");

				Word.InlineShapes shapes = rng.InlineShapes;
				Word.InlineShape shape;
				object range = Missing.Value;
				shape = shapes.AddPicture(path
					, ref linkToFile, ref saveWithDoc
					, ref range);
				if (ResizeImageByProperty)
				{
					// ビットマッププロパティの解像度の分だけ大きくなるのを修正する処理
					Size size = Settings.GetResizedImageSize(img);
					if (!size.IsEmpty && size.Width > 0 && size.Height > 0)
					{
						// Both scales use the width ratio. For example, an image 1000 pixels wide
						// whose resized width is 750 gives 75 percent; anything below 1 percent is
						// raised to 1.
						float percent = (float)size.Width / img.Size.Width * 100.0F;
						// WordではZeroが使えないので「OLE is NOT Activate.」エラーになる
						percent = Math.Max(percent, 1.0F);
						shape.ScaleHeight =
							shape.ScaleWidth = percent;
					}
				}
				Marshal.ReleaseComObject(shape);
				Marshal.ReleaseComObject(shapes);

				if (tempFile)
					File.Delete(path);

				// Expanding rng again before the final collapse leaves the caret after the whole
				// block.
				ExpandToItem(rng);
			}
			CollapseCaretToEnd();
		}

		/// <summary>
		/// ファイルにWordを保存する
		/// </summary>
		public override void Close()
		{
			if (worddoc != null)
			{
				// With a file name, the document is saved and then everything is released. Without
				// one, the content from the start to the caret is copied to the clipboard and the
				// document stays open.
				if (FileName != null)
				{
					try
					{
						SaveWordDocument();
					}
					finally
					{
						Dispose();
					}
				}
				else
				{
					object start = 0;
					object end = caret.End;
					Word.Range rng = worddoc.Range(ref start, ref end);
					rng.Copy();
					Marshal.ReleaseComObject(rng);
				}
			}
			base.Close();
		}
		/// <summary>
		/// Word文章をファイルに保存する
		/// </summary>
		/// <returns>保存したならtrue</returns>
		private bool SaveWordDocument()
		{
			Logging.Assert(FileName != null, "FileName");
			{
				object path = FileName;
				object missing = Missing.Value;
				try
				{
					// A COM failure in SaveAs is shown to the user and returned as false instead
					// of being thrown.
					worddoc.SaveAs(ref path, ref missing,ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
				}
				catch (System.Runtime.InteropServices.COMException ex)
				{
					ApplicationHelper.ShowError(MainForm, ex);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// テンプレートを読み込む
		/// </summary>
		/// <param name="owner">親フォーム</param>
		/// <returns>読み込めたならtrue</returns>
		private bool ReadTemplate(IWin32Window owner)
		{
			Logging.Assert(MainForm != null, "MainForm");
			if (MainForm == null)
				return true;	// Preview

			// If Word is not found, the export stops at once. Any other read error opens the
			// options dialog, and after OK the template is read again from the setting, which may
			// have changed; this repeats until it succeeds or the user cancels.
			while (true)
			{
				try
				{
					ReadTemplate(Settings.WordTemplate);
					return true;
				}
				catch (WordUtil.WordNotFoundException ex)
				{
					ApplicationHelper.ShowError(owner, ex);
					// ここは出力オプションに遷移するのは意味がないのでreturn
					return false;
				}
				catch (Exception ex)
				{
					MainForm.ShowError("CannotReadTemplate", ex);
					if ( OptionsForm.ShowOptionsForm(owner, MainForm, OptionsTab)
						!= DialogResult.OK)
					{
						return false;
					}
					// やり直し
				}
			}
		}

		/// <summary>
		/// Wordテンプレートを読み込む
		/// </summary>
		/// <param name="path"></param>
		private void ReadTemplate(string path)
		{
			path = FindTemplate(path
				, @"標準.doc"
				, @"Normal.doc");

			Logging.Assert(wordtempl == null, "wordtempl");
			wordtempl = WordUtil.OpenDocument(path);

			object start = 0;
			object end = 0;

			Logging.Assert(rngItem == null, "rngItem");
			Logging.Assert(rngItemText == null, "rngItemText");
			// rngItem starts empty at position 0 and grows to the first row or paragraph.
			// rngItemText starts where rngItem ends and grows the same way; if that throws,
			// rngItemText falls back to rngItem.
			rngItem = wordtempl.Range(ref start, ref end);
			ExpandToItem(rngItem);
			end = rngItem.End;
			try
			{
				rngItemText = wordtempl.Range(ref end, ref end);
				ExpandToItem(rngItemText);
			}
			catch
			{
				if (rngItemText != null && rngItem != rngItemText)
					Marshal.ReleaseComObject(rngItemText);
				rngItemText = rngItem;
			}
		}

		private void CollapseCaretToEnd()
		{
			Word.Range rng = caret;
			if (rng == null)
			{
				Logging.Fail("Caret");
				return;
			}
			object direction = Word.WdCollapseDirection.wdCollapseEnd;
			rng.Collapse(ref direction);
		}

		private void ExpandToItem(Word.Range rng)
		{
			// Collapses to the start, then expands to the enclosing table row; outside a table
			// that leaves the range empty, so the paragraph is used instead.
			rng.End = rng.Start;
			rng.Expand(Word.WdUnits.wdRow);
			if (rng.Start == rng.End)
				rng.Expand(Word.WdUnits.wdParagraph);
		}
	}
}
