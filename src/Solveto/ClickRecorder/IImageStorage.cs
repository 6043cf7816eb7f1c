using System;
using System.Drawing;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// A place where the bitmaps of <see cref="ScreenImage"/> are kept by index.
    /// </summary>
    public interface IImageStorage
    {
        /// <summary>Loads the image stored at the index.</summary>
        Bitmap LoadImage(int index);

        /// <summary>Removes the image stored at the index.</summary>
        void RemoveFile(int index);
    }
}
