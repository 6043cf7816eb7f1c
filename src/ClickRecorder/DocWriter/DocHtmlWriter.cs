/*
 * Writes recorded steps as an HTML file shaped by a template. Open reads the template and splits
 * it at the ClickRec item markers into a prefix, one or two per-step fragments and a suffix, then
 * asks for the output path and writes the prefix. Each Write fills a fragment with the step
 * number, HTML-encoded text and, if there is an image, its saved path and size. Close writes the
 * suffix.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Web;
using Word = Microsoft.Office.Interop.Word;

namespace ClickRecorder.DocWriter
{
	public class DocHtmlWriter : DocStreamWriter
	{
		public override string Id
		{
			get { return "Html"; }
		}

		public override string ToString()
		{
			return Resources.GetString("DocHtmlWriter");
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
			get { return true; }
		}

		public override bool CanCopyToClipboard
		{
			get { return false; }
		}

		public override int OptionsTab
		{
			get { return OptionsForm.TabHtml; }
		}

		/// <summary>
		/// Returns false, with nothing written, if the template cannot be read or the save dialog
		/// is cancelled.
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
			ResizeImageByProperty = Settings.IsResizeByProperty("Html");
			return true;
		}

		/// <summary>
		/// Fragment slots: {0} step, {1} text, {2} image path under ImageSubDir, {3} width, {4}
		/// height; the text-only fragment uses just {0} and {1}.
		/// </summary>
		protected override void Write(string text, Image img)
		{
			text = HttpUtility.HtmlEncode(text);
			string path = img != null ? Save(img) : null;
			if (path != null)
			{
				Logging.Assert(ImageSubDir != null, "ImageSubDir");
				Size size = img.Size;
				if (ResizeImageByProperty)
				{
					var resized = Settings.GetResizedImageSize(img);
					// A resized size is used only when both sides are positive; otherwise the
					// image's own size is kept.
					if (!resized.IsEmpty && resized.Width > 0 && resized.Height > 0)
						size = resized;
				}
				_writer.Write(
					String.Format(HtmlItem, Step, text, ImageSubDir + "/" + path, size.Width, size.Height));
			}
			else
				_writer.Write(String.Format(HtmlTextItem, Step, text));
		}

		/// <summary>
		/// Finds the charset in a Content-Type meta tag with its attributes in either order;
		/// lookarounds keep the match value to the charset name alone.
		/// </summary>
		static readonly Regex reHtmlCharset = new Regex(
@"(?si)(?:(?<=<meta\s+http-equiv\s*=\s*[""']Content-Type[""']\s*content\s*=\s*[""']text/html;\s*charset\s*=\s*)(?<charset>[^""']*)(?=(?:[""'])[^>]*>)|(?<=<meta\s+content\s*=\s*[""']text/html;\s*charset\s*=\s*)(?<charset>[^""']*)(?=(?:[""'])\s*http-equiv\s*=\s*[""']Content-Type[""'][^>]*>))",
RegexOptions.Compiled);

		/// <summary>
		/// Greedy groups: with two marked blocks, item is the last block and pre still holds the
		/// first.
		/// </summary>
		static readonly Regex reHtmlItem = new Regex(
@"(?si)^(?<pre>.*)(?:<!--ClickRec:ItemStart-->\s*(?<item>.*)<!--ClickRec:ItemEnd-->)(?<post>.*)",
			RegexOptions.Compiled);

		static readonly Regex reHtmlImgSrc = new Regex(
@"(?si)(?<=<img\s+(?:[^>]+\s+)*src\s*=[""'])([^""']+)(?=[""'][^>]*>)",
RegexOptions.Compiled);

		static readonly Regex reHtmlImgWidth = new Regex(
@"(?si)(?<=<img\s+(?:[^>]+\s+)*width\s*=[""']?)([^""'\s>]+)(?=[""']?[^>]*>)",
RegexOptions.Compiled);

		static readonly Regex reHtmlImgHeight = new Regex(
@"(?si)(?<=<img\s+(?:[^>]+\s+)*height\s*=[""']?)([^""'\s>]+)(?=[""']?[^>]*>)",
RegexOptions.Compiled);

		string HtmlPre, HtmlItem, HtmlTextItem, HtmlPost;

		/// <summary>
		/// Retries after each successful options dialog until the template reads; cancelling
		/// returns false.
		/// </summary>
		bool ReadTemplate(IWin32Window owner)
		{
			MainForm form = this.MainForm;
			Logging.Assert(form != null, "MainForm");
			if (form != null)
			{
				for (;;)
				{
					try
					{
						ReadTemplate(Settings.HtmlTemplate);
					}
					catch (Exception ex)
					{
						form.ShowError("CannotReadTemplate", ex);
						if (OptionsForm.ShowOptionsForm(owner, form, OptionsTab) == DialogResult.OK)
							continue;
						return false;
					}
					break;
				}
			}
			return true;
		}

		void ReadTemplate(string path)
		{
			path = FindTemplate(path, "標準.htm", "Normal.htm");

			// The first read uses the default encoding only to find the charset. If that charset
			// fails to load, the error is logged and the first read's text is kept.
			Encoding = Encoding.Default;
			StreamReader reader = new StreamReader(path, Encoding);
			string html;
			try
			{
				html = reader.ReadToEnd();
			}
			finally
			{
				reader.Close();
				reader = null;
			}

			Match match = reHtmlCharset.Match(html);
			if (match != null && match.Success)
			{
				string charset = match.Value;
				try
				{
					Encoding = Encoding.GetEncoding(charset);
					reader = new StreamReader(path, Encoding);
					html = reader.ReadToEnd();
				}
				catch (Exception ex)
				{
					Logging.Fail(ex);
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}

			match = reHtmlItem.Match(html);
			if (match == null || !match.Success)
				throw new ApplicationException(Resources.GetString("HtmlTemplateNoMark"));

			HtmlPre = match.Groups["pre"].Value;
			HtmlItem = HtmlTextItem = match.Groups["item"].Value;
			HtmlPost = match.Groups["post"].Value;

			// A second marked block in the prefix becomes the image fragment, and the last block
			// stays the text-only fragment; with one block both share it.
			match = reHtmlItem.Match(HtmlPre);
			if (match != null && match.Success)
			{
				HtmlPre = match.Groups["pre"].Value;
				HtmlItem = match.Groups["item"].Value;
			}

			HtmlItem = CheckItemTemplate(HtmlItem);
			HtmlTextItem = CheckItemTemplate(HtmlTextItem);
		}

		string CheckItemTemplate(string item)
		{
			// Every "1" is replaced, e.g. "<b>1</b> Text" becomes "<b>{0}</b> {1}", then img src,
			// width and height values become {2}, {3}, {4}.
			item = item.Replace("1", "{0}");
			item = item.Replace("文章", "{1}");
			item = item.Replace("Text", "{1}");

			item = reHtmlImgSrc.Replace(item, "{2}");
			item = reHtmlImgWidth.Replace(item, "{3}");
			item = reHtmlImgHeight.Replace(item, "{4}");
			return item;
		}

		public override void Close()
		{
			// The suffix is written before the base close.
			_writer.Write(HtmlPost);
			base.Close();
		}
	}
}
