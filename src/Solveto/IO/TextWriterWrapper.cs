/*
 * Base for TextWriter decorators that forward to a replaceable inner writer. When none is set,
 * GetInnerWriter creates a StringWriter, so output collects in memory and ToString returns it.
 */
using System.IO;
using System.Text;

namespace Solveto.IO
{
    public abstract class TextWriterWrapper : TextWriter
    {
        private TextWriter _InnerWriter;

        public TextWriterWrapper()
        {
        }

        public TextWriterWrapper(TextWriter writer)
        {
            _InnerWriter = writer;
        }


        public TextWriter InnerWriter
        {
            get { return _InnerWriter; }
            set { _InnerWriter = value; }
        }

        protected TextWriter GetInnerWriter()
        {
            TextWriter tw = _InnerWriter;
            if(tw == null)
            {
                StringBuilder sb = new StringBuilder(128);
                tw = new StringWriter(sb);
                _InnerWriter = tw;
            }
            return tw;
        }

        /// <summary>
        /// Null until an inner writer exists, because unlike GetInnerWriter, reading this property
        /// doesn't create one.
        /// </summary>
        public override Encoding Encoding
        {
            get
            {
                TextWriter tw = _InnerWriter;
                if(tw != null)
                    return tw.Encoding;
                return null;
            }
        }

        /// <summary>
        /// For the lazily created StringWriter, this is all the text written so far.
        /// </summary>
        public override string ToString()
        {
            TextWriter tw = _InnerWriter;
            if(tw != null)
                return tw.ToString();
            return base.ToString();
        }
    }
}
