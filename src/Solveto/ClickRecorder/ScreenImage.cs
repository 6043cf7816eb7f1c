/*
 * Holds a captured screen rectangle as a bitmap plus its screen location, and can save the bitmap
 * to an image storage, free it from memory and reload it on demand. CaptureScreenImage copies
 * desktop pixels into a new instance. SwapOut saves an unsaved image to the default temp storage
 * and disposes the bitmap, and the Bitmap getter later reloads it from Storage at FileIndex. Only
 * Location and FileIndex are data members, so after deserialization a storage must be attached
 * with SetStorage before the bitmap can load.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Drawing;
using System.Diagnostics;
using Solveto;
using Solveto.Win32;

namespace Solveto.ClickRecorder
{
	[Serializable]
	[DataContract(IsReference = true)]
	[KnownType(typeof(ScreenImageTranslucent))]
	public class ScreenImage : DisposableObject
	{
		[NonSerialized]
		private Bitmap _Bitmap;

		[DataMember(Name = "Location")]
		private Point _Location;

		[DataMember(Name = "FileIndex")]
		private int _FileIndex;

		[NonSerialized]
		private IImageStorage _Storage;

		public ScreenImage()
		{
		}

	    /// <param name="bmp"></param>
	    /// <param name="location"></param>
		public ScreenImage(Bitmap bmp, Point location)
		{
			_Bitmap = bmp;
			_Location = location;
		}

	    /// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// The bitmap is released only on an explicit Dispose; DisposeImage is virtual so
			// derived types can release their own images.
			if (disposing)
				DisposeImage();
			base.Dispose(disposing);
		}

	    /// <param name="boundsScreen"></param>
	    /// <returns></returns>
		public static ScreenImage CaptureScreenImage(Rectangle boundsScreen)
		{
			var hwnd = WinUser.GetDesktopWindow();
			var desktopBmp = GdiMemoryDeviceContext.CaptureScreenToBitmap(hwnd, boundsScreen);
			return new ScreenImage(desktopBmp, boundsScreen.Location);
		} // CaptureScreenImage()

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public Bitmap Bitmap
		{
			get
			{
				// A cached bitmap is returned as is; otherwise it is loaded through GetBitmap and
				// cached, so later reads skip the load.
				if (_Bitmap != null)
					return _Bitmap;

				var bmp = GetBitmap();
				if (bmp != null)
				{
					_Bitmap = bmp;
					return bmp;
				}

				// Reached when no storage is attached or loading returned null; the result is then
				// null.
				Logging.Fail("Bitmap");
				return bmp;
			}
		} // Bitmap

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Point Location
		{
			get { return _Location; }
		} // Location

	    /// <returns></returns>
		protected virtual Bitmap GetBitmap()
		{
			return LoadBitmapFromStorage();
		} // GetBitmap()

		protected virtual void DisposeImage()
		{
			DisposableHelper.Dispose(ref _Bitmap);
		} // DisposeImage()

		public IImageStorage Storage
		{
			get { return _Storage; }
		} // Storage

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public int FileIndex
		{
			get { return _FileIndex; }
		} // FileIndex

	    /// <returns></returns>
		private Bitmap LoadBitmapFromStorage()
		{
			var storage = Storage;
			if (storage != null)
			{
				var bmp = storage.LoadImage(FileIndex);
				Logging.Assert(bmp != null, "LoadImage({0})", FileIndex);
				return bmp;
			}
			return null;
		} // LoadBitmapFromStorage()

	    /// <param name="storage"></param>
	    /// <param name="index"></param>
		public void SetStorage(IImageStorage storage, int index)
		{
			Logging.ValidateArgumentIsNotNull(storage);
			_FileIndex = index;
			_Storage = storage;
		} // SetStorage

		/// <summary>
		/// Keeps the current FileIndex, for an image whose index is already known, such as after
		/// deserialization.
		/// </summary>
		public void SetStorage(IImageStorage storage)
		{
			Logging.ValidateArgumentIsNotNull(storage);
			_Storage = storage;
		} // SetStorage

		public void DeleteFromStorage()
		{
			var storage = _Storage;
			if (storage != null)
			{
				storage.RemoveFile(_FileIndex);
				// Clearing storage and index makes the next SwapOut save the image to temp storage
				// again.
				_Storage = null;
				_FileIndex = 0;
			}
		}

		public bool SwapOut()
		{
			// Without storage the pixels exist only in memory, so they are saved first; the
			// asserts expect AddImage to attach this image with the returned index.
			if (_Storage == null)
			{
				var tempStorage = TempImageStorage.GetDefaultTempImageStorage();
				var i = tempStorage.AddImage(this);
				Logging.Verbose("ScreenImage[{0}].SwapOut: saved to tmp", _FileIndex);
				Logging.Assert(ReferenceEquals(tempStorage, _Storage), "Storage!=tmp");
				Logging.Assert(_FileIndex == i, "FileIndex={0}, i={1}", _FileIndex, i);
			}
			else
			{
				// Stored and not loaded means already swapped out, so there is nothing to free and
				// false is returned.
				if (_Bitmap == null)
				{
					Logging.Verbose("ScreenImage[{0}].SwapOut: already swapped out", _FileIndex);
					return false;
				}
				Logging.Verbose("ScreenImage[{0}].SwapOut: already saved, just dispose", _FileIndex);
			}
			DisposeImage();
			return true;
		}
	} // ScreenImage
}
