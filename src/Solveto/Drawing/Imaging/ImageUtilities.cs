/*
 * Looks up GDI+ image encoders: one method maps a file extension to the first encoder that lists
 * it, and the other builds a file dialog filter string from every installed encoder, optionally
 * followed by a metafile entry. Both call ImageCodecInfo.GetImageEncoders on every call and keep
 * no state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;
using System.Text;

namespace Solveto.Drawing.Imaging
{
	/// <summary>
	/// ImageUtilities is a class implementing utilities to support <see cref="T:Image"/> <see cref="T:ImageCodecInfo"/> information.
	/// </summary>
	public class ImageUtilities
	{
		internal static ImageCodecInfo FindImageEncoderFromExtension(string extension)
		{
			// Each encoder's FilenameExtension is a semicolon list of patterns such as "*.JPG".
			// Trimming the asterisk turns that into ".JPG", which then matches ".jpg"
			// case-insensitively, so an extension passed without its dot finds nothing.
			foreach (ImageCodecInfo ici in ImageCodecInfo.GetImageEncoders())
			{
				foreach (string ext in ici.FilenameExtension.Split(';'))
				{
					if (String.Equals(ext.TrimStart('*'), extension, StringComparison.OrdinalIgnoreCase))
					{
						Logging.Verbose(@"ImageCodecInfo for {0} -> {1}", extension, ici.CodecName);
						return ici;
					}
				}
			}
			Logging.Verbose(@"ImageCodecInfo for {0} -> NOT FOUND", extension);
			// Null means no installed encoder lists the extension, and callers must check for it.
			return null;
		}

		public static string GetSaveFileDialogFilter(bool allowMetafile)
		{
			ImageCodecInfo[] iciArray = ImageCodecInfo.GetImageEncoders();
			var sb = new StringBuilder(iciArray.Length * 64);
			foreach (ImageCodecInfo ici in iciArray)
			{
				Solveto.Win32.ShellFileType.AppendFileDialogFilter(sb, ici.FormatDescription, ici.FilenameExtension);
			}
			if (allowMetafile)
			{
				// This is appended after the encoder filters, so the metafile choice is the last
				// entry.
				Solveto.Win32.ShellFileType.AppendFileDialogFilter(sb, "WMF", "*.WMF;*.EMF");
			}
			return sb.ToString();
		}
	}
}
