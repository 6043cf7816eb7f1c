/*
 * Stores a capture document, a collection of capture items, as a System.IO.Packaging package. The
 * package holds a binary-serialized copy of the object graph, an XML data-contract copy and the
 * screen images; some extensions instead get a single plain file in one format. Load opens the
 * package read-only, rebuilds the graph from the binary part through a binder that limits which
 * types it accepts, and then lets the nested image storage reattach images. The document keeps its
 * package open between calls and reopens it when more access is needed. Save hands the old file's
 * handles to a throwaway document so that file stays open until the new one is written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Markup;
using System.Xml;

namespace Solveto.ClickRecorder
{
    [Serializable]
    public class CaptureDocument : CaptureItemCollection
    {
        /// <summary>
        /// Part names inside the package; LoadData reads back only the binary part, and the XML
        /// part is written alongside it.
        /// </summary>
        const string BinaryDocumentPath = "/document.bin";
        const string XmlDocumentPath = "/document.xml";

        /// <summary>
        /// Location, open package and image store belong to this live instance, not to the saved
        /// graph, so they are null after deserialization until Load sets them.
        /// </summary>
        [NonSerialized]
        Uri _Uri;

        [NonSerialized]
        Package _Package;

        [NonSerialized]
        CaptureDocumentImageStorage _ImageStorage;

        public CaptureDocument()
        {
        }


        /// <summary>
        /// Files are closed only on explicit disposal, before the base collection releases its own
        /// state.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseAllFiles();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Deserialization constructor used by the binary and SOAP formatters; it passes everything
        /// to the base collection.
        /// </summary>
        public CaptureDocument(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }


        public Uri Uri
        {
            get
            {
                return _Uri;
            }
            private set
            {
                // Assigning the same location keeps the open package. A different one first closes
                // the package and image store, so the handles never belong to a file other than
                // Uri.
                if (Equals(_Uri, value)) return;
                CloseAllFiles();
                _Uri = value;
            }
        }


        /// <summary>
        /// Reuses the cached package when its open access covers the requested flags. Example: a
        /// package opened for Read and asked for ReadWrite gives (Read &amp; ReadWrite) = Read, not
        /// ReadWrite, so it is disposed and the file is reopened with mode and access. A null Uri
        /// or a non-file URI throws.
        /// </summary>
        Package OpenFile(FileMode mode, FileAccess access)
        {
            var pkg = _Package;
            if (pkg != null)
            {
                if ((pkg.FileOpenAccess & access) == access) return pkg;
                DisposableHelper.Dispose(ref _Package);
            }
            Logging.Assert(_Package == null, "Package");
            Uri uri = Uri;
            if (uri == null) throw new ArgumentNullException();
            if (uri.IsFile)
            {
                pkg = Package.Open(uri.LocalPath, mode, access);
                Logging.Assert(pkg != null, "Package.Open");
                _Package = pkg;
                return pkg;
            }
            throw new NotSupportedException();
        }


        void CloseAllFiles()
        {
            // Image storage is dropped before the package it reads from.
            CloseImageStorage();
            DisposableHelper.Dispose(ref _Package);
        }


        public void Save(string path, ProgressChangedEventHandler progress)
        {
            Logging.ValidateArgumentIsNotNullNorEmpty(path, "path");
            // Extensions that TrySaveData handles write one plain file and leave Uri and the open
            // package untouched.
            if (TrySaveData(path)) return;
            // Holds the previous file's handles while the new file is written; the finally block
            // disposes it, closing that file whether saving succeeded or failed.
            CaptureDocument docPrev = null;

            Uri uriBase = new Uri(Path.GetFullPath(path));
            Uri uriPrev = Uri;
            try
            {
                // Saving to the current file reuses its package; a new path is created or
                // truncated with FileMode.Create.
                if (!uriBase.Equals(uriPrev))
                {
                    if (uriPrev != null)
                    {
                        docPrev = new CaptureDocument();
                        docPrev.StealFileHandlesFrom(this);
                    }
                    Logging.Assert(_Package == null, "Package");
                    Logging.Assert(_ImageStorage == null, "ImageStore");
                    // Uri is set only after the handles were moved away, so the setter's
                    // CloseAllFiles finds nothing open and the old file is not closed early.
                    Uri = uriBase;
                    Logging.Assert(_Package == null, "Package");
                    Logging.Assert(_ImageStorage == null, "ImageStore");
                    // Opened ReadWrite so the OpenFile call in SaveData finds sufficient access
                    // and reuses this package.
                    OpenFile(FileMode.Create, FileAccess.ReadWrite);
                }
                // Images are written first, then the serialized data parts, into the same package.
                SaveImages(progress);
                SaveData();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (docPrev != null)
                {
                    docPrev.Dispose();
                }
            }
        }


        public static CaptureDocument Load(string path)
        {
            Logging.ValidateArgumentIsNotNullNorEmpty(path, "path");
            CaptureDocument doc;
            Uri uri = new Uri(Path.GetFullPath(path));
            // The file is opened read-only. A later Save to the same path reaches SaveData, which
            // asks for ReadWrite, so OpenFile disposes this package and reopens the file.
            Package pkg = Package.Open(path, FileMode.Open, FileAccess.Read);
            try
            {
                doc = CaptureDocument.LoadData(pkg);
                // Uri is assigned before _Package because the Uri setter closes any package it
                // finds.
                doc.Uri = uri;
                doc._Package = pkg;
            }
            catch
            {
                // The package is not yet owned by a document here, so it must be closed directly.
                pkg.Close();
                throw;
            }
            try
            {
                doc.FixupImagesAfterLoad();
            }
            catch
            {
                // From this point the document owns the package, so disposing it closes the file
                // too.
                doc.Dispose();
                throw;
            }
            return doc;
        }


        /// <summary>
        /// Moves Uri, package and image storage from doc to this instance and leaves doc with no
        /// open handles. The storage is re-pointed so its GetPackage now opens through the new
        /// owner.
        /// </summary>
        void StealFileHandlesFrom(CaptureDocument doc)
        {
            Debug.Assert(ReferenceEquals(this, doc) == false);
            CloseAllFiles();
            // CloseAllFiles already ran, so the Uri setter has nothing left to close.
            Uri = doc.Uri;
            Logging.Assert(_Package == null, "Package");
            _Package = doc._Package;
            doc._Package = null;
            Logging.Assert(_ImageStorage == null, "ImageStorage");
            CaptureDocumentImageStorage store = doc._ImageStorage;
            if (store != null)
            {
                Logging.Assert(ReferenceEquals(store.Document, doc), "storage.Document");
                store.Document = this;
                _ImageStorage = store;
                doc._ImageStorage = null;
            }
        }


        void SaveData()
        {
            Package pkg = OpenFile(FileMode.OpenOrCreate, FileAccess.ReadWrite);
            // The binary part is required, and its errors propagate. An error in the XML part is
            // only reported through Logging.Fail, and the save continues.
            SaveData(pkg, BinaryDocumentPath, "application/octet-stream", stm => SaveBinary(stm));
            try
            {
                SaveData(pkg, XmlDocumentPath, "text/xml", stm => SaveDataContractXml(stm, true));
            }
            catch (Exception err)
            {
                Logging.Fail(err);
            }
            // Flush commits the written parts to the file.
            pkg.Flush();
        }


        /// <summary>
        /// An existing part is reused, and its stream is opened with FileMode.Create so earlier
        /// content is replaced; contentType matters only when the part is created.
        /// </summary>
        void SaveData(Package pkg, string path, string contentType, Action<Stream> writer)
        {
            // write the data as a part of the package
            Uri uriPath = PackUriHelper.CreatePartUri(new Uri(path, UriKind.Relative));
            PackagePart part;
            if (pkg.PartExists(uriPath))
            {
                part = pkg.GetPart(uriPath);
            }
            else
            {
                part = pkg.CreatePart(uriPath, contentType);
            }
            using (Stream stm = part.GetStream(FileMode.Create))
            {
                writer(stm);
            }
        }


        static CaptureDocument LoadData(Package pkg)
        {
            Uri uriPath = PackUriHelper.CreatePartUri(new Uri(BinaryDocumentPath, UriKind.Relative));
            // GetPart fails when the package lacks the binary part, so a package without it cannot
            // be loaded.
            PackagePart part = pkg.GetPart(uriPath);
            CaptureDocument doc;
            using (Stream stm = part.GetStream(FileMode.Open, FileAccess.Read))
            {
                doc = LoadBinary(stm);
            }
            return doc;
        }


        bool TrySaveData(string path)
        {
            string ext = Path.GetExtension(path);
            // Matching ignores case: "Doc.Xml" becomes ".XML" and is written as data-contract XML
            // with object references preserved.
            switch (ext.ToUpperInvariant())
            {
                case ".BIN":
                    using (FileStream stm = File.Create(path))
                    {
                        SaveBinary(stm);
                    }
                    return true;
                case ".DCS":
                    using (FileStream stm = File.Create(path))
                    {
                        // References are not preserved here, so an object reached twice is written
                        // twice; the .DCSP and .XML cases keep shared references.
                        SaveDataContractXml(stm, false);
                    }
                    return true;
                case ".DCSP":
                case ".XML":
                    using (FileStream stm = File.Create(path))
                    {
                        SaveDataContractXml(stm, true);
                    }
                    return true;
                case ".NDCS":
                    using (FileStream stm = File.Create(path))
                    {
                        SaveNetDataContractXml(stm);
                    }
                    return true;
                case ".SOAP":
                    using (FileStream stm = File.Create(path))
                    {
                        SaveSoap(stm);
                    }
                    return true;
                case ".XAML":
                    // XamlWriter writes to the path through its own XmlWriter, so no stream is
                    // opened here.
                    SaveXaml(path);
                    return true;
                default:
                    return false;
            }
        }


        // apart from TrySaveData: PresentationFramework is missing on Mono and only this needs it
        void SaveXaml(string path)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter xmlw = XmlWriter.Create(path, settings))
            {
                XamlWriter.Save(this, xmlw);
            }
        }


        void SaveBinary(Stream stm)
        {
            var formatter = new BinaryFormatter();
            formatter.Serialize(stm, this);
        }


        void SaveSoap(Stream stm)
        {
            var formatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
            formatter.Serialize(stm, this);
        }


        void SaveDataContractXml(Stream stm, bool preserveObjectReferences)
        {
            // The runtime type is used, so a derived document is written under its own contract;
            // no known types or surrogate are given, and the object count is effectively
            // unlimited.
            Type type = GetType();
            int maxItemsInObjectGraph = int.MaxValue;
            bool ignoreTypeForwardCompatibility = false;
            IDataContractSurrogate dataContractSurrogate = null;
            var serializer = new DataContractSerializer(type, null, maxItemsInObjectGraph, ignoreTypeForwardCompatibility, preserveObjectReferences, dataContractSurrogate);
            SaveXml(stm, serializer);
        }


        void SaveNetDataContractXml(Stream stm)
        {
            var serializer = new NetDataContractSerializer();
            SaveXml(stm, serializer);
        }


        void SaveXml(Stream stm, XmlObjectSerializer serializer)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Disposing the writer flushes the indented XML into stm; the caller still owns stm
            // and closes it.
            using (XmlWriter writer = XmlWriter.Create(stm, settings))
            {
                serializer.WriteObject(writer, this);
            }
        }


        static CaptureDocument LoadBinary(Stream stm)
        {
            var formatter = new BinaryFormatter();
            // The binder checks every type named in the stream before objects are created.
            formatter.Binder = new DocumentBinder();
            return (CaptureDocument)formatter.Deserialize(stm);
        }


        static CaptureDocument LoadSoap(Stream stm)
        {
            var formatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
            // The same type check as LoadBinary, applied to SOAP input.
            formatter.Binder = new DocumentBinder();
            return (CaptureDocument)formatter.Deserialize(stm);
        }


        /// <summary>
        /// Reads only the types a saved document holds: the classes of this program (and classes derived from them)
        /// and the framework types of their fields; any other type in the file is refused.
        /// </summary>
        sealed class DocumentBinder : SerializationBinder
        {
            /// <summary>
            /// Matched by exact type equality, so a class derived from one of these types is not
            /// accepted through this list.
            /// </summary>
            static readonly Type[] FrameworkTypes =
            {
                typeof(IntPtr), typeof(System.Drawing.Point), typeof(System.Drawing.Rectangle), typeof(System.Drawing.Bitmap),
                typeof(System.Windows.Forms.AccessibleRole), typeof(System.Windows.Forms.AccessibleStates), typeof(System.Windows.Forms.Keys),
                typeof(List<AccessibleInfoError>),
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                // Accepts the type when it or any base class is declared in this program's
                // assembly.
                for (Type t = type; t != null; t = t.BaseType)
                {
                    if (t.Assembly == typeof(CaptureDocument).Assembly) return type;
                }
                // Anything else must be listed exactly, and a name that does not resolve (null
                // type) is refused.
                if (type != null && Array.IndexOf(FrameworkTypes, type) >= 0) return type;
                throw new SerializationException("The document holds an unexpected type: " + typeName);
            }
        }


        IEnumerable<ScreenImage> ScreenImagesRecursive
        {
            get
            {
                // Flattens the images of items at every depth and skips items whose ScreenImages
                // is null; the query runs again on each enumeration.
                var q = from item in ItemsRecursive()
                        let rgimg = item.ScreenImages
                        where rgimg != null
                        from img in rgimg
                        select img;
                return q;
            }
        }


        CaptureDocumentImageStorage GetImageStorage()
        {
            var store = _ImageStorage;
            // Created on first use and cached until CloseAllFiles runs or the storage is handed to
            // another document.
            if (store == null)
            {
                store = new CaptureDocumentImageStorage(this);
                _ImageStorage = store;
            }
            return store;
        }


        void CloseImageStorage()
        {
            if (_ImageStorage != null)
            {
                _ImageStorage = null;
            }
        }


        void FixupImagesAfterLoad()
        {
            var rgimg = ScreenImagesRecursive;
            var store = GetImageStorage();
            // Runs right after Load, while the package is open read-only.
            store.FixupImagesAfterLoad(rgimg);
        }


        void SaveImages(ProgressChangedEventHandler progress)
        {
            var store = GetImageStorage();
            store.SaveImages(progress);
        }


        /// <summary>
        /// Image store that gets its package through the owning document, so it shares that
        /// document's single open package; the settable Document lets StealFileHandlesFrom hand it
        /// over.
        /// </summary>
        class CaptureDocumentImageStorage : PackageImageStorageBase
        {
            CaptureDocument _Document;

            public CaptureDocumentImageStorage(CaptureDocument doc)
            {
                Logging.ValidateArgumentIsNotNull(doc);
                _Document = doc;
            }

            public CaptureDocument Document
            {
                get
                {
                    return _Document;
                }
                set
                {
                    _Document = value;
                }
            }

            public override Package GetPackage(FileAccess access)
            {
                var doc = Document;
                // When the document already holds a package with enough access, OpenFile returns
                // it and FileMode.Open is not used.
                return doc.OpenFile(FileMode.Open, access);
            }


            public void SaveImages(ProgressChangedEventHandler progress)
            {
                var doc = Document;
                // Saves the images found in the document's item tree at the time of the call.
                var rgimg = doc.ScreenImagesRecursive;
                SaveImages(rgimg, progress);
            }
        }
    }
}
