using System;
using System.IO;
using System.IO.Packaging;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// PackageImageStorageBase using by this instance.
    /// </summary>
    public class PackageImageStorage : PackageImageStorageBase
    {
        private Package _Package;

        /// <summary>construct</summary>
        public PackageImageStorage(Package pkg)
        {
            Logging.ValidateArgumentIsNotNull(pkg);
            _Package = pkg;
        }
        /// <summary>extern neither delete nor dispose the package</summary>
        public override Package GetPackage(FileAccess access)
        {
            return _Package;
        }
    }
    /// <summary>
    /// 画像用の一時保存場所を確保する。
    /// </summary>
    /// <remarks>
    /// Finality syndrome:
    /// A C# Finalizable runs on a background thread.
    /// If the XML module is destroyed in a background thread, an exception occurs when unloading the module.
    /// Create an instance as a singleton and have Package create a temporary file.
    /// When the application exits, closes the instance and deletes the temporary package.
    /// </remarks>
    public class TempImageStorage : PackageImageStorageBase
    {
        private string _Path;
        private Package _Package;

        /// <summary>temp パッケージを返す。</summary>
        public override Package GetPackage(FileAccess access)
        {
            var package = _Package;
            if (package != null)
                return package;

            var tempFile = Solveto.IO.IOHelper.GetTempFileName("GIS");
            try
            {
                _Path = tempFile;
                Logging.Verbose("TempImageStorage: Creating {0}", tempFile);
                package = Package.Open(tempFile, FileMode.Create, FileAccess.ReadWrite);
                _Package = package;
            }
            catch
            {
                Close();
                throw;
            }
            return package;
        }
        /// <summary>Delete the temporary file and clean up this instance.</summary>
        public void Close()
        {
            var package = _Package;
            if (package != null)
            {
                package.Close();
                _Package = null;
            }

            var path = _Path;
            if (!String.IsNullOrEmpty(path))
            {
                if (!File.Exists(path))
                {
                    Logging.Fail("TempImageStorage: {0} not found", path);
                }
                else
                {
                    Logging.Verbose("TempImageStorage: Deleting {0}", path);
                    File.Delete(path);
                }
                _Path = null;
            }
        }

        private static TempImageStorage _Instance;
        /// <summary>Create an instance if not yet and return it.</summary>
        public static TempImageStorage GetDefaultTempImageStorage()
        {
            var instance = _Instance;
            if (instance == null)
                _Instance = (instance = new TempImageStorage());
            return instance;
        }
        /// <summary>Close the default <see cref="TempImageStorage"/> instance.</summary>
        public static void CloseDefaultTempImageStorage()
        {
            var instance = _Instance;
            if (instance == null)
                return;
            _Instance = null;
            instance.Close();
        }
    }
}
