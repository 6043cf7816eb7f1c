/*
 * P/Invoke declarations for kernel32 covering message formatting, temporary file names and
 * anonymous and named pipes, together with the structures and flag enums those calls take. The
 * sequential-layout classes are reference types, so they are marshalled as pointers and a null
 * argument passes a null pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Solveto.Win32
{
	public class WinKernel
	{
		/// <summary>
		/// Fields follow the Win32 SECURITY_ATTRIBUTES order; the API reads nLength to learn the
		/// structure size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class SecurityAttributes
		{
			private int nLength;
			private IntPtr lpSecurityDescriptor;
			private bool bInheritHandle;

			public SecurityAttributes(bool bInheritHandle)
			{
				// Marshal.SizeOf measures the unmanaged layout, where the bool marshals as a
				// 4-byte BOOL, not the managed object size.
				nLength = Marshal.SizeOf(typeof(SecurityAttributes));
				// A zero descriptor pointer gives the object the default security descriptor.
				lpSecurityDescriptor = IntPtr.Zero;
				this.bInheritHandle = bInheritHandle;
			}
		}

		/// <summary>
		/// The fields are private and there is no constructor, so managed code can only pass a
		/// zeroed instance or null.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class OVERLAPPED
		{
			private IntPtr Internal;
			private IntPtr InternalHigh;
			private uint Offset;
			private uint OffsetHigh;
			private IntPtr hEvent;
		}

		public const int PIPE_UNLIMITED_INSTANCES = 255;

		/// <summary>
		/// CreateNamedPipe reports failure with this value (-1), not with IntPtr.Zero.
		/// </summary>
		public static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		[Flags]
		public enum FormatMessageFlags
		{
			FromIgnoreInserts	= 0x00000200,	// FORMAT_MESSAGE_IGNORE_INSERTS
			FromSystem			= 0x00001000,	// FORMAT_MESSAGE_FROM_SYSTEM
			ArgumentArray		= 0x00002000,	// FORMAT_MESSAGE_ARGUMENT_ARRAY
		}

		[DllImport("kernel32", SetLastError=true)]
		public static extern uint FormatMessage(FormatMessageFlags dwFlags, string lpSource, int dwMessageId, int dwLanguageId, StringBuilder lpBuffer, int nSize, string Arguments);

		[DllImport("kernel32", SetLastError=true)]
		public static extern int GetTempFileName(string lpPathName, string lpPrefixString, int uUnique, StringBuilder lpTempFileName);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CreatePipe(out IntPtr hReadPipe, out IntPtr hWritePipe, SecurityAttributes lpPipeAttributes, int nSize);

		public enum PipeAccess : uint
		{
			Inbound = 1,

			Outbound = 2,

			Duplex = 3,
		}

		/// <summary>
		/// Byte, Wait and ReadModeByte are all 0, so they are the defaults when left out; for
		/// example, Message | ReadModeMessage | Wait gives 4 | 2 | 0 = 6.
		/// </summary>
		[Flags]
		public enum PipeMode : uint
		{
			Byte		= 0,
			Message		= 4,

			Wait		= 0,
			NoWait		= 1,

			ReadModeByte = 0,
			ReadModeMessage = 2
		}
		

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr CreateNamedPipe(string lpName, PipeAccess dwOpenMode, PipeMode dwPipeMode, uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut, SecurityAttributes lpSecurityAttributes);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ConnectNamedPipe(IntPtr hNamedPipe, OVERLAPPED lpOverlapped);
	}
}
