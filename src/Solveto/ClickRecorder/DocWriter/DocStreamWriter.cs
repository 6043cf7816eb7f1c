/*
 * Gives text-based document writers one output target: a file written with the chosen Encoding or,
 * in clipboard mode, an in-memory string. Open creates the writer before the base Open resets the
 * step count, and Close ends it, copies any clipboard text, then runs the base Close.
 */
using System.IO;
using System.Text;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Solveto.ClickRecorder.DocWriter
{
    public abstract class DocStreamWriter : DocWriter
    {
        protected TextWriter _writer;
        protected Encoding Encoding = Encoding.Default;

        public override bool Open(IWin32Window owner, bool fClipboard)
        {
            if (fClipboard)
            {
                Logging.Assert(string.IsNullOrEmpty(FileName), "FileName");
                _writer = new StringWriter();
            }
            else
            {
                Logging.Assert(!string.IsNullOrEmpty(FileName), "FileName");
                _writer = new StreamWriter(FileName, false, Encoding);
            }
            Logging.Assert(_writer != null, "Writer");

            return base.Open(owner, fClipboard);
        }

        public override void Close()
        {
            if (_writer != null)
            {
                _writer.Close();
                // A null FileName means clipboard mode, so _writer is the StringWriter, and its
                // buffer can still be read after Close.
                if (FileName == null)
                {
                    StringBuilder sb = ((StringWriter)_writer).GetStringBuilder();
                    Clipboard.SetText(sb.ToString());
                }
                _writer = null;
            }

            base.Close();
        }
    }
}
