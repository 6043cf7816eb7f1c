/*
 * Saves captured images either as one image file, as a copy on the clipboard, or as separate files
 * in a folder the user picks. Which of these happens depends on SingleMode. Open must run first:
 * it sets FileName, and a null FileName sends images to the clipboard. In folder mode it also sets
 * ImageDir. Write then reads these fields to choose where each image goes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Solveto.ClickRecorder.DocWriter
{
    public class DocImageWriter : DocWriter
    {
        public override string Id
        {
            get
            {
                return "ImageOnly";
            }
        }

        public override string ToString()
        {
            return Resources.DocImageWriter;
        }


        public override bool CanSaveImage
        {
            get
            {
                return true;
            }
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
            // Separate files are used only outside single mode, which is the folder path taken in
            // Open.
            get { return !SingleMode; }
        }


	    public override bool CanCopyToClipboard
	    {
	        get { return SingleMode; }
	    }


	    #region 動作

		public override bool Open(IWin32Window owner, bool fClipboard)
		{
			if (SingleMode)
			{
				// シングルモードでは、ファイルを 1 つ作成する。

				if (fClipboard)
				{
					// A null FileName is the signal Write checks to copy to the clipboard instead
					// of saving.
					FileName = null;
				}
				else if (!ShowSaveFileDialog(owner))
				{
					return false;
				}
			}
			else
			{
				//（フォルダ選択ダイアログで、フォルダを指定する）

                System.Logging.Assert(!fClipboard, "!fClipboard");

				using (FolderBrowserDialog fbd = new FolderBrowserDialog())
				{
					fbd.Description = Resources.ImageFolderTitle;
					if (fbd.ShowDialog(owner) == DialogResult.Cancel)
					{
						return false;
					}

					ImageDir = fbd.SelectedPath;
					FileName = ImageDir;
				}
			}

			// Cancelling either dialog returns false before this base call is reached.
			return base.Open(owner, fClipboard);
		}


		protected override void Write(CaptureItem item, Image img)
		{
			// A null image is skipped, so nothing is saved or copied.
			if (img == null)
			{
				return;
			}

			if (!SingleMode)
			{
				// ファイルを保存する。
				Save(img);
			}
			else
			{
				if (FileName != null)
				{
					string fileName = FileName;
					// Only the extension is lowered, for example "shot.PNG" becomes "shot.png",
					// and the rest of the path keeps its case.
					if(Settings.ImageExtLowerCase)
					{
						string ext = System.IO.Path.GetExtension(fileName).ToLower();
						fileName = System.IO.Path.ChangeExtension(fileName, ext);
					}

					Save(img, fileName);
				}
				else
				{
					Clipboard.SetImage((Image)img.Clone());    // a clipboard that keeps the object (Mono) gets its own copy
				}
			}
		}
		#endregion
	}
}
