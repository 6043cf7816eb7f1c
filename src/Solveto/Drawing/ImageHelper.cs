using System;
using System.Drawing;
using System.Drawing.Imaging;
using Solveto.Drawing.Imaging;

namespace Solveto.Drawing
{
    public static class ImageHelper
    {
        /// <summary>
        /// Loads a bitmap from a file beside the assembly of <paramref name="type"/> or from its
        /// embedded resources (see <see cref="ResourceLoader.GetImage"/>); throws when not found.
        /// </summary>
        public static Bitmap LoadResourceAsBitmap(Type type, string name)
        {
            return (Bitmap)ResourceLoader.GetImage(type, name, true);
        }

        /// <see cref="ImageUtilities.FindImageEncoderFromExtension"/>
        public static ImageCodecInfo FindImageEncoderFromExtension(string extension)
        {
            return ImageUtilities.FindImageEncoderFromExtension(extension);
        }
    }
}
