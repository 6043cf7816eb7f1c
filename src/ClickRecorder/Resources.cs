/*
 * Lazily creates one shared resource manager over the assembly's string table and looks strings up
 * through it, asserting when a name has no text. Format uses the looked-up string as its format
 * pattern.
 */
namespace ClickRecorder
{
    public class Resources
    {
        static System.Resources.ResourceManager _rm;

        public static string GetString(string name)
        {
            string s = ResourceManager.GetString(name);
            System.Logging.Assert(!string.IsNullOrEmpty(s), "Resource \"{0}\" not found", name);
            return (s);
        }

        public static string Format(string format, params object[] args)
        {
            // A missing name gives a null format, which string.Format rejects with an
            // ArgumentNullException.
            return(string.Format(ResourceManager.GetString(format), args));
        }

        static public System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (_rm == null)
                {
                    _rm = new System.Resources.ResourceManager("ClickRecorder.DocMaker", typeof(Resources).Assembly);
                    System.Logging.Assert(_rm != null, "rm");
                }
                return (_rm);
            }
        }
    }
}
