/*
 * Keeps screen images as numbered PNG parts named like "/N.png" inside a package that a subclass
 * supplies through GetPackage. A running maximum index drives naming: FixupImagesAfterLoad raises
 * it from images already in the file and attaches them to this storage, AddImage writes one image
 * under the next index, and SaveImages reconciles a whole image list with the package's parts.
 * LoadImage reads a part back into a bitmap. The PNG encoder is cached in a static field shared by
 * all instances after a successful lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Solveto.Drawing;

namespace Solveto.ClickRecorder
{
    public abstract class PackageImageStorageBase : IImageStorage
    {
        const string ImageFileExtension = ".png";
        const string ImagePathFormat = "/{0}.png";

        static ImageCodecInfo _ImageCodec;

        /// <summary>
        /// Highest image index known to be in use; new images are numbered from the value after it.
        /// </summary>
        int _MaxImageIndex;

        public abstract Package GetPackage(FileAccess access);


        static ImageCodecInfo ImageCodec
        {
            get
            {
                // Reads the cache once into a local; a null result from the lookup is not cached,
                // so the lookup runs again on the next call.
                var codec = _ImageCodec;
                if (codec == null)
                {
                    codec = ImageHelper.FindImageEncoderFromExtension(ImageFileExtension);
                    _ImageCodec = codec;
                }
                return codec;
            }
        }


        internal void FixupImagesAfterLoad(IEnumerable<ScreenImage> images)
        {
            // Images handed here must not have a storage yet; each is attached without a new
            // index, keeping its FileIndex. For loaded indexes 3, 7, 5 and a starting maximum of
            // 0, the maximum becomes 7.
            int iimgMaxFile = _MaxImageIndex;
            foreach (ScreenImage img in images)
            {
                int index = img.FileIndex;
                Logging.Assert(img.Storage == null, "Storage");
                img.SetStorage(this);
                if (index >= iimgMaxFile)
                {
                    iimgMaxFile = index;
                }
            }
            _MaxImageIndex = iimgMaxFile;
        }


        public void RemoveFile(int index)
        {
            Package pkg = GetPackage(FileAccess.ReadWrite);
            Logging.Assert(pkg != null, "RemoveFile");
            string relpath = string.Format(ImagePathFormat, index);
            Uri relative = new Uri(relpath, UriKind.Relative);
            Logging.Verbose("{0}.RemoveFile(<{1}>)", this, relative);
            pkg.DeletePart(relative);
        }


        public System.Drawing.Bitmap LoadImage(int index)
        {
            Package pkg = GetPackage(FileAccess.Read);
            Logging.Assert(pkg != null, "OpenFile");
            string relpath = string.Format(ImagePathFormat, index);
            Uri relative = new Uri(relpath, UriKind.Relative);
            Logging.Verbose("CaptureDocument.LoadImage(<{0}>)", relative);
            // Checks PartExists first because Package.GetPart throws for a missing part; a missing
            // image is logged and yields null instead.
            PackagePart part = pkg.PartExists(relative) ? pkg.GetPart(relative) : null;
            if (part == null)
            {
                Logging.Fail("CaptureDocument.LoadImage(<{0}>): File not found", relpath);
                return null;
            }
            using (Stream stm = part.GetStream(FileMode.Open, FileAccess.Read))
            {
                // the bitmap keeps reading its stream, so it gets a copy that stays open after the part's stream is closed
                var mem = new MemoryStream();
                stm.CopyTo(mem);
                return new System.Drawing.Bitmap(mem);
            }
        }


        void SaveImage(ScreenImage image, int index)
        {
            Package pkg = GetPackage(FileAccess.ReadWrite);
            Logging.Assert(pkg != null, "SaveImage");
            string relpath = string.Format(ImagePathFormat, index);
            Uri relative = new Uri(relpath, UriKind.Relative);
            ImageCodecInfo codec = ImageCodec;
            Logging.Verbose("{0}.SaveImage(<{1}>)", this, relative);
            // The content type is the codec's MIME type, which starts with "image/", the marker
            // SaveImages uses to recognise image parts. CreatePart throws if the part already
            // exists, so the index must be unused.
            PackagePart part = pkg.CreatePart(relative, codec.MimeType);
            using (Stream stm = part.GetStream(FileMode.Create, FileAccess.ReadWrite))
            {
                image.Bitmap.Save(stm, codec, null);
            }
            // Recording this storage and index lets a later SaveImages recognise the image as
            // already written.
            image.SetStorage(this, index);
        }


        void RemoveImage(int index)
        {
            string relpath = string.Format(ImagePathFormat, index);
            var uri = new Uri(relpath, UriKind.Relative);
            var pkg = GetPackage(FileAccess.ReadWrite);
            Logging.Assert(pkg != null, "SaveImage");
            Logging.Verbose("{0}.RemoveImage(<{1}>)", this, uri);
            pkg.DeletePart(uri);
        }


        public int AddImage(ScreenImage image)
        {
            Logging.ValidateArgumentIsNotNull(image);
            // Pre-increment: with a maximum of 7 the new image is saved as "/8.png".
            int index = ++_MaxImageIndex;
            SaveImage(image, index);
            return index;
        }


        /// <summary>
        /// Collects the numbers of all image parts as removal candidates, keeps parts that a listed
        /// image owned by this storage still claims, writes every other listed image under a fresh
        /// index, and finally deletes the unclaimed parts.
        /// </summary>
        public void SaveImages(IEnumerable<ScreenImage> images, ProgressChangedEventHandler progress)
        {
            var pkg = GetPackage(FileAccess.ReadWrite);
            Logging.Assert(pkg != null, "SaveImages");
            HashSet<int> removed = new HashSet<int>();
            int iimgMax = 0;
            foreach (var part in pkg.GetParts())
            {
                string contentType = part.ContentType;
                var uri = part.Uri;
                Logging.Verbose("{0}.SaveImages: {1} {2}", this, uri, contentType);
                if (contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                {
                    // A part "/12.png" gives the name "12"; image parts with non-numeric names are
                    // logged and left untouched.
                    string name = Path.GetFileNameWithoutExtension(uri.OriginalString);
                    int ifile;
                    if (!int.TryParse(name, out ifile))
                    {
                        Logging.Fail("{0}.SaveImages: {1} is not an integer", this, uri);
                    }
                    else
                    {
                        removed.Add(ifile);
                        if (ifile > iimgMax)
                        {
                            iimgMax = ifile;
                        }
                    }
                }
            }
            Logging.Verbose("{0}.SaveImages: {1} images in the file, MaxIndex={2}", this, removed.Count, iimgMax);
            // The scan of the package and the in-memory maximum are expected to agree.
            Logging.Assert(iimgMax == _MaxImageIndex, "iimgMax={0} while MaxImageIndex={1}", iimgMax, _MaxImageIndex);
            int wtotal;
            if (progress == null)
            {
                // The list is counted only when progress is reported, so it is enumerated a second
                // time only then.
                wtotal = -1;
            }
            else
            {
                wtotal = images.Count();
                Logging.Verbose("{0}.SaveImages: Saving {1} images", this, wtotal);
            }
            int wcnt = 0;
            int index;
            foreach (var image in images)
            {
                bool inFile = false;
                if (ReferenceEquals(image.Storage, this))
                {
                    index = image.FileIndex;
                    if (removed.Remove(index))
                    {
                        // this image is already in the file.
                        // nothing to do.
                        inFile = true;
                    }
                    else
                    {
                        // Owned by us, but not in the file??
                        Logging.Fail("{0}.SaveImages: {1}.Storage matches but {2} not found", this, image, index);
                    }
                }
                if (!inFile)
                {
                    // New indexes continue above the highest found in the file: with 7 found, the
                    // next image becomes 8.
                    index = ++iimgMax;
                    SaveImage(image, index);
                }
                // The image is swapped out only after its data is in the package.
                image.SwapOut();
                wcnt++;
                if (progress != null && wtotal > 0)
                {
                    // Percentage of images handled: after 3 of 12 images, 3 * 100 / 12 gives 25.
                    int w = wcnt * 100 / wtotal;
                    ProgressChangedEventArgs e = new ProgressChangedEventArgs(w, null);
                    progress(this, e);
                }
            }
            Logging.Verbose("{0}.SaveImages: Saved {1} images, MaxIndex={2}, {3} to be removed", this, wcnt, iimgMax, removed.Count);
            _MaxImageIndex = iimgMax;
            // Deletion runs after all saves, so only parts that no listed image claimed are
            // removed.
            foreach (int i in removed)
            {
                RemoveImage(i);
            }
        }
    }
}
