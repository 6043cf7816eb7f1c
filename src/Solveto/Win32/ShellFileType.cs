/*
 * Reads file-type registrations from HKEY_CLASSES_ROOT and turns them into strings for file
 * dialogs. The extension lookup scans every dot-prefixed key for a matching default value, and its
 * StringBuilder overload joins the matches into a pattern list. The append methods build the
 * pipe-separated display/pattern pairs that FileDialog.Filter expects. They add a leading "|" only
 * when the builder already holds text, so they can be called in any order on one builder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;

namespace Solveto.Win32
{
    public class ShellFileType
    {
        /// <summary>
        /// exeFileName = "EXCEL.EXE"
        /// </summary>
        public static string FindProgramPathFromApplication(string exeFileName)
        {
            string subKeyName = @"Applications\" + exeFileName + @"\shell\open\command";
            using (var appKey = Registry.ClassesRoot.OpenSubKey(subKeyName))
            {
                if (appKey != null)
                {
                    string value = appKey.GetValue(null) as string;
                    if (!string.IsNullOrEmpty(value))
                    {
                        int start;
                        int end;
                        // The command value holds the executable followed by arguments. A quoted
                        // value yields the text between the first two quotes, so
                        // "C:\Tools\app.exe" "%1" gives C:\Tools\app.exe. An unquoted value is cut
                        // at its first space, so C:\Tools\app.exe /e gives the same path.
                        if (value[0] == '"')
                        {
                            start = 1;
                            end = value.IndexOf('"', start);
                        }
                        else
                        {
                            start = 0;
                            end = value.IndexOf(' ');
                            if (end < 0)
                            {
                                end = value.Length;
                            }
                        }

                        // Only a quoted value without a closing quote leaves end at -1. That case
                        // is logged and falls through to null, as a missing key or an empty or
                        // non-string value does.
                        if (end >= 0)
                        {
                            return value.Substring(start, end - start);
                        }

                        Logging.Fail(@"Broken registry {0}", value);
                    }
                }
            }

            return null;
        }

        public static IEnumerable<string> GetFileExtensions(string fileTypeName)
        {
            using (var classesRoot = Registry.ClassesRoot)
            {
                // This iterator runs lazily and skips subkeys not starting with "."; an extension
                // is yielded when its default value equals fileTypeName, ignoring case.
                foreach (string fileExt in classesRoot.GetSubKeyNames())
                {
                    if (!fileExt.StartsWith("."))
                    {
                        continue;
                    }

                    using (var extKey = classesRoot.OpenSubKey(fileExt))
                    {
                        string current = extKey.GetValue(null) as string;
                        if (current != null && string.Equals(current, fileTypeName, StringComparison.OrdinalIgnoreCase))
                        {
                            yield return fileExt;
                        }
                    }
                }
            }
        }

        public static string AllFilesFilterString
        {
            get
            {
                return Solveto.Properties.Resources.FileTypeAllFilesFilter;
            }
        }

        public static void AppendFileDialogFilter(StringBuilder filter, string displayName, string extensions)
        {
            // Example: an empty builder with "Text" and "*.txt;*.log" becomes "Text
            // (*.txt;*.log)|*.txt;*.log", and a later call first adds "|" to start the next pair.
            if (filter.Length > 0)
            {
                filter.Append("|");
            }
            filter.Append(displayName);
            filter.Append(" (");
            filter.Append(extensions);
            filter.Append(")|");
            filter.Append(extensions);
        }

        public static void AppendFileDialogFilterAllFiles(StringBuilder filter)
        {
            if (filter.Length > 0)
            {
                filter.Append("|");
            }
            filter.Append(Solveto.Properties.Resources.FileTypeAllFilesFilter);
        }

        /// <summary>
        /// Returns all registered ANSI extensions for the requested file type name
        /// </summary>
        /// <param name="extensions">Extensions</param>
        /// <param name="fileTypeName">File Type Name. It is the "(Default)" value of HKEY_CLASSES_ROOT\.txt regkey "txt_auto_file" for example</param>
        /// http://support.microsoft.com/kb/328231
        public static void GetFileExtensions(StringBuilder extensions, string fileTypeName)
        {
            foreach (string value in GetFileExtensions(fileTypeName))
            {
                Logging.Assert(value.StartsWith("."), value);
                // Each match gets a "*" prefix and a ";" separator, so matches .txt and .log
                // append "*.txt;*.log". Text already in the builder also gets a separator first.
                if (extensions.Length > 0)
                {
                    extensions.Append(";");
                }
                extensions.Append("*");
                extensions.Append(value);
            }
        }
    }
}
