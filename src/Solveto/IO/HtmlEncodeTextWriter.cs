/*
 * HTML-encodes all ordinary text sent through it into the inner writer and lets callers emit raw
 * markup. The char and char-array overloads route through the string overload, so no text path
 * skips encoding. BeginFormat and EndFormat must be called in pairs: BeginFormat writes an opening
 * tag and stores the matching closing tag in _EndFormat, and EndFormat writes that tag and clears
 * the field. At most one format span is open at a time.
 */
using System.IO;
using System.Web;
using Solveto.ClickRecorder;

namespace Solveto.IO
{
    /// <summary>
    /// HTML encoding and recognize HTML encoded text.
    /// </summary>
    public class HtmlEncodeTextWriter : TextWriterWrapper, ITextFormatWriter
    {
        /// <summary>
        /// Closing markup for the span opened by BeginFormat; null when no span is open.
        /// </summary>
        private string _EndFormat;

        public HtmlEncodeTextWriter()
        {
        }
        public HtmlEncodeTextWriter(TextWriter writer) : base(writer)
        {
        }
        public override void Write(string value)
        {
            var wr = GetInnerWriter();
            HttpUtility.HtmlEncode(value, wr);
        }
        /// <summary>
        /// Encode char to char after call <see cref="HttpUtility.HtmlEncode(string, System.IO.TextWriter)"/> to string.
        /// </summary>
        public override void Write(char value)
        {
            // Goes through Write(string) so that characters such as '<' and '&' are encoded like
            // any other text.
            this.Write(value.ToString(FormatProvider));
        }
        public override void Write(char[] buffer, int index, int count)
        {
            this.Write(new string(buffer, index, count));
        }
        /// <summary>
        /// HTMLテキストを直接出力する。<b>HTML Encode は行わない</b>。
        /// </summary>
        /// <param name="html">書式指示子に変換されていないＨＴＭＬテキスト</param>
        public void WriteHtml(string html)
        {
            var wr = GetInnerWriter();
            // Bypasses HttpUtility.HtmlEncode, so the caller is responsible for passing
            // well-formed markup.
            wr.Write(html);
        }
        /// <see cref="ITextFormatWriter.BeginFormat"/>
        public bool BeginFormat(TextFormatType type)
        {
            var endFormat = _EndFormat;
            // A span left open is logged and closed here before the new one starts, so spans never
            // nest.
            if (endFormat != null)
            {
                Logging.Fail("EndFormat={0}", endFormat);
                this.EndFormat();
            }

            // The bold flags in the default settings choose between a <b> tag and a bracketed
            // <span>; both carry a class of uiname or uivalue.
            CaptureSettings cs = CaptureSettings.Default;
            switch (type)
            {
                case TextFormatType.UIName:
                    if (cs.IsUINameBoldHtml)
                    {
                        WriteHtml("<b class=\"uiname\">");
                        _EndFormat = "</b>";
                    }
                    else
                    {
                        WriteHtml("[<span class=\"uiname\">");
                        _EndFormat = "</span>]";
                    }
                    break;
                case TextFormatType.UIValue:
                    if (cs.IsUIValueBoldHtml)
                    {
                        WriteHtml("<b class=\"uivalue\">");
                        _EndFormat = "</b>";
                    }
                    else
                    {
                        WriteHtml("[<span class=\"uivalue\">");
                        _EndFormat = "</span>]";
                    }
                    break;
                // For an unknown type nothing is written and _EndFormat stays null, so the caller
                // must not call EndFormat after a false result.
                default:
                    Logging.Fail("Unknown type {0}", type);
                    return false;
            }
            return true;
        }
        /// <see cref="ITextFormatWriter.EndFormat"/>
        public void EndFormat()
        {
            var endFormat = _EndFormat;
            // Calling EndFormat without an open span only logs and writes nothing.
            if (endFormat == null)
            {
                Logging.Fail("EndFormat={0}", endFormat);
                return;
            }
            WriteHtml(endFormat);
            _EndFormat = null;
        }
    }
}
