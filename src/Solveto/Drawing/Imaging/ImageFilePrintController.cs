/*
 * Redirects printing into image files, one per page: the print system calls OnStartPrint, then
 * OnStartPage and OnEndPage for each page, then OnEndPrint. OnStartPage derives the page's file
 * name and returns a Graphics that draws either into a metafile created straight on that file or
 * into an in-memory bitmap sized to the page bounds. OnEndPage disposes that Graphics and saves a
 * bitmap with the chosen encoder, while a metafile is only disposed because it was writing to its
 * file all along. The _Image and _Graphics fields hold the current page between those two calls
 * and are expected to be null outside a page.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using Solveto.Properties;



namespace Solveto.Drawing.Imaging
{
    public class ImageFilePrintController : PrintController, IDisposable
    {
        public ImageFilePrintController(
              string fileName)
            : this(fileName, null, null)
        {
        }

        /// <summary>
        /// When no encoder is given one is looked up from the file extension; if none is found the
        /// encoder stays null and pages are written as metafiles.
        /// </summary>
        public ImageFilePrintController(
                string fileName,
                ImageCodecInfo encoder,
                EncoderParameters encoderParameters)
        {
            Logging.ValidateArgumentIsNotNullNorEmpty(fileName, "fileName");
            _FileName = fileName;
            if (encoder == null)
            {
                encoder = ImageUtilities.FindImageEncoderFromExtension(Path.GetExtension(fileName));
            }
            _ImageEncoder = encoder;
            _ImageEncoderParameters = encoderParameters;
        }

        #region IDisposable Members

        /// <summary>
        /// Discards any page still open without saving it.
        /// </summary>
        public void Dispose()
        {
            DisposeGraphics(save: false);
        }

        #endregion

        #region PrintController Members

        public override void OnStartPrint(PrintDocument document, PrintEventArgs e)
        {
            Logging.Verbose("ImageFilePrintController.OnStartPrint");
            base.OnStartPrint(document, e);
            // Resets the counter so a reused controller numbers pages from 1 again.
            _PageIndex = 0;
            _File      = null;
        }

        public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
        {
            // Page numbers are 1-based; the counter is incremented before the name is built.
            ++_PageIndex;
            Logging.Verbose("ImageFilePrintController.OnStartPage({0})", _PageIndex);
            
            GenerateFileName();
            return CreateGraphics(document, e);
        }        

        public override void OnEndPage(PrintDocument document, PrintPageEventArgs e)
        {
            Logging.Verbose("ImageFilePrintController.OnEndPage({0})", _PageIndex);
            base.OnEndPage(document, e);
            DisposeGraphics(save: true);
        }

        public override void OnEndPrint(PrintDocument document, PrintEventArgs e)
        {
            Logging.Verbose("ImageFilePrintController.OnEndPrint({0})", _PageIndex);
            base.OnEndPrint(document, e);
            
            Logging.Assert(_Image    == null, "Image exists");
            Logging.Assert(_Graphics == null, "Graphics exists");
            
            DisposeGraphics(save: false);
        }

        #endregion
        #region Private members

        private int    _PageIndex;
        private string _FileName;
        private FileInfo _File;
        private Image _Image;
        private Graphics _Graphics;
        private ImageCodecInfo _ImageEncoder;
        private EncoderParameters _ImageEncoderParameters;

        /// <summary>
        /// The first page uses the name as given; from page 2 on, a name without a {0 placeholder
        /// gets -{0} inserted before the extension, and the stored pattern is updated so later
        /// pages reuse it. For example report.png gives report.png, report-2.png, report-3.png, and
        /// scan{0}.png gives scan1.png, scan2.png. Because string.Format runs on every page, braces
        /// in the name must form a valid format string.
        /// </summary>
        private void GenerateFileName()
        {
            string fileName  = _FileName;
            int    pageIndex = _PageIndex;

            if (pageIndex > 1)
            {
                string nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
                if (!nameWithoutExtension.Contains("{0"))
                {
                    nameWithoutExtension = nameWithoutExtension + "-{0}" + Path.GetExtension(fileName);
                    fileName = Path.Combine(Path.GetDirectoryName(fileName), nameWithoutExtension);
                    _FileName = fileName;
                }
            }

            fileName = string.Format(fileName, pageIndex);
            Logging.Verbose("GenerateFileName: Page {0} - fileName={1}", pageIndex, fileName);
            _File = new FileInfo(fileName);
        }

        /// <summary>
        /// True when there is no encoder or the encoder's format is EMF or WMF.
        /// </summary>
        public bool IsMetafile
        {
            get
            {
                ImageCodecInfo encoder = _ImageEncoder;
                if (encoder == null)
                {
                    return true;
                }
                Guid format = encoder.FormatID;
                return format == ImageFormat.Emf.Guid || format == ImageFormat.Wmf.Guid;
            }
        }

        /// <summary>
        /// The asserts expect the previous page to be closed; the DisposeGraphics call still clears
        /// any leftover without saving it.
        /// </summary>
        private Graphics CreateGraphics(PrintDocument document, PrintPageEventArgs e)
        {
            Logging.Assert(_Image == null, "Image exists");
            Logging.Assert(_Graphics == null, "Graphics exists");
                
            DisposeGraphics(save: false);            

            try
            {
                if (IsMetafile)
                {
                    // A metafile needs a reference device context; the printer's measurement
                    // graphics supplies it so the metafile is tied to the printer rather than the
                    // screen.
                    using (Graphics measurement = CreateMeasurementGraphics(document, e.PageSettings))
                    {
                        IntPtr hdc = measurement.GetHdc();
                        try
                        {
                            string fileName = _File.FullName;
                            Logging.Verbose("Creating Metafile {0}", fileName);
                            _Image = new Metafile(fileName, hdc, EmfType.EmfPlusDual);
                        }
                        finally
                        {
                            // The HDC must be released before the measurement Graphics is disposed
                            // or used again.
                            measurement.ReleaseHdc(hdc);
                        }
                    }
                }
                else
                {
                    // Bounds are in hundredths of an inch and are used directly as pixel counts,
                    // so an 850 by 1100 page gives an 850 by 1100 bitmap.
                    Size size = e.PageSettings.Bounds.Size;
                    _Image = new Bitmap(size.Width, size.Height);
                }

                _Graphics = Graphics.FromImage(_Image);
                Logging.Assert(_Graphics != null, "Graphics does not exists");
                return _Graphics;
            }
            catch
            {
                // Releases a partly created image before rethrowing, leaving both fields null.
                DisposeGraphics(save: false);
                throw;
            }
        }

        private Graphics CreateMeasurementGraphics(PrintDocument document, PageSettings pgs)
        {
            return document.PrinterSettings.CreateMeasurementGraphics(pgs);
        }

        /// <summary>
        /// Graphics is disposed before the image so drawing is finished before saving; only bitmaps
        /// are saved, since a metafile's content already went to its file. A second call does
        /// nothing because each field is nulled after disposal.
        /// </summary>
        private void DisposeGraphics(bool save)
        {
            Graphics graphics = _Graphics;
            if (graphics != null)
            {
                graphics.Dispose();
                _Graphics = null;
            }

            Image image = _Image;
            if (image != null)
            {
                if (save && !(image is Metafile))
                {
                    Logging.Assert(_File != null, "File");
                    string fileName = _File.FullName;
                    Logging.Verbose("Saving image to {0} ({1})", fileName, _ImageEncoder.CodecName);
                    image.Save(fileName, _ImageEncoder, _ImageEncoderParameters);
                }

                image.Dispose();
                _Image = null;
            }
        }
        #endregion

    }
}
