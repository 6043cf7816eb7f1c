/*
 * Writes and reads Internet shortcut files through the shell's InternetShortcut COM object. The
 * URL is set or read through a URL-locator interface, and the file is saved or loaded through
 * IPersistFile. Each call creates a new COM object, and creation throws NotSupportedException
 * unless the calling thread is in a single-threaded apartment.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Threading;

namespace Solveto.Win32
{
	public class ShellLink
	{
		public static void Create(FileInfo file, Uri uri)
		{
			object shortcut = CreateInternetShortcut();
			// Writing uses only the wide-character interface, through a direct cast, so an object
			// lacking it throws InvalidCastException.
			var locator = (IUniformResourceLocatorW) shortcut;
			locator.SetUrl(uri.ToString(), 0);
			var persistFile = (IPersistFile) shortcut;
			// Passing false means the object does not adopt the saved path as its current file.
			persistFile.Save(file.FullName, false);
		}

		public static Uri GetTargetUri(FileInfo file)
		{
			object shortcut = CreateInternetShortcut();
			var persistFile = (IPersistFile) shortcut;
			persistFile.Load(file.FullName, 0);
			// The wide interface is tried first, and the ANSI one is used only when the wide one
			// is absent.
			var locator = shortcut as IUniformResourceLocatorW;
			if (locator != null)
			{
				IntPtr ptr;
				locator.GetUrl(out ptr);
				try
				{
					// The shell allocates the returned string, so the finally block frees it even
					// when Uri rejects a relative or malformed address with UriFormatException.
					return new Uri(Marshal.PtrToStringUni(ptr), UriKind.Absolute);
				}
				finally
				{
					Shell32.FreeSHMemory(ptr);
				}
			}
			var ansiLocator = shortcut as IUniformResourceLocatorA;
			if (ansiLocator != null)
			{
				IntPtr ptr;
				ansiLocator.GetUrl(out ptr);
				try
				{
					return new Uri(Marshal.PtrToStringAnsi(ptr), UriKind.Absolute);
				}
				finally
				{
					Shell32.FreeSHMemory(ptr);
				}
			}
			Logging.Fail("Neither IUniformResourceLocatorW nor IUniformResourceLocatorA");
			// Reached only when the loaded object exposes neither locator interface.
			throw new NotSupportedException("Neither IUniformResourceLocatorW nor IUniformResourceLocatorA");
		}

		#region CreateInternetShortcut

		/// <summary>
		/// Method order in these interfaces must match the native vtable, because COM interop calls
		/// methods by slot, not by name.
		/// </summary>
		[ComImport]
		[Guid("FBF23B80-E3F0-101B-8488-00AA003E56F8")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IUniformResourceLocatorA
		{
			void SetUrl([MarshalAs(UnmanagedType.LPStr)] string pcszURL, Int32 dwInFlags);
			void GetUrl(out IntPtr ppszURL);
			void InvokeCommand(IntPtr purlici);
		}
		[ComImport]
		[Guid("CABB0DA0-DA57-11CF-9974-0020AFD79762")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IUniformResourceLocatorW
		{
			void SetUrl([MarshalAs(UnmanagedType.LPWStr)] string pcszURL, Int32 dwInFlags);
			void GetUrl(out IntPtr ppszURL);
			void InvokeCommand(IntPtr purlici);
		}

		/// <summary>
		/// Creating this class with new makes the runtime create the COM object registered under
		/// the GUID, so the empty body is all that is needed.
		/// </summary>
		[ComImport, Guid("FBF23B40-E3F0-101B-8488-00AA003E56F8")]
		[ClassInterface(ClassInterfaceType.None)]
		private class InternetShortcut
		{
		}
		private static object CreateInternetShortcut()
		{
			object oInternetShortcut = new InternetShortcut();
			// The apartment check runs after creation, so a call from the wrong apartment still
			// creates the object before it throws.
			ValidateThreadApartmentState(oInternetShortcut);
			Logging.Assert(oInternetShortcut != null, @"CoCreateInstance");
			Logging.Assert(oInternetShortcut is IPersistFile, @"IPersistFile");
			Logging.Assert(oInternetShortcut is IUniformResourceLocatorW, @"IUniformResourceLocatorW");
			Logging.Assert(oInternetShortcut is IUniformResourceLocatorA, @"IUniformResourceLocatorA");
			return oInternetShortcut;
		}
		static void ValidateThreadApartmentState(object testObject)
		{
			ApartmentState currentApartmentState = Thread.CurrentThread.GetApartmentState();
			switch (currentApartmentState)
			{
				// Only STA threads pass; MTA and unknown apartment states are logged and throw
				// NotSupportedException.
				case ApartmentState.STA:
					break;

				default:
					Logging.Assert(testObject == null || !(testObject is IUniformResourceLocatorW), @"IUniformResourceLocatorW is supported in ApartmentState.{0}?", currentApartmentState);
					var message = String.Format(@"AparatmentState.{0} not supported", currentApartmentState);
					Logging.Fail(message);
					throw new NotSupportedException(message);
			}
		}

		#endregion
	}
}
