/*
 * Builds an HTML document of captured steps from a user template. Open reads the template, splits
 * it at the ClickRec ItemStart/ItemEnd markers into a header, item fragments and a footer, asks
 * for the output file and writes the header. Each Write fills one fragment's placeholders for a
 * captured item, and Close appends the footer. Images are saved as separate files and linked
 * through the image subdirectory. Write and Close rely on the template parts and stream set up by
 * Open, so Open must succeed first.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SD = System.Drawing;

namespace Solveto.ClickRecorder.DocWriter
{
	public class DocHtmlWriter : DocStreamWriter
    {
		public override string Id { get { return "Html"; } }
		public override string ToString()
        {
			return Resources.DocHtmlWriter;
		}

		public override bool CanSaveImage { get { return true; } }
		public override bool CanChooseImageFormat { get { return true; } }
		public override bool IsImageSeparateFile { get { return true; } }
		public override bool CanCopyToClipboard { get { return false; } }
		public override int OptionsTab { get { return OptionsForm.TabHtml; } }
		
		/// <summary>
		/// The template is read before the save dialog, so an unreadable template stops the export
		/// before any file is chosen.
		/// </summary>
		public override bool Open(IWin32Window owner, bool fClipboard)
        {
			Logging.Assert(!fClipboard, "fClipboard");
			if (!ReadTemplate(owner))
				return false;
			if (!ShowSaveFileDialog(owner, ToString() + " (*.htm)|*.htm"))
				return false;
			if (!base.Open(owner, fClipboard))
				return false;
			_writer.Write(HtmlPre);
			ResizeImageByProperty = Settings.IsImageResizeByPropertyHtml;
			return true;
		}

		/// <summary>
		/// Finds the charset in a Content-Type meta tag with either attribute order. The
		/// lookarounds leave only the charset name in the match value.
		/// </summary>
		static Regex reHtmlCharset = new Regex(@"(?si)(?:(?<=<meta\s+http-equiv\s*=\s*[""']Content-Type[""']\s*content\s*=\s*[""']text/html;\s*charset\s*=\s*)(?<charset>[^""']*)(?=(?:[""'])[^>]*>)|(?<=<meta\s+content\s*=\s*[""']text/html;\s*charset\s*=\s*)(?<charset>[^""']*)(?=(?:[""'])\s*http-equiv\s*=\s*[""']Content-Type[""'][^>]*>))", RegexOptions.Compiled);
		/// <summary>
		/// The greedy pre group makes this match the last marked block. With two blocks, the first
		/// one stays inside pre.
		/// </summary>
		static Regex reHtmlItem = new Regex(@"(?si)^(?<pre>.*)(?:<!--ClickRec:ItemStart-->\s*(?<item>.*)<!--ClickRec:ItemEnd-->)(?<post>.*)", RegexOptions.Compiled);

		string HtmlPre;
		string HtmlItem;
		string HtmlTextItem;
		string HtmlPost;

		/// <summary>
		/// Retries until the template loads. After each failure the options tab is shown, and
		/// cancelling it aborts Open.
		/// </summary>
		private bool ReadTemplate(IWin32Window owner)
        {
			var frm = this.MainForm;
			Logging.Assert(frm != null, "MainForm");
			if (frm == null)
				return true;
			for (;;)
            {
				try
                {
					ReadTemplate(Settings.HtmlTemplate);
					return true;
				}
				catch (Exception ex)
                {
					frm.ShowErrorText(Resources.CannotReadTemplate, ex);
					if (OptionsForm.ShowOptionsForm(owner, frm, OptionsTab) != DialogResult.OK)
						return false;
				}
			}
		}

		private void ReadTemplate(string path)
        {
			path = FindTemplate(path, new string[] { "標準.htm", "Normal.htm" });
			Logging.Verbose("DocHtmlWriter.ReadTemplate: " + path);
			// The file is first read with the system default encoding just to find a declared
			// charset. It is then read again in that charset, and if that fails the first reading
			// is kept.
			this.Encoding = System.Text.Encoding.Default;
			StreamReader sr = new StreamReader(path, this.Encoding);
			string html;
			try { html = sr.ReadToEnd(); }
			finally
            {
				sr.Close();
				sr = null;
			}
			Match m = reHtmlCharset.Match(html);
			if (m != null && m.Success)
            {
				string charset = m.Value;
				Logging.Verbose("DocHtmlWriter.ReadTemplate: charset=" + charset);
				try
                {
					this.Encoding = System.Text.Encoding.GetEncoding(charset);
					sr = new StreamReader(path, this.Encoding);
					html = sr.ReadToEnd();
				}
				catch (Exception ex) { Logging.Fail(ex); }
				finally
                {
					if (sr != null)
						sr.Close();
				}
			}

			m = reHtmlItem.Match(html);
			if (m == null || !m.Success)
				throw new ApplicationException(Resources.HtmlTemplateNoMark);
			HtmlPre = m.Groups["pre"].Value;
			// With a single marked block, image items and text-only items share the same fragment.
			HtmlItem = HtmlTextItem = m.Groups["item"].Value;
			HtmlPost = m.Groups["post"].Value;

			// With two marked blocks, the earlier one becomes the image fragment and the last one
			// is kept for text-only items.
			m = reHtmlItem.Match(HtmlPre);
			if (m != null && m.Success)
            {
				HtmlPre = m.Groups["pre"].Value;
				HtmlItem = m.Groups["item"].Value;
			}
        }

        protected override void Write(CaptureItem item, SD.Image img)
        {
			string imgsrc = img != null ? Save(img) : null;
			string format;
			SD.Size size;
			if (imgsrc != null)
            {
				format = HtmlItem;
				imgsrc = ImageSubDir + "/" + imgsrc;
				Logging.Assert(ImageSubDir != null, "ImageSubDir");
				size = img.Size;
				if (ResizeImageByProperty)
                {
					var s = Settings.GetResizedImageSize(img);
					// The resized size replaces the image's own size only if both dimensions are
					// positive.
					if (!s.IsEmpty && s.Width > 0 && s.Height > 0)
						size = s;
				}
            }
			else
            {
				format = HtmlTextItem;
				size = SD.Size.Empty;
			}
			// Placeholder "1" gives the step number. Names not listed return null and are left to
			// ReplaceFormat.
			string values = StringHelper.ReplaceFormat(format, delegate(string name, string options)
            {
				switch(name)
                {
				case "1": return Step.ToString();
				case "text": return item.Text;
				case "html": return item.TextHtml;
				case "imgsrc": return imgsrc;
				case "imgwidth": return size.Width.ToString();
				case "imgheight": return size.Height.ToString();
				}
				return null;
			});
			_writer.Write(values);
		}

		/// <summary>
		/// The footer is written before the base class closes the stream.
		/// </summary>
		public override void Close()
        {
			_writer.Write(HtmlPost);
			base.Close();
		}
	}
}
