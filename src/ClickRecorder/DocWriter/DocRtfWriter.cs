/*
 * Builds a rich-text document step by step in a RichTextBox, then on Close either saves its RTF to
 * the file picked in Open or puts it on the clipboard. Open must run first, because Write expects
 * the box to exist, and Close disposes the box.
 */
namespace ClickRecorder.DocWriter
{
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Solveto.Drawing;
    using Solveto.Win32;

    public class DocRtfWriter : DocWriter
    {
        /// <summary>
        /// Open creates this when it is null and Dispose sets it back to null, so each Open after a
        /// Close starts with an empty document.
        /// </summary>
        public RichTextBox RichTextBox;

        public override string Id
        {
            get { return "Rtf"; }
        }

        public override string ToString()
        {
            return Resources.GetString("DocRtfWriter");
        }

        public override bool CanSaveImage { get { return true; } }
        public override bool CanChooseImageFormat { get { return false; } }
        public override bool IsImageSeparateFile { get { return false; } }
        public override bool CanCopyToClipboard { get { return true; } }
        public override int OptionsTab { get { return OptionsForm.TabText; } }

        public override bool Open(IWin32Window owner, bool fClipboard)
        {
            if (fClipboard)
            {
                // A null FileName is what later makes Close copy the RTF to the clipboard instead
                // of writing a file.
                FileName = null;
            }
            else
            {
                if (!ShowSaveFileDialog(owner, Resources.GetString("FileFilterRtf")))
                    return false;
            }
            if (RichTextBox == null)
                RichTextBox = new RichTextBox();
            return base.Open(owner, fClipboard);
        }

        protected override void Write(string text, Image img)
        {
            // With auto numbering, step 3 and text "Click OK" become "3. Click OK" plus a newline.
            if (Settings.TextAutoNumber)
                text = Step + ". " + text + "\n";
            else
                text += "\n";
            RichTextBox.AppendText(text);

            if (img != null)
            {
                // The image goes in by putting it on the clipboard and pasting it into the box.
                // The clipboard is then emptied, so anything the user had copied before is lost.
                Clipboard.SetImage(img);
                RichTextBox.Paste();
                Ole32.ClearClipboard();
                RichTextBox.AppendText("\n");
            }
        }

        public override void Close()
        {
            if (RichTextBox != null)
            {
                try
                {
                    if (FileName != null)
                    {
                        var writer = new StreamWriter(FileName);
                        if (writer == null)
                            return;
                        writer.Write(RichTextBox.Rtf);
                        writer.Close();
                    }
                    else
                    {
                        var clipdata = new DataObject(DataFormats.Rtf, RichTextBox.Rtf);
                        // Passing true keeps the RTF on the clipboard after the application exits.
                        Clipboard.SetDataObject(clipdata, true);
                    }
                }
                finally
                {
                    // Dispose runs even if saving throws, so the box is released and nulled before
                    // base.Close.
                    Dispose();
                }
            }

            base.Close();
        }

        public override void Dispose()
        {
            if (RichTextBox != null)
            {
                RichTextBox.Dispose();
                RichTextBox = null;
            }
        }
    }
}
