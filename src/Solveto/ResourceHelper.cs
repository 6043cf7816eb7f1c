using System;
using System.IO;

namespace Solveto
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Opens a file beside the assembly of <paramref name="type"/> or its embedded resource
        /// (see <see cref="ResourceLoader.OpenStream"/>); null when not found.
        /// </summary>
        public static Stream TryOpenResource(Type type, string name)
        {
            return ResourceLoader.OpenStream(type, name, false);
        }
    }
}
