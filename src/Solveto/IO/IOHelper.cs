using System;
using System.IO;

namespace Solveto.IO
{
    public static class IOHelper
    {
        /// <summary>
        /// Creates an empty, uniquely named file in the temp folder, as the Win32 GetTempFileName
        /// does, and returns its full path. The name starts with up to three chars of <paramref name="prefix"/>.
        /// </summary>
        public static string GetTempFileName(string prefix)
        {
            if (prefix == null)
                prefix = string.Empty;
            else if (prefix.Length > 3)
                prefix = prefix.Substring(0, 3);

            string dir = Path.GetTempPath();
            for (;;)
            {
                string name = prefix + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmp";
                string path = Path.Combine(dir, name);
                try
                {
                    using (new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                    {
                    }
                    return path;
                }
                catch (IOException)
                {
                    if (!File.Exists(path))
                        throw;
                }
            }
        }
    }
}
