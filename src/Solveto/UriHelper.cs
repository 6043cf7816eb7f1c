using System;
using System.IO;

namespace Solveto
{
    public static class UriHelper
    {
        /// <summary>
        /// The window title for a document: "name - appTitle", where name is the file name of a
        /// file URI or the last segment of any other URI.
        /// </summary>
        public static string ToWindowTitle(Uri uri, string appTitle)
        {
            Logging.ValidateArgumentIsNotNull(uri, "uri");

            string name;
            if (uri.IsAbsoluteUri)
            {
                name = uri.IsFile ? Path.GetFileName(uri.LocalPath) : Uri.UnescapeDataString(uri.Segments[uri.Segments.Length - 1]);
                if (string.IsNullOrEmpty(name))
                    name = uri.ToString();
            }
            else
            {
                name = Path.GetFileName(uri.OriginalString);
            }

            if (string.IsNullOrEmpty(appTitle))
                return name;
            return name + " - " + appTitle;
        }
    }
}
