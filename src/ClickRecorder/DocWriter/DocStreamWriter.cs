/*
 * Gives text-based document writers a TextWriter aimed at either a file or an in-memory string.
 * Open picks the target from fClipboard, and subclasses write through _writer. Close flushes the
 * writer and, in clipboard mode, copies the buffered text to the clipboard.
 */
namespace ClickRecorder.DocWriter;

using System.IO;
using System.Text;
using System.Windows.Forms;
using Logging = System.Logging;

public abstract class DocStreamWriter : DocWriter
{
	protected TextWriter _writer;
	protected Encoding Encoding = Encoding.Default;

	public override bool Open(IWin32Window owner, bool fClipboard)
	{
		if (fClipboard) {
			Logging.Assert(this.FileName == null, "FileName");
			// Do not need to specify Encoding here.
			_writer = new StringWriter();
		} else {
			Logging.Assert(this.FileName != null, "FileName");
			_writer = new StreamWriter(this.FileName, false, this.Encoding);
		}
		Logging.Assert(_writer != null, "Writer");

		return base.Open(owner, fClipboard);
	}

	public override void Close()
	{
		if (_writer != null) {
			_writer.Close();
			// A null FileName marks clipboard mode, as asserted in Open, so _writer can only be
			// the StringWriter created there.
			if (this.FileName == null) {
				// Clipboard mode
				var sb = ((StringWriter)_writer).GetStringBuilder();
				Clipboard.SetText(sb.ToString());
			}
			_writer = null;
		}

		base.Close();
	}

}
