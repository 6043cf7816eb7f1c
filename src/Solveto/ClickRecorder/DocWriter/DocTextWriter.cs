/*
 * Writes captured steps as plain text, one line per item, either to a file the user picks or, in
 * clipboard mode, with no file name. Open chooses the destination and then hands over to the base
 * stream writer, and Write emits each item's text through the shared writer. When numbering is
 * enabled, Write prefixes the base class's Step value. The capability properties rule out images
 * entirely.
 */
namespace Solveto.ClickRecorder.DocWriter
{
    using System.Drawing;
    using System.Windows.Forms;

    public class DocTextWriter : DocStreamWriter
    {
        #region Misc

        public override string Id
        {
            get { return "TextOnly"; }
        }

        public override string ToString()
        {
            return Resources.DocTextWriter;
        }

        #endregion Misc

        #region Properties

        public override bool CanSaveImage
        {
            get { return false; }
        }

        public override
            bool
            CanChooseImageFormat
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

        public override int OptionsTab
        {
            get { return OptionsForm.TabText; }
        }

        #endregion Properties

        #region Actions

        /// <summary>
        /// Returning false when the save dialog is cancelled means base.Open is never reached.
        /// Clipboard mode skips the dialog and clears FileName instead.
        /// </summary>
        public override bool Open(IWin32Window owner, bool fClipboard)
        {
            if (fClipboard)
            {
                FileName = null;
            }
            else
            {
                if (!base.ShowSaveFileDialog(owner, Resources.FileFilterText))
                    return false;
            }

            return base.Open(owner, fClipboard);
        }

        protected override void Write(CaptureItem item, Image img)
        {
            string s = item.Text;

            // CanSaveImage is false, so no image is expected here.
            Logging.Assert(img == null, "img");

            if (Settings.TextAutoNumber)
            {
                // For example, with Step 3 and text "Click OK", the written line is "3. Click OK".
                s = Step + ". " + s;
            }

            _writer.WriteLine(s);
        }

        #endregion Actions
    }
}
