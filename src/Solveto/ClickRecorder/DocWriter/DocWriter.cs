/*
 * Base for writers that turn capture items into an output document, with shared image, output-file
 * and template handling. A caller calls Open once, then Write for each capture item, then Close,
 * which may open the finished file and then disposes. Write renders and resizes the item's image
 * when the subclass can save images, passes it to the subclass's inner Write, disposes it and
 * advances Step, which numbers the image files that Save names. Setting ImageCodecInfo fixes the
 * extension and the transparency support those saves use.
 */
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

using Solveto.Properties;

namespace Solveto.ClickRecorder.DocWriter
{
    using System.Drawing.Imaging;

    public abstract class DocWriter : IDisposable
    {
        /// <summary>
        /// ShowAfterClose makes Close open FileName with its associated program, and does nothing
        /// while FileName is null.
        /// </summary>
        public bool SingleMode, ShowAfterClose;
        /// <summary>
        /// Null in clipboard mode; SetImageSubDirFormat derives the image directories from it.
        /// </summary>
        public string FileName;

        /// <summary>
        /// When true, ResizeImage skips the size from Settings and returns the rendered image
        /// unchanged.
        /// </summary>
        protected bool ResizeImageByProperty;

        /// <summary>
        /// Cleared by SetImageSubDirFormat with a null format, which stops Write rendering images
        /// even when the subclass can save them.
        /// </summary>
        public bool SaveImage = true;

        /// <summary>
        /// One-based item counter: Open resets it to 1, each Write increments it, and Save uses it
        /// to name image files.
        /// </summary>
        public int Step = 1;

        protected DocWriter()
        {
        }

        #region Misc

        public abstract string Id{ get; }

        public MainForm MainForm
        {
            get
            {
                MainForm f = MainForm.Current;
                Logging.Assert(f != null, "MainForm.Current");
                return f;
            }
        }

        /// <summary>
        /// ImageExtension is derived from the codec by the ImageCodecInfo setter and is null while
        /// no codec is set.
        /// </summary>
        private ImageCodecInfo _ImageCodecInfo;
        private string ImageExtension;

        /// <summary>
        /// ImageSubDir is the folder name relative to FileName's directory and ImageDir its full
        /// path; both stay null until a format is set.
        /// </summary>
        protected string ImageDir, ImageSubDir;

        #endregion Misc

        #region Properties

        internal Settings Settings
        {
            get { return MainForm.Settings; }
        }

        public CaptureOptions CaptureOptions
        {
            get { return MainForm.CaptureOptions; }
        }

        public virtual bool CanSaveImage
        {
            get { return false; }
        }

        public virtual bool CanChooseImageFormat
        {
            get { return false; }
        }

        public virtual bool IsImageSeparateFile
        {
            get { return false; }
        }

        public virtual bool HasMultipleImageFiles
        {
            get { return IsImageSeparateFile; }
        }

        public virtual bool CanCopyToClipboard
        {
            get { return false; }
        }

        public virtual int OptionsTab
        {
            get { return -1; }
        }

        #endregion Properties

        #region Writer virtuals

        /// <summary>
        /// Open is called once before everything else.  SingleMode and OutputFilename can both be set
        /// If the rtn is false, the writer is aborted before anything is added.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="fClipboard"></param>
        /// <returns></returns>
        public virtual bool Open(IWin32Window owner, bool fClipboard)
        {
            Logging.Assert(MainForm != null, "MainForm");
            Step = 1;
            return true;
        }

        /// <summary>
        /// The background is transparent only when that setting is on and the codec is PNG,
        /// otherwise the configured color. The inner Write receives null when no image is rendered
        /// or resizing drops it. The image is disposed even if the inner Write throws, but
        /// SwapOutImages and the Step increment run only on success.
        /// </summary>
        public void Write(CaptureItem item)
        {
            Image img = null;
            try
            {
                if (CanSaveImage && SaveImage)
                {
                    Logging.Assert(CaptureOptions != null, "CaptureOptions");
                    Settings props = Settings.Default;
                    Color backgroundColor = props.IsImageBackgroundTransparent && IsTransparencySupported ?
                        Color.Transparent : props.ImageBackgroundColor;
                    img = item.CreateImage(backgroundColor, CaptureItem.RenderOptions.None);
                }

                // ResizeImage may dispose img and return a replacement or null, so the variable is
                // reassigned for the finally block to dispose the right image.
                img = ResizeImage(img);

                Write(item, img);
            }
            finally
            {
                if (img != null) img.Dispose();
            }
            item.SwapOutImages();

            Step++;
        }

        /// <summary>
        /// Close the file
        /// </summary>
        public virtual void Close()
        {
            // Show runs before Dispose, so overrides that close their output first, as
            // DocStreamWriter does, hand over a finished file.
            if (FileName != null && ShowAfterClose) Show(FileName);
            Dispose();
        }

        public virtual void Dispose()
        {
        }

        #endregion Writer virtuals

        #region Inner Writer virtual

        abstract protected void Write(CaptureItem item, Image img);

        #endregion Inner Writer virtual

        #region Open and Close be aware

        /// <summary>
        /// A failure to start the program is reported through the main form rather than thrown.
        /// </summary>
        protected void Show(string path)
        {
            Logging.Assert(path != null, "path");
            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                MainForm.ShowErrorText(Resources.CannotOpenFile, ex);
            }
        }

        #endregion Open and close be aware

        #region Image Coder/Extension stuff

        public ImageCodecInfo ImageCodecInfo
        {
            get { return _ImageCodecInfo; }
            set
            {
                _ImageCodecInfo = value;
                ImageExtension = _ImageCodecInfo != null ? GetImageExtension(_ImageCodecInfo) : null;
            }
        }

        /// <summary>
        /// Only PNG counts as supporting transparency; with no codec it logs a failure and returns
        /// false.
        /// </summary>
        public bool IsTransparencySupported
        {
            get
            {
                ImageCodecInfo codec = ImageCodecInfo;
                if (codec == null)
                {
                    Logging.Fail("ImageCodecInfo");
                    return false;
                }
                else if (codec.MimeType == "image/png")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Takes the first pattern of the codec's extension list and drops a leading asterisk, e.g.
        /// "*.JPG;*.JPEG;*.JPE;*.JFIF" gives ".JPG".
        /// </summary>
        static private string GetImageExtension(ImageCodecInfo codec)
        {
            Logging.ValidateArgumentIsNotNull(codec, "codec");
            string s = codec.FilenameExtension;
            int i = s.IndexOf(';');
            if (i >= 0) s = s.Substring(0, i);
            if (s[0] == '*') s = s.Substring(1);
            return s;
        }

        #endregion Image Coder/Extension stuff

        /// <summary>
        /// The format gets the output name without extension as {0}: format "{0}_files" with
        /// FileName out\doc.html gives ImageSubDir doc_files and ImageDir out\doc_files. A null
        /// format turns image saving off. An existing directory is emptied of its files only when
        /// fClear is set; subdirectories stay.
        /// </summary>
        public void SetImageSubDirFormat(string format, bool fClear)
        {
            Logging.Assert(IsImageSeparateFile, "IsImageSeparateFile");
            if (format == null)
            {
                ImageDir = ImageSubDir = null;
                SaveImage = false;
                return;
            }
            Logging.Assert(FileName != null, "FileName");


            // based on filename, if the output filename was set
            string dir = Path.GetDirectoryName(FileName);
            string name = Path.GetFileName(FileName);
            string nameWithout = Path.GetFileNameWithoutExtension(name);
            ImageSubDir = string.Format(format, nameWithout);
            ImageDir = Path.Combine(dir, ImageSubDir);

            SaveImage = true;
            if (!Directory.Exists(ImageDir))
                // create new dir
                Directory.CreateDirectory(ImageDir);
            else if (fClear)
            {
                // clear dir
                DirectoryInfo d = new DirectoryInfo(ImageDir);
                foreach (FileInfo fi in d.GetFiles())
                    fi.Delete();
            }
        }

        #region Output Filename stuff

        /// <summary>
        /// FileName is set only when the dialog is not cancelled; cancel returns false.
        /// </summary>
        protected bool ShowSaveFileDialog(IWin32Window owner, string filter)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = filter;
                if (dlg.ShowDialog(owner) == DialogResult.Cancel) return false;
                FileName = dlg.FileName;
            }
            return true;
        }

        protected bool ShowSaveFileDialog(IWin32Window owner)
        {
            ImageCodecInfo codec = ImageCodecInfo;
            Logging.Assert(codec != null, "codec");
            return ShowSaveFileDialog(owner, Resources.FileFilterImageName + " (" +
                codec.FilenameExtension + ")|" + codec.FilenameExtension);
        }

        #endregion Output Filename stuff

        #region Image Save stuff

        /// <summary>
        /// Settings decides the size: an empty size keeps the image, a non-positive side drops it,
        /// and any other size gives a resized copy. Whenever something other than the input is
        /// returned, the input has been disposed, so callers use only the returned value.
        /// </summary>
        private Image ResizeImage(Image img)
        {
            if (img == null) return null;
            if (ResizeImageByProperty) return img;

            Size size = Settings.GetResizedImageSize(img);
            if (size.IsEmpty) return img; // no resize

            if (size.Width <= 0 || size.Height <= 0)
            {
                img.Dispose();
                return null;
            }
            Image newimg = new Bitmap(img, size);
            img.Dispose();
            return newimg;
        }

        /// <summary>
        /// Names the file from Step and the codec's extension via Settings, saves it under ImageDir
        /// and returns the name relative to ImageDir, or null for no image.
        /// </summary>
        protected string Save(Image img)
        {
            if (img == null) return null;
            Logging.Assert(ImageExtension != null, "ImageExtension");
            Logging.Assert(Step > 0, "Step={0}", Step);
            Logging.Assert(MainForm != null, "MainForm");

            string fn = Settings.GetImageFileName(Step, ImageExtension);

            Logging.Assert(ImageDir != null, "ImageDir");
            Save(img, Path.Combine(ImageDir, fn));
            return fn;
        }

        /// <summary>
        /// Returns the full path of a new temporary file; nothing here deletes it.
        /// </summary>
        protected string SaveAsTemporary(Image img)
        {
            Logging.Assert(img != null, "img");
            if (img == null) return null;

            string path = Path.GetTempFileName();
            Logging.Verbose("Saving to temporary file: " + path, "DocWriter.SaveImage");
            Save(img, path);
            return path;
        }

        /// <summary>
        /// With Photoshop compatibility on and the BMP codec, indexed images are saved as they are
        /// and any format but 24bpp RGB is redrawn onto a 24bpp bitmap first; 24bpp images fall
        /// through to the plain save.
        /// </summary>
        protected void Save(Image img, string path)
        {
            Logging.Assert(ImageCodecInfo != null, "ImageCodecInfo");
            // workaround for the photoshop problem with indexed palettes
            if (Settings.ForcePhotoshopCompatible && ImageCodecInfo.MimeType == "image/bmp")
            {
                Logging.Verbose("PixelFormat=" + img.PixelFormat.ToString(), "DocWriter.SaveImage");
                if ((img.PixelFormat & PixelFormat.Indexed) != 0)
                {
                    Logging.Verbose("IsIndexed, skipping conversion", "DocWriter.SaveImage");
                    img.Save(path, ImageCodecInfo, null);
                    return;
                }
                else
                    switch (img.PixelFormat)
                    {
                        case PixelFormat.Format24bppRgb:
                            break;

                        default:
                            Logging.Verbose("Converting to 24bpp", "DocWriter.SaveImage");
                            using (Bitmap newimg = new Bitmap(img.Width, img.Height, PixelFormat.Format24bppRgb))
                            {
                                using (Graphics g = Graphics.FromImage(newimg))
                                {
                                    g.DrawImage(img, 0, 0);
                                }
                                newimg.Save(path, ImageCodecInfo, null);
                            }
                            return;
                    }
            }

            // standard, just save the image
            img.Save(path, ImageCodecInfo, null);
        }

        #endregion Image Save stuff (helper)

        #region Template Directory stuff

        public static string TemplateDirectory
        {
            get
            {
                // Get localized directory name for templates
                System.Globalization.CultureInfo culture = TextSettings.CultureInfo ??
                    System.Globalization.CultureInfo.CurrentUICulture;
                return GetTemplateDirectory(culture);
            }
        }

        /// <summary>
        /// Tries subfolders in order: full culture name, LCID, two-letter language, then "en"; for
        /// de-AT that is de-AT, 3079, de, en. If none exists the root is used.
        /// </summary>
        static private string GetTemplateDirectory(System.Globalization.CultureInfo culture)
        {
            Logging.ValidateArgumentIsNotNull(culture, "culture");
            return FindSubDirectory(TemplateRootDirectory,
                culture.Name, culture.LCID.ToString(), culture.TwoLetterISOLanguageName, "en");
        }

        static private string FindSubDirectory(string root, params string[] names)
        {
            foreach (string name in names)
            {
                string dir = Path.Combine(root, name);
                if (Directory.Exists(dir))
                {
                    Logging.Verbose("Language subdirectory={0}", dir);
                    return dir;
                }
            }
            Logging.Verbose("Language subdirectory not found");
            return root;
        }

        /// <summary>
        /// Prefers Templates beside the executable, else a Templates folder two levels up; if
        /// neither exists the first path is returned anyway.
        /// </summary>
        static private string TemplateRootDirectory
        {
            get
            {
                string startupPath = Application.StartupPath;
                string path = Path.Combine(startupPath, "Templates");
                if (!Directory.Exists(path))
                {
                    // try Development directory
                    DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(startupPath,
                        "..\\..\\Templates"));
                    if (dirInfo.Exists) path = dirInfo.FullName;
                }
                return path;
            }
        }

        /// <summary>
        /// The prefix gets a trailing separator so that "en" cannot match "en2"; the comparison
        /// ignores case, and paths outside the directory come back unchanged.
        /// </summary>
        public static string StripTemplateDirectory(string path)
        {
            string dir = TemplateDirectory;
            int nDirLen = dir.Length;
            if (dir[nDirLen - 1] != Path.DirectorySeparatorChar &&
                dir[nDirLen - 1] != Path.AltDirectorySeparatorChar)
            {
                dir += Path.DirectorySeparatorChar;
                ++nDirLen;
            }

            if (string.Compare(dir, 0, path, 0, nDirLen, true) == 0)
                return path.Substring(nDirLen);
            else
                return path;
        }

        /// <summary>
        /// A null or blank path falls back to the first existing default template. A rooted path
        /// must exist as given; a relative one is tried under the template directory, then by file
        /// name alone. FileNotFoundException is thrown when nothing matches.
        /// </summary>
        protected string FindTemplate(string path, params string[] defaultTemplates)
        {
            if (path != null)
            {
                path = path.Trim();
                if (path.Length == 0) path = null;
            }
            if (path == null) return FindDefaultTemplate(defaultTemplates);

            if (Path.IsPathRooted(path))
            {
                // always absolute
                if (File.Exists(path))
                    return path;
            }
            else
            {
                string dir = TemplateDirectory;

                // try relative path first
                string file = Path.Combine(dir, path);
                if (File.Exists(file)) return file;

                // try name only
                file = Path.Combine(dir, Path.GetFileName(path));
                if (File.Exists(file)) return file;
            }

            throw new FileNotFoundException();
        }

        private string FindDefaultTemplate(params string[] defaultTemplates)
        {
            string dir = TemplateDirectory;
            foreach (string path in defaultTemplates)
            {
                string file = Path.Combine(dir, path);
                if (File.Exists(file)) return file;
            }
            throw new FileNotFoundException();
        }

        #endregion
    }
}
