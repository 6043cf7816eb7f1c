/*
 * Exports only the screenshots and ignores the step text. In single mode each image goes to the
 * one chosen file or, when there is no file name, to the clipboard. In multi mode Open asks for a
 * folder, and every image is saved there through Save.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace ClickRecorder.DocWriter
{
	public class DocImageWriter : DocWriter
	{
		public override string Id	// override
		{
			get { return "ImageOnly"; }
		}
		public override string ToString()	// override
		{
			return Resources.GetString("DocImageWriter");
		}
		public override bool CanSaveImage	// override
		{
			get { return true; }
		}
		public override bool CanChooseImageFormat
		{
			get { return true; }
		}
		public override bool IsImageSeparateFile
		{
			get { return false; }
		}
		public override bool HasMultipleImageFiles
		{
			// Several files come only from multi mode, and only single mode can use the clipboard.
			get { return (SingleMode == false); }
		}
		public override bool CanCopyToClipboard	// override
		{
			get { return SingleMode; }
		}
		public override bool Open(IWin32Window owner, bool fClipboard)	// override
		{
			// SingleMode = false Multi mode
			// SingleMode = true Single mode
			if (SingleMode)
			{
				// Single mode
				if (fClipboard)
				{
					FileName = null;
				}
				else
				{
					// ファイル保存ダイアログ
					if (ShowSaveFileDialog(owner) == false)
						return false;
				}
			}
			else
			{
				// Multi mode never targets the clipboard; the chosen folder becomes both ImageDir
				// and FileName.
				Logging.Assert(fClipboard == false, "!fClipboard");
				// Multi mode
				// フォルダブラウザ
				using (FolderBrowserDialog d = new FolderBrowserDialog())
				{
					d.Description = Resources.GetString("ImageFolderTitle");
					if (d.ShowDialog(owner) == DialogResult.Cancel)
						return false;
					ImageDir = d.SelectedPath;
					//   SelectedPath からフルパスが取得できるので、フルパスで保存しちゃいます。
					FileName = ImageDir;
				}
			}
			return base.Open(owner, fClipboard);
		}
		protected override void Write(string text, Image img)	// override
		{
			if (img == null)
			{
				return;	// まさか文章だけ出力はないよね～？
			}
			if (SingleMode == false)
			{
				Save(img);
				return;
			}
			if (FileName != null)
			{
				// 保存する
				string path = FileName;
				// Only the case of the extension changes; for example, "shot.PNG" becomes
				// "shot.png".
				if (Settings.ImageExtLowerCase)
				{
					// 拡張子を小文字に
					string extLower = Path.GetExtension(path).ToLower();
					path = Path.ChangeExtension(path, extLower);
				}
				Save(img, path);
			}
			else
			{
				Clipboard.SetImage(img);
			}
		}
	}
}
