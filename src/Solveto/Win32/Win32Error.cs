/*
 * Maps between exceptions, HRESULTs and Win32 error codes, and turns system error codes into
 * message text. GetErrorCode tries a Win32Exception's native code first, then the Win32 code
 * packed into the exception's HRESULT, then, for runtime IOExceptions, the thread's last Win32
 * error. Is and IsWin32 compare that result against wanted codes, while MakeHR, GetFacility and
 * GetWin32Error do the bit packing and unpacking.
 */
using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Solveto.Win32
{
    public class Win32Error
    {
        public enum Code
        {
            ERROR_SUCCESS               = 0,
            NO_ERROR                    = 0,
            ERROR_FILE_EXISTS           = 80,
            ERROR_INSUFFICIENT_BUFFER   = 122,
            ERROR_ALREADY_EXISTS        = 183,
            ERROR_NO_MORE_ITEMS         = 259,
            ERROR_INVALID_WINDOW_HANDLE = 1400,
            ERROR_HOTKEY_ALREADY_REGISTERED = 1409,
            RPC_S_SERVER_UNAVAILABLE    = 1722
        }

        public enum Facility
        {
            WIN32 = 0x7,
            INTERNET = 0xC,
            URT = 0x13
        }


        public static Code GetLastWin32Error()
        {
            return (Code)Marshal.GetLastWin32Error();
        }

        public static Code GetErrorCode(Exception e)
        {
            Win32Exception w32ex = e as Win32Exception;
            if (w32ex != null)
            {
                return (Code)w32ex.NativeErrorCode;
            }

            int     hr   = Marshal.GetHRForException(e);
            Code    code = GetWin32Error(hr);
            if (code != Code.ERROR_SUCCESS)
            {
                return code;
            }

            if (e is IOException && GetFacility(hr) == Facility.URT)
            {
                // If the exception is a IOException
                // and the IOException comes from URT
                // we check GetLastWin32Error.
                return (Code)Marshal.GetLastWin32Error();
            }

            // When nothing matches, the failure is logged and ERROR_SUCCESS is returned, which
            // matches none of the listed error codes.
            Logging.Fail(e, "Cannot find Win32Error.Code");
            return Code.ERROR_SUCCESS;
        }

        public static int MakeHR(int win32err)
        {
            return MakeHR((Code)win32err);
        }

        /// <summary>
        /// Puts the code in the low 16 bits with the top word 0x8007, meaning failure with facility
        /// WIN32; ERROR_ALREADY_EXISTS (183) gives 0x800700B7.
        /// </summary>
        public static int MakeHR(Code code)
        {
            return (int)((uint)code | 0x80070000);
        }

        /// <summary>
        /// Takes bits 16 to 27; for 0x800700B7 this is 7, Facility.WIN32.
        /// </summary>
        public static Facility GetFacility(int hr)
        {
            return (Facility)((hr & 0x0FFF0000) >> 16);
        }

        /// <summary>
        /// Returns the low word only when the top word is 0x8007, so 0x800700B7 gives 183 and any
        /// other HRESULT gives ERROR_SUCCESS.
        /// </summary>
        public static Code GetWin32Error(int hr)
        {
            if ((hr & 0xFFFF0000) != 0x80070000)
            {
                return Code.ERROR_SUCCESS;
            }
            return (Code)(hr & 0xFFFF);
        }

        /// <summary>
        /// Reads the last error recorded by a P/Invoke declared with SetLastError, so it must run
        /// right after the failing call, before another call overwrites it.
        /// </summary>
        public static void ThrowIOError()
        {
            Code code = (Code)Marshal.GetLastWin32Error();
            throw new IOException(GetMessage(code), MakeHR(code));
        }

        /// <summary>
        /// FormatMessage fills a buffer of 512 characters from the system message table; a zero
        /// length means no message was produced and null is returned.
        /// </summary>
        public static string GetMessage(Code code)
        {
            StringBuilder buffer = new StringBuilder(512);
            uint len = WinKernel.FormatMessage(
                WinKernel.FormatMessageFlags.FromSystem |
                WinKernel.FormatMessageFlags.FromIgnoreInserts |
                WinKernel.FormatMessageFlags.ArgumentArray,
                null,
                (int)code,
                0,
                buffer,
                buffer.Capacity,
                null);
            return len != 0 ? buffer.ToString() : null;
        }

        public static bool IsWin32(Exception e, int code)
        {
            return Is(e, (Code)code);
        }

        /// <summary>
        /// True if the exception's code equals any listed code; with no codes given the result is
        /// always false.
        /// </summary>
        public static bool Is(Exception e, params Code[] codes)
        {
            Code code = GetErrorCode(e);
            foreach (Code c in codes)
            {
                if (code == c)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Win32 error codes as int constants, for <see cref="Win32Error.IsWin32"/>.
    /// </summary>
    public static class Win32ErrorCode
    {
        public const int ERROR_INVALID_WINDOW_HANDLE = (int)Win32Error.Code.ERROR_INVALID_WINDOW_HANDLE;
        public const int RPC_S_SERVER_UNAVAILABLE = (int)Win32Error.Code.RPC_S_SERVER_UNAVAILABLE;
    }
}
