/*
 * P/Invoke declarations for wininet.dll, together with the flag enums and structures its functions
 * take: connected-state queries and changes, autodial and hang-up, the URL cache, and cookies.
 * Nothing here holds state or calls anything itself, so callers must pair the functions, for
 * example FindFirstUrlCacheEntry, then FindNextUrlCacheEntry in a loop, then FindCloseUrlCache on
 * the returned handle. Every import sets SetLastError, so after a false or zero result the Win32
 * error can be read with Marshal.GetLastWin32Error. No CharSet is given, so strings are marshalled
 * as ANSI and the ANSI entry points are bound.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Solveto.Win32 {
    #region Wininet

    class WinInet {
        /// <summary>
        /// The classic Windows path length limit in characters, usable as the capacity of file-name
        /// buffers.
        /// </summary>
        public const int MAX_PATH = 260;

        #region Internet Connected State
        /// <summary>
        /// Connection state values read by InternetQueryOption and written through
        /// INTERNET_CONNECTED_INFO. Because the enum is marked [Flags], values can be combined.
        /// </summary>
        [Flags]
        public enum InternetState : uint {
            Connected = 0x00000001,
            Disconnected = 0x00000002,
            DisconnectedByUser = 0x00000010,
            Idle = 0x00000100,
            Busy = 0x00000200
        }

        /// <summary>
        /// Returned through InternetGetConnectedState's out parameter. Several bits can be set at
        /// once, for example Lan | Proxy.
        /// </summary>
        [Flags]
        public enum ConnectedState : uint {
            //no state known yet.
            Unknown = 0x00000000,
            //local system uses a modem to connect to the internet.
            Modem = 0x00000001,
            //Local system uses a LAN to connect to the internet.
            Lan = 0x00000002,
            //Local system uses a proxy server to connect to the internet.
            Proxy = 0x00000004,
            //Local system's modem is busy with a non-Internet connection.
            ModemBusy = 0x00000008,
            //Local system is RAS-installed.
            RasInstalled = 0x00000010,
            //Local system is in offline mode.
            Offline = 0x00000020,
            //Local system has a valid connection to the Internet, but it might or might not
            //be currently connected.
            Configured = 0x00000040
        }
        #endregion

        #region Internet Option

        /// <summary>
        /// Option selector for InternetQueryOption and InternetSetOption; only the connected-state
        /// option is declared.
        /// </summary>
        [Flags]
        public enum InternetOption : uint {
            ConnectedState = 50
        }

        /// <summary>
        /// Payload for InternetSetOption with InternetOption.ConnectedState. It holds two 32-bit
        /// fields, so its size, and the dwBufferLength to pass, is 8 bytes.
        /// </summary>
        public struct INTERNET_CONNECTED_INFO {
            public InternetState dwConnectedState;
            public ISO dwFlags;
        }
        #endregion

        #region Auto Dial
        /// <summary>
        /// Flags for InternetAutodial that combine with OR, for example ForceOnline |
        /// ForceUnattended = 0x03.
        /// </summary>
        [Flags]
        public enum AutoDial : uint {
            ForceOnline = 0x01,
            ForceUnattended = 0x02,
            FialIfSecurityCheck = 0x04,
            OverrideNetPresent = 0x08,
        }
        #endregion

        #region Cache
        /// <summary>
        /// Cache entry kinds passed to CommitUrlCacheEntry and read back in
        /// INTERNET_CACHE_ENTRY_INFO.
        /// </summary>
        [Flags]
        public enum CacheEntryType : uint {
            NORMAL_CACHE_ENTRY = 0x00000001,
            STICKY_CACHE_ENTRY = 0x00000004,
            EDITED_CACHE_ENTRY = 0x00000008,
            TRACK_OFFLINE_CACHE_ENTRY = 0x00000010,
            TRACK_ONLINE_CACHE_ENTRY = 0x00000020,
            SPARSE_CACHE_ENTRY = 0x00010000,
            COOKIE_CACHE_ENTRY = 0x00100000,
            URLHISTORY_CACHE_ENTRY = 0x00200000
        }

        /// <summary>
        /// Layout of the entries that FindFirstUrlCacheEntry and FindNextUrlCacheEntry write into a
        /// raw IntPtr buffer, so reading an entry means marshalling that buffer into this struct.
        /// The item size is split into two halves, dwSizeHigh * 2^32 + dwSizeLow: high 1 and low 16
        /// give 4294967312 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 80)]
        public struct INTERNET_CACHE_ENTRY_INFO {
            //Structure Size
            public uint dwStructSize; 
            //file path to the filename of the object in the cache file
            public string lpszSourceUrlName; 
            //file path to the directory and filename of the file on diskthat
            //serves as local storage for the object.
            public string lpszLocalFileName;  
            //Bitmask flags that identify the type of cache entry.
            public CacheEntryType CacheEntryType;
            //The number of times the item has been retrieved.
            public uint dwUseCount;  
            //Reserved
            public uint dwHitRate; 
            //low 32bit value of the size of the cached item.
            public uint dwSizeLow;
            //high 32bit value of the size of the cached item. 
            public uint dwSizeHigh;
            //The last modified time of the cached item.
            public long LastModifiedTime; 
            //The expiration time of the item.
            public long ExpireTime; 
            //The last access time of the item.
            public long LastAccessTime; 
            //Reserved.
            public long LastSyncTime; 
            //Header Info when look up on the net.
            public IntPtr lpHeaderInfo;
            //Size of the header info.
            public uint dwHeaderInfoSize;
            //If the url is an ending with pattern like "*.htm"
            //then this is the file extension of it.
            public string lpszFileExtension; 
            //Reserved.
            public uint dwExemptDelta; 
        }

        #endregion

        #region ISO 
        /// <summary>
        /// Flags carried in INTERNET_CONNECTED_INFO.dwFlags; None (zero) sets no flag.
        /// </summary>
        [Flags]
        public enum ISO : uint {
            ForceDisconnected = 0x00000001,
            None = 0x00000000
        }
        #endregion

        
        /// <summary>
        /// lpdwBufferLength passes the buffer size in bytes, which is 4 for the uint-backed
        /// InternetState, and receives the size actually written.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetQueryOption(IntPtr hInternet, InternetOption dwOption, out InternetState dwState, ref uint lpdwBufferLength);

        /// <summary>
        /// dwBufferLength is the size of INTERNET_CONNECTED_INFO, which is 8 bytes.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetSetOption(IntPtr hInternet, InternetOption dwOption, ref INTERNET_CONNECTED_INFO pConnectedInfo, uint dwBufferLength);

        /// <summary>
        /// Returns true when a connection is reported, with the details in dwFlags; dwReserved must
        /// be 0.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetGetConnectedState(out ConnectedState dwFlags, uint dwReserved);

        /// <summary>
        /// Starts the default dial-up connection. hwndParent owns any dialog that is shown, and
        /// IntPtr.Zero means no owner.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetAutodial(AutoDial dwFlags, IntPtr hwndParent);

        /// <summary>
        /// Hangs up a connection started by autodial; dwReserved must be 0.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetAutodialHangup(uint dwReserved);

        /// <summary>
        /// Reserves a local file for a URL and writes its path into lpszFileName, which needs room
        /// for MAX_PATH characters. The caller writes that file and then registers it with
        /// CommitUrlCacheEntry.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool CreateUrlCacheEntry(
            string lpszUrlName,
            uint dwExpectedFileSize,
            string lpszFileExtension,
            StringBuilder lpszFileName,
            uint dwReserved);

        /// <summary>
        /// Registers the file from CreateUrlCacheEntry under the URL. The two times are FILETIME
        /// values held in 64-bit integers.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool CommitUrlCacheEntry(
            string lpszUrlName,
            string lpszLocalFileName,
            Int64 ExpireTime,
            Int64 LastModifiedTime,
            CacheEntryType CacheEntryType,
            string lpHeaderInfo,
            uint dwHeaderSize,
            string lpszFileExtension,
            string lpszOriginalUrl
            );

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool DeleteUrlCacheEntry(
            string lpszUrlName);

        /// <summary>
        /// When the buffer is too small, this call fails and puts the size it needs into
        /// lpdwFirstCacheEntryInfoBufferSize, so callers retry with a buffer of that size. The
        /// returned handle must later be passed to FindCloseUrlCache.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern IntPtr FindFirstUrlCacheEntry(
            string lpszUrlSearchPattern,
            IntPtr lpFirstCacheEntryInfo,
            ref uint lpdwFirstCacheEntryInfoBufferSize);

        /// <summary>
        /// Returns false at the end of the enumeration and also when the buffer is too small; the
        /// last error tells these cases apart.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool FindNextUrlCacheEntry(
            IntPtr hEnumHandle,
            IntPtr lpNextCacheEntryInfo,
            ref uint lpdwNextCacheEntryInfoBufferSize);

        /// <summary>
        /// Releases the handle returned by FindFirstUrlCacheEntry.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool FindCloseUrlCache(IntPtr hEnumHandle);

        /// <summary>
        /// lpdwSize goes both ways: it holds the StringBuilder capacity on entry and the length
        /// needed or written on return, so a call with a too-small buffer can be retried.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetGetCookie(
            string lpszUrlName,
            string lpszCookieName,
            StringBuilder lpszCookieData,
            ref Int32 lpdwSize);

        /// <summary>
        /// Stores a cookie for the given URL; this is the write counterpart of InternetGetCookie.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetSetCookie(string lpszUrl,
            string lpszCookieName,
            string lpszCookieData);
    }

    #endregion Wininet
}
