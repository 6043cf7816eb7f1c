/*
 * Writes recorded steps as plain text lines through the inherited stream writer, to a file chosen
 * in a save dialog or, for clipboard copies, with no file name. Images are not supported.
 */
using System.Drawing;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace ClickRecorder.DocWriter
{
	/// <summary>
	/// テキストファイルに出力
	/// </summary>
	public class DocTextWriter : DocStreamWriter
	{
		public override string Id
		{
			get { return "TextOnly"; }
		}

		public override string ToString()
		{
			return Resources.GetString("DocTextWriter");
		}

		public override bool CanSaveImage
		{
			get { return false; }
		}

		public override bool CanChooseImageFormat
		{
			get { return false; }
		}

		public override bool IsImageSeparateFile
		{
			get { return false; }
		}

		public override bool CanCopyToClipboard
		{
			get { return true; }
		}

		/// <summary>
		/// オプション設定画面上で TabPage を見出しを選択したときに表示されるタブ番号
		/// </summary>
		public override int OptionsTab
		{
			get { return OptionsForm.TabText; }
		}

		public override bool Open(IWin32Window owner, bool fClipboard)
		{
			if (fClipboard)
			{
				// A clipboard copy keeps no file name, so no save dialog is shown.
				FileName = null;
			}
			else
			{
				// Cancelling the dialog returns false before the base writer is opened.
				if (!ShowSaveFileDialog(owner, Resources.GetString("FileFilterText")))
					return false;
			}

			return base.Open(owner, fClipboard);
		}

		protected override void Write(string text, Image img)
		{
			// Because CanSaveImage is false, callers are expected to pass no image.
			Logging.Assert(img == null, "img");

			// With step 3 and text "Click OK", the line written is "3. Click OK".
			if (Settings.TextAutoNumber)
				text = Step + ". " + text;

			_writer.WriteLine(text);
		}
	}
}
