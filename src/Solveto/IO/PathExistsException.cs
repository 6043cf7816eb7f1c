/*
 * An IOException whose message is the PathExistsException resource format with the name inserted;
 * the overload taking a parent builds the same message from the name alone.
 */
using System.IO;
using Solveto.Properties;

namespace Solveto.IO
{
    public class PathExistsException : IOException
    {        
        public PathExistsException(string name)
            :base(string.Format(Properties.Resources.PathExistsException, name))
        {
        }

        public PathExistsException(DirectoryInfo parent, string name)
            :this(name)
        {
        }
    }
}
