/*
 * Base class for exporters that turn capture items into a document. Open resets Step to 1. Each
 * Write(CaptureItem) renders the item's image only if the subclass can save images and SaveImage
 * is set, shrinks it per user settings, passes text and image to the subclass's Write, disposes
 * the image and advances Step. Save names image files from Step inside ImageDir, and
 * SetImageSubDirFormat must run after FileName is set to create that directory. Templates are
 * looked up in a per-culture subdirectory of the application's Templates folder.
 */
namespace ClickRecorder.DocWriter;

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Logging = System.Logging;

public abstract class DocWriter : IDisposable
{
	public bool SingleMode;

	public bool SaveImage = true;

	public string FileName;

	public bool ShowAfterClose;

	/// <summary>
	/// When true, ResizeImage skips the settings-based resize and passes the image through at full
	/// size.
	/// </summary>
	protected bool ResizeImageByProperty;

	/// <summary>
	/// One-based item counter that Save uses to number image files.
	/// </summary>
	public int Step = 1;

	/// <summary>
	/// Derived in the ImageCodecInfo setter and reset to null when the codec is cleared.
	/// </summary>
	private string ImageExtension;

	protected string ImageDir;

	protected string ImageSubDir;

	public abstract string Id
	{
		get;
	}

	protected abstract void Write(string text, Image img);

	public MainForm MainForm
	{
		get
		{
			var form = MainForm.Current;
			Logging.Assert(form != null, "MainForm.Current");
			return form;
		}
	}

	internal Properties.Settings Settings
	{
		get { return this.MainForm.Settings; }
	}

	public CaptureOptions CaptureOptions
	{
		get
		{
			return this.MainForm.CaptureOptions;
		}
	}

	public virtual bool CanSaveImage
	{
		get
		{
			return false;
		}
	}

	public virtual bool CanChooseImageFormat
	{
		get
		{
			return false;
		}
	}

	public virtual bool IsImageSeparateFile
	{
		get
		{
			return false;
		}
	}

	public virtual bool HasMultipleImageFiles
	{
		get
		{
			return this.IsImageSeparateFile;
		}
	}

	public virtual bool CanCopyToClipboard
	{
		get
		{
			return false;
		}
	}

	public virtual int OptionsTab
	{
		get
		{
			return -1;
		}
	}

	public virtual bool Open(IWin32Window owner, bool fClipboard)
	{
		Logging.Assert(this.MainForm != null, "MainForm");
		this.Step = 1;
		return true;
	}

	/// <summary>
	/// If the abstract Write throws, the finally still disposes the image, but Step is not
	/// advanced.
	/// </summary>
	public void Write(CaptureItem item)
	{
		Image image = null;
		try {
			if (this.CanSaveImage && this.SaveImage) {
				Logging.Assert(this.CaptureOptions != null, "CaptureOptions");
				image = item.CreateImage(this.CaptureOptions);
			}
			// ResizeImage may dispose the original and return a new bitmap or null, so reassigning
			// keeps the finally disposing the current object.
			image = this.ResizeImage(image);
			this.Write(item.Text, image);
		} finally {
			if (image != null) {
				image.Dispose();
			}
		}
		this.Step++;
	}

	public virtual void Close()
	{
		// Clipboard mode leaves FileName null, so nothing is opened.
		if (FileName != null && ShowAfterClose) {
			Show(FileName);
		}
		Dispose();
	}

	public virtual void Dispose()
	{
	}

	protected void Show(string path)
	{
		Logging.Assert(path != null, "path");
		try {
			Process.Start(path);
		} catch (Exception e) {
			// Failures to launch are reported to the user rather than thrown.
			this.MainForm.ShowError("CannotOpenFile", e);
		}
	}

	private ImageCodecInfo _ImageCodecInfo;
	public ImageCodecInfo ImageCodecInfo
	{
		get
		{
			return _ImageCodecInfo;
		}
		set
		{
			_ImageCodecInfo = value;
			this.ImageExtension =
				(_ImageCodecInfo != null) ? GetImageExtension(_ImageCodecInfo) : null;
		}
	}

	/// <summary>
	/// Keeps the first pattern and drops its wildcard, e.g. "*.JPG;*.JPEG" becomes "*.JPG" and then
	/// ".JPG".
	/// </summary>
	private static string GetImageExtension(ImageCodecInfo codec)
	{
		Logging.ValidateArgumentIsNotNull(codec, "codec");
		var ext = codec.FilenameExtension;
		int i = ext.IndexOf(';');
		if (i >= 0) {
			ext = ext.Substring(0, i);
		}
		if (ext[0] == '*') {
			ext = ext.Substring(1);
		}
		return ext;
	}

	/// <summary>
	/// A null format disables image saving. Otherwise {0} is replaced by the document title, e.g.
	/// "{0}.files" with FileName C:\docs\guide.html gives ImageSubDir "guide.files" under C:\docs.
	/// With fClear, only the files directly inside an existing directory are deleted.
	/// </summary>
	public void SetImageSubDirFormat(string format, bool fClear)
	{
		Logging.Assert(this.IsImageSeparateFile, "IsImageSeparateFile");
		if (format == null) {
			this.ImageDir = this.ImageSubDir = null;
			this.SaveImage = false;
			return;
		}

		Logging.Assert(this.FileName != null, "FileName");
		var dir = Path.GetDirectoryName(this.FileName);
		var fileName = Path.GetFileName(this.FileName);
		var title = Path.GetFileNameWithoutExtension(fileName);
		this.ImageSubDir = string.Format(format, title);
		this.ImageDir = Path.Combine(dir, this.ImageSubDir);
		this.SaveImage = true;
		if (!Directory.Exists(this.ImageDir)) {
			Directory.CreateDirectory(this.ImageDir);
		} else if (fClear) {
			DirectoryInfo d = new DirectoryInfo(this.ImageDir);			
			foreach (FileInfo fi in d.GetFiles()) {
				fi.Delete();
			}
		}
	}

	/// <summary>
	/// Returns false on Cancel and leaves FileName unchanged.
	/// </summary>
	protected bool ShowSaveFileDialog(IWin32Window owner, string filter)
	{
		using (var od = new SaveFileDialog()) {
			od.Filter = filter;
			if (od.ShowDialog(owner) == DialogResult.Cancel) {
				return false;
			}
			this.FileName = od.FileName;
		}
		return true;
	}

	protected bool ShowSaveFileDialog(IWin32Window owner)
	{
		ImageCodecInfo codec = this.ImageCodecInfo;
		Logging.Assert(codec != null, "codec");
		return this.ShowSaveFileDialog(
			owner,
			Resources.GetString("FileFilterImageName") + " (" +
			codec.FilenameExtension + ")|" +
			codec.FilenameExtension);
	}


	/// <summary>
	/// Settings.GetResizedImageSize treats ResizeImage as a percentage when positive and a target
	/// width when negative, e.g. 50 turns 800x600 into 400x300, and -640 turns it into 640x480. An
	/// empty size means no change.
	/// </summary>
	private Image ResizeImage(Image img)
	{
		if (img == null) {
			return null;
		}

		if (this.ResizeImageByProperty) {
			return img;
		}

		var size = Settings.GetResizedImageSize(img);
		if (size.IsEmpty) {
			return img;
		}
		// A tiny percentage can round the width to zero, e.g. 1% of 50 px, so the image is
		// dropped.
		if (size.Width <= 0 || size.Height <= 0) {
			img.Dispose();
			return null;
		}

		var resizedImage = new Bitmap(img, size);
		img.Dispose();
		return resizedImage;
	}

	/// <summary>
	/// Returns the bare file name, relative to ImageDir. Under the Increment numbering rule,
	/// Settings ignores Step and uses its persisted ImageNumber instead.
	/// </summary>
	protected string Save(Image img)
	{
		if (img == null) {
			return null;
		}
		Logging.Assert(this.ImageExtension != null, "ImageExtension");
		Logging.Assert(this.Step > 0, "Step={0}", this.Step);
		Logging.Assert(this.MainForm != null, "MainForm");
		string fileName = this.Settings.GetImageFileName(this.Step, this.ImageExtension);
		Logging.Assert(this.ImageDir != null, "ImageDir");
		this.Save(img, Path.Combine(this.ImageDir, fileName));
		return fileName;
	}

	protected string SaveAsTemporary(Image img)
	{
		Logging.Assert(img != null, "img");
		if (img == null) {
			return null;
		}
		// GetTempFileName creates an empty .tmp file, which the save then overwrites.
		var path = Path.GetTempFileName();
		this.Save(img, path);
		return path;
	}

	protected void Save(Image img, string path)
	{
		Logging.Assert(this.ImageCodecInfo != null, "ImageCodecInfo");
		// Non-indexed BMP images in any format other than 24bpp RGB are redrawn into a 24bpp
		// bitmap before saving. Indexed BMPs are saved unchanged.
		if (this.Settings.ForcePhotoshopCompatible &&
			this.ImageCodecInfo.MimeType == "image/bmp" &&
			((img.PixelFormat & PixelFormat.Indexed) == 0)) {
			switch (img.PixelFormat) {
				case PixelFormat.Format24bppRgb:
					break;
				default:
					using (var img2 = new Bitmap(img.Width, img.Height, PixelFormat.Format24bppRgb)) {
						using (Graphics g = Graphics.FromImage(img2)) {
							g.DrawImage(img, 0, 0);
						}
						img2.Save(path, this.ImageCodecInfo, null);
					}
					return;
			}
		}
		img.Save(path, this.ImageCodecInfo, null);
	}

	#region Template file handling

	public static string TemplateDirectory
	{
		get
		{
			return GetTemplateDirectory(TextGenerator.Current.CultureInfo);
		}
	}

	private static string GetTemplateDirectory(CultureInfo culture)
	{
		Logging.ValidateArgumentIsNotNull(culture, "culture");
		// Tries the subdirectories in order and falls back to the root, e.g. for fr-FR it tries
		// "fr-FR", then the LCID in decimal, then "fr", then "en".
		return FindSubDirectory(
			TemplateRootDirectory,
			culture.Name,
			culture.LCID.ToString(),
			culture.TwoLetterISOLanguageName,
			"en");
	}

	private static string FindSubDirectory(string root, params string[] names)
	{
		foreach (var name in names) {
			var sd = Path.Combine(root, name);
			if (Directory.Exists(sd)) {
				Logging.Verbose("Language subdirectory={0}", sd);
				return sd;
			}
		}
		Logging.Verbose("Language subdirectory not found");
		return root;
	}

	private static string TemplateRootDirectory
	{
		get
		{
			var appd = Application.StartupPath;
			var tpld = Path.Combine(appd, "Templates");
			// Falls back to a Templates folder two levels above the executable. If neither exists,
			// the missing path is returned anyway.
			if (!Directory.Exists(tpld)) {
				// For debugging mode
				DirectoryInfo tplDir = new DirectoryInfo(Path.Combine(appd, @"..\..\Templates"));

				if (tplDir.Exists) {
					tpld = tplDir.FullName;
				}
			}
			return tpld;
		}
	}

	/// <summary>
	/// Compares case-insensitively after ensuring dir ends in a separator, so a path inside the
	/// template folder becomes relative and any other path is returned unchanged.
	/// </summary>
	public static string StripTemplateDirectory(string path)
	{
		string dir = TemplateDirectory;
		var n = dir.Length;
		if (dir[n - 1] != Path.DirectorySeparatorChar &&
			dir[n - 1] != Path.AltDirectorySeparatorChar) {
			dir += Path.DirectorySeparatorChar;
			n++;
		}
		if (string.Compare(dir, 0, path, 0, n, true) == 0) {
			return path.Substring(n);
		}
		return path;
	}

	/// <summary>
	/// A blank or whitespace path selects the first existing default. A rooted path must exist as
	/// given. A relative path is tried under the template directory, then by file name alone. Any
	/// miss throws FileNotFoundException.
	/// </summary>
	protected string FindTemplate(string path, params string[] defaultTemplates)
	{
		if (path != null) {
			path = path.Trim();
			if (path.Length == 0) {
				path = null;
			}
		}
		if (path == null) {
			return this.FindDefaultTemplate(defaultTemplates);
		}

		if (Path.IsPathRooted(path)) {
			if (File.Exists(path)) {
				return path;
			}
		} else {
			string dir = TemplateDirectory;
			string test = Path.Combine(dir, path);
			if (File.Exists(test)) {
				return test;
			}

			test = Path.Combine(dir, Path.GetFileName(path));
			if (File.Exists(test)) {
				return test;
			}
		}
		throw new FileNotFoundException();
	}

	private string FindDefaultTemplate(params string[] defaultTemplates)
	{
		var dir = TemplateDirectory;
		foreach (string defaultTemplate in defaultTemplates) {
			var path = Path.Combine(dir, defaultTemplate);
			if (File.Exists(path)) {
				return path;
			}
		}
		throw new FileNotFoundException();
	}

	#endregion
}
