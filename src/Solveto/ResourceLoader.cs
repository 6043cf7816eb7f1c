/*
 * Loads a named file that belongs to a type's assembly and returns it as a stream, a byte array,
 * an XML document, a compiled XSL transform or a bitmap. OpenStream does the lookup. It first
 * tries a file beside the assembly's code base, then an embedded manifest resource scoped to the
 * type's namespace. GetBuffer reads that stream into memory, and the XSL and image loaders build
 * on the buffer, while GetXmlDocument loads from the stream directly. When neither source has the
 * name, throwOnNotFound chooses between a FileNotFoundException and a null result.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;
using System.Drawing;

namespace Solveto
{
    public class ResourceLoader
    {
        public static XmlDocument GetXmlDocument(Type type, string fileName, bool throwOnNotFound)
        {
            using (Stream stream = OpenStream(type, fileName, throwOnNotFound))
            {
                if (stream == null)
                    return null;

                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the document are not
                // fetched while it loads.
                doc.XmlResolver = null;
                doc.Load(stream);
                return doc;
            }
        }

        public static XslCompiledTransform GetXslTransform(Type type, string fileName, bool throwOnNotFound)
        {
            byte[] buffer = GetBuffer(type, fileName, throwOnNotFound);

            if (buffer == null)
                return null;

            try
            {
                var transform = new XslCompiledTransform();
                using (var memory = new MemoryStream(buffer))
                using (var stream = new XmlTextReader(memory))
                {
                    // With the reader's resolver cleared, the reader does not fetch external DTDs
                    // or entities while the stylesheet is parsed. A load error is logged with the
                    // file name and rethrown unchanged.
                    stream.XmlResolver = null;
                    transform.Load(stream);
                }
                return transform;
            }
            catch (Exception err)
            {
                Logging.Fail(err, "XSL load failure: {0}", fileName);
                throw;
            }
        }

        public static Image GetImage(Type type, string fileName, bool throwOnNotFound)
        {
            byte[] buffer = GetBuffer(type, fileName, throwOnNotFound);

            if (buffer == null)
                return null;

            // The memory stream is not disposed because a Bitmap built from a stream keeps reading
            // from it for the image's lifetime; the false argument turns off color management.
            var memory = new MemoryStream(buffer);
            var bitmap = new Bitmap(memory, false);
            Logging.Assert(bitmap != null, "Image");
            return bitmap;
        }

        public static byte[] GetBuffer(Type type, string fileName, bool throwOnNotFound)
        {
            try
            {
                using (Stream stream = OpenStream(type, fileName, throwOnNotFound))
                {
                    if (stream == null)
                        return null;

                    int length = (int)stream.Length;
                    Logging.Assert(length >= 0, "{0}.Length={1}", fileName, length);
                    var buffer = new byte[length];
                    stream.Read(buffer, 0, length);
                    return buffer;
                }
            }
            catch (Exception err) when (!(err is FileNotFoundException && throwOnNotFound))
            {
                Logging.Fail(err);
                return null;
            }
        }

        public static Stream OpenStream(Type type, string fileName, bool throwOnNotFound)
        {
            Logging.ValidateArgumentIsNotNull(type, "type");
            Logging.ValidateArgumentIsNotNullNorEmpty(fileName, "fileName");

            Assembly assembly = type.Assembly;
            if (assembly == null)
            {
                Logging.Fail("{0}.Assembly is null", type);
            }
            else
            {
                string codeBase = assembly.CodeBase;
                Uri codeBaseUri;
                if(Uri.TryCreate(codeBase, UriKind.Absolute, out codeBaseUri))
                {
                    // The name is resolved relative to the code base URI, so against a code base
                    // ending in bin/Lib.dll the name "Data/a.xml" points to bin/Data/a.xml. An
                    // existing file there wins over an embedded resource.
                    var uri = new Uri(codeBaseUri, fileName);
                    if(uri.IsFile)
                    {
                        var fi = new FileInfo(uri.LocalPath);
                        if (fi.Exists)
                        {
                            return fi.OpenRead();
                        }
                    }
                    else
                    {
                        Logging.Fail("Non-file URI not supported: {0}", uri);
                    }
                }
                else
                {
                    Logging.Fail("CodeBase is not an URI: {0}", codeBase);
                }

                // Path separators become '.', so "Data\a.xml" is looked up as "Data.a.xml" in the
                // namespace of type. This is also reached when the code base was unusable, which
                // is only logged.
                string name = fileName.Replace(Path.DirectorySeparatorChar, Type.Delimiter).Replace(Path.AltDirectorySeparatorChar, Type.Delimiter);
                var stream = assembly.GetManifestResourceStream(type, name);
                if (stream != null)
                {
                    Logging.Verbose("Resource {0} found: {1} bytes", fileName, stream.Length);
                    return stream;
                }
            }

            // Reached when the assembly is null, or when neither the file nor the resource exists.
            if (throwOnNotFound)
            {
                Logging.Fail("Resource {0} not found", fileName);
                throw new FileNotFoundException(fileName);
            }
            else
            {
                Logging.Verbose("Resource {0} not found", fileName);
                return null;
            }
        }
    }
}
