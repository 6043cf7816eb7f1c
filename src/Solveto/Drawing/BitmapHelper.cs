/*
 * Draws a Windows icon into a 32-bit ARGB bitmap by applying a monochrome AND/XOR mask to the
 * pixels already there. DrawIconMask locks the mask and the destination area at the given
 * location, hands the locked data to DrawIconUnsafe, and unlocks each bitmap in finally blocks
 * even when drawing throws. DrawIconUnsafe checks formats and sizes, then combines the pixels row
 * by row and bit by bit.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;


namespace Solveto.Drawing
{
	public static class BitmapHelper
	{
		public static void DrawIconMask(this Bitmap dst, Bitmap mask, Point location)
		{
			Logging.ValidateArgumentIsNotNull(dst);
			Logging.ValidateArgumentIsNotNull(mask);

			Bitmap colorImage = null;

			var maskSize = mask.Size;
			var maskRect = new Rectangle(Point.Empty, maskSize);
			var maskData = mask.LockBits(maskRect, ImageLockMode.ReadOnly, PixelFormat.Format1bppIndexed);
			try
			{
				BitmapData colorData = null;
				try
				{
					int height;

					if (colorImage == null)
					{
						// The mask stacks the AND rows above the XOR rows, so only half its height
						// is drawn; a 32x64 mask draws a 32x32 icon.
						height = maskSize.Height / 2;
					}
					else
					{
						var colorSize = colorImage.Size;
						if (!colorSize.Equals(maskSize))
						{
							throw new ArgumentException();
						}
						height = maskSize.Height;
						var colorRect = new Rectangle(Point.Empty, colorSize);
						colorData = colorImage.LockBits(colorRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
					}
					var dstBounds = new Rectangle(location.X, location.Y, maskSize.Width, height);
					BitmapData dstData;
					try
					{
						// LockBits rejects a rectangle that lies outside the bitmap; the exception
						// is logged and thrown again with the rectangle added to its message.
						dstData = dst.LockBits(dstBounds, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
					}
					catch (ArgumentException ex)
					{
						Logging.Fail(ex, "dst.Size={0}, dstBounds={1}, PixelFormat={2}", dst.Size, dstBounds, dst.PixelFormat);
						throw new ArgumentException(ex.Message + dstBounds, ex);
					}
					try
					{
						DrawIconUnsafe(dstData, maskData, colorData);
					}
					finally
					{
						dst.UnlockBits(dstData);
					}
				}
				finally
				{
					if (colorData != null)
						colorImage.UnlockBits(colorData);
				}
			}
			finally
			{
				mask.UnlockBits(maskData);
			}
		}

		private unsafe static void DrawIconUnsafe(this BitmapData dstData, BitmapData maskData, BitmapData colorData)
		{
			// 本関数を呼び出す前に、dst, mask ともに Lock しておくこと。
			byte* mask, maskEnd, xorMask;
			uint* bitsColor, bitsDst;
			int maskWidth, maskHeight, maskStride;
			int bitsColorStride;
			int bitsDstWindth, bitsDstHeight, bitsDstStride;
			const uint AlphaMask = 0xFF000000;
			const uint RgbMask = 0x00FFFFFF;

			// AND mask と XOR mask、またはカラービットマップ(32bppPARGB)によりアイコンを合成する。c.f. MSDN OS/Win32 編「Drawing an Icon」

			// パラメータチェック
			if (maskData.PixelFormat != PixelFormat.Format1bppIndexed)
				throw new ArgumentException();

			maskWidth = maskData.Width;
			// Each mask byte holds eight pixels, so the width must be a non-zero multiple of 8; a
			// width of 32 gives 4 bytes per row.
			var maskBytes = maskWidth / 8;
			maskHeight = maskData.Height;
			mask = (byte*)maskData.Scan0.ToPointer();
			maskStride = maskData.Stride;
			if (maskBytes <= 0 || maskWidth % 0x8 != 0) throw new ArgumentException();

			if (colorData == null)
			{
				if (maskHeight % 2 != 0)
					throw new ArgumentException();

				maskHeight /= 2;
				// maskEnd is the first row past the AND half; in this case the XOR rows begin
				// there.
				maskEnd = mask + maskStride * maskHeight;
				xorMask = maskEnd;
				bitsColor = null;
				bitsColorStride = 0;
			}
			else
			{
				maskEnd = mask + maskStride * maskHeight;
				xorMask = null;
				if (colorData.PixelFormat != PixelFormat.Format32bppPArgb)
					throw new ArgumentException();

				bitsColor = (uint*)colorData.Scan0.ToPointer();
				var colorStride = colorData.Stride;
				bitsColorStride = colorStride / sizeof(uint);

				if (colorData.Width != maskWidth || colorData.Height != maskHeight || colorStride % 0x4 != 0)
					throw new ArgumentException();
			}
			if (maskHeight <= 0) throw new ArgumentException();

			if (dstData.PixelFormat != PixelFormat.Format32bppArgb)
				throw new ArgumentException();
			bitsDst = (uint*)dstData.Scan0.ToPointer();
			bitsDstWindth = dstData.Width;
			bitsDstHeight = dstData.Height;
			var dstStride = dstData.Stride;
			// Strides are converted to uint counts so the pixel pointers can step a whole row at a
			// time; this is why each stride must be a multiple of 4.
			bitsDstStride = dstStride / sizeof(uint);
			if (bitsDstWindth < maskWidth || bitsDstHeight < maskHeight || dstStride % 0x4u != 0)
				throw new ArgumentException();

			for (; ; )
			{
				// １ライン分の bitmap 
				var linestart = mask;
				var lineend = linestart + maskBytes;

				var xorPtr = xorMask;
				var bitPtr = bitsColor;
				var bitDstPtr = bitsDst;

				do
				{
					var andBits = *linestart;
					byte xorBits;
					if (xorPtr != null)
					{
						xorBits = *xorPtr;
						xorPtr++;
					}
					else
					{
						xorBits = 0;
					}

					// Bits are read from most significant to least, so bit 0x80 is the leftmost of
					// the byte's eight pixels.
					var bit = unchecked((byte)0x80U);
					do
					{
						uint pixel = *bitDstPtr;

						// A 0 AND bit replaces the pixel with opaque black; a 1 keeps the existing
						// pixel.
						if ((andBits & bit) == 0)
							pixel = AlphaMask;

						// A set XOR bit inverts RGB and makes the pixel opaque: 0x80102030 becomes
						// 0xFFEFDFCF, and after a 0 AND bit, 0xFF000000 becomes white 0xFFFFFFFF.
						if ((xorBits & bit) != 0)
							pixel = (pixel ^ RgbMask) | AlphaMask;

						if (bitPtr != null)
						{
							uint bgpixel = *bitPtr;

							// A fully opaque color pixel is XORed into RGB only, so the alpha
							// stays as set; any other color pixel is XORed into all four channels.
							if ((bgpixel & AlphaMask) == AlphaMask)
								pixel ^= bgpixel & RgbMask;
							else
								pixel ^= bgpixel;

							bitPtr++;
						}

						*bitDstPtr = pixel;
						++bitDstPtr;

					} while ((bit >>= 1) != 0);
				} while (++linestart < lineend);

				// ライン移動
				mask += maskStride;
				// The loop ends once the AND pointer passes the last row, before any other pointer
				// moves, so no row beyond the mask height is touched.
				if (mask == maskEnd)
					break;
				if (xorMask != null)
					xorMask += maskStride;
				else if (bitsColor != null)
					bitsColor += bitsColorStride;
				bitsDst += bitsDstStride;
			}
		}
	}
}
