/*
 * Counts the users of an Internet connection across the whole process. Each WebConnection instance
 * adds one to a shared static count when it is built, first dialing through WinInet if no
 * connection is reported. It takes one off on Dispose, and hangs up when the count reaches zero,
 * but only if this class did the dialing. The counters and the Dialed flag are static, so all
 * instances share one connection state. It also reads and sets WinInet's global offline state and
 * offers it as a toggle Command whose update handler copies that state into the check mark.
 */
namespace Solveto.Net {
	using System;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Win32;
	using Windows.Forms;
	using Windows.Forms.Commands;
	using System.Net;
	using System.Net.NetworkInformation;
	using Debug = System.Logging;

	public class WebConnection : IDisposable {

		static bool HangupOnLastUnuse = true;

		bool fDisposed = false;
		/// <summary>
		/// Set only when Use had to dial, and Unuse hangs up only while it is set, so a connection
		/// that was already up is left alone.
		/// </summary>
		static bool Dialed = false;
		/// <summary>
		/// Number of live users: with two instances it is 2; the first Dispose drops it to 1 with
		/// no hangup, and the second drops it to 0 and hangs up if Dialed is set.
		/// </summary>
		static int UseCount = 0;

		public WebConnection(IWin32Window owner) {
			Use(owner);
		}

		public void Dispose() {
			Debug.Assert(!fDisposed, "fDisposed");
			// A second Dispose returns here, so each instance takes one off UseCount only once.
			if (fDisposed) return;
			fDisposed = true;
			Unuse(null);
			GC.SuppressFinalize(this);
		}


		static void Use(IWin32Window owner) {
			// If AutoDial throws, neither Dialed nor UseCount changes, so a failed constructor
			// leaves the count as it was.
			if (!IsConnected) {
				AutoDial(owner);
				Dialed = true;
			}
			++UseCount;
		}

		static void Unuse(IWin32Window owner) {
			Debug.Assert(UseCount > 0, "UseCount={0}", UseCount);
			if (UseCount <= 0) return;
			--UseCount;
			if (HangupOnLastUnuse && Dialed
					&& (UseCount == 0)) {
				AutoDialHangup();
				Dialed = false;
			}
		}

		static void UnuseAll(IWin32Window owner) {
			if (UseCount <= 0) {
				return;
			}
			// Forcing the count to 1 makes the following Unuse bring it to 0, so it hangs up in
			// one step whatever the count was.
			UseCount = 1;
			Unuse(owner);
		}

		static bool IsConnected {
			get {
				var cs = WinInet.ConnectedState.Unknown;
				return WinInet.InternetGetConnectedState(out cs, 0);
			}
		}

		static bool IsConfigured {
			get { return InternetGetConnectedState(WinInet.ConnectedState.Configured); }
		}

		static bool InternetGetConnectedState(WinInet.ConnectedState state) {
			var cs = WinInet.ConnectedState.Unknown;
			WinInet.InternetGetConnectedState(out cs, 0);
			return ((cs & state) != 0);
		}

		// 自動ダイアルアップ
		static void AutoDial(IWin32Window parent) {
			Trace.WriteLine("Solveto.Web.WebConnection.AutoDial: Connecting...");
			if (!WinInet.InternetAutodial(WinInet.AutoDial.ForceOnline,
					parent != null ? parent.Handle : IntPtr.Zero)) {
				throw new Win32Exception();
			}
			// Dialing can succeed with no connection; if WinInet reports neither a live nor a
			// configured connection, it is thrown as a connect failure.
			if (!IsConnected && !IsConfigured) {
				throw new WebException(
						Properties.Resources.InternetNoDefaultDial,
						WebExceptionStatus.ConnectFailure);
			}
		}

		// 自動ダイアルアップ ハングアップ
		static void AutoDialHangup() {
			if (!WinInet.InternetAutodialHangup(0)) {
				throw new Win32Exception();
			}
		}

		public static bool IsGlobalOffline {
			get {
				WinInet.InternetState flags;
				uint cb = (uint)Marshal.SizeOf(typeof(uint));
				if (!WinInet.InternetQueryOption(IntPtr.Zero,
						WinInet.InternetOption.ConnectedState, out flags, ref cb)) {
					// A failed query is read as online rather than thrown.
					return false;
				}
				return (flags & WinInet.InternetState.DisconnectedByUser) != 0;
			}
			set {
				WinInet.INTERNET_CONNECTED_INFO info = new WinInet.INTERNET_CONNECTED_INFO();
				if (value) {
					info.dwConnectedState = WinInet.InternetState.DisconnectedByUser;
					info.dwFlags = WinInet.ISO.ForceDisconnected;
				} else {
					info.dwConnectedState = WinInet.InternetState.Connected;
					info.dwFlags = WinInet.ISO.None;
				}
				if (!WinInet.InternetSetOption(IntPtr.Zero,
						WinInet.InternetOption.ConnectedState, ref info,
						(uint)Marshal.SizeOf(
							typeof(WinInet.INTERNET_CONNECTED_INFO)))) {
					throw new Win32Exception();
				}
			}
		}

		static Command cmdOffline;
		public static Command OfflineCommand {
			get {
				if (cmdOffline != null) return cmdOffline;
				cmdOffline = new Command("WebConnection.Offline", "オフライン作業(&W)", -1,
					new EventHandler(OnToggleOffline), new EventHandler(OnUpdateOffline), Shortcut.None);
				return cmdOffline;
			}
		}

		static void OnToggleOffline(object sender, EventArgs e) {
			IsGlobalOffline = !IsGlobalOffline;
		}

		static void OnUpdateOffline(object sender, EventArgs e) {
			// Reads cmdOffline directly, since this handler is only registered on that command.
			cmdOffline.Checked = IsGlobalOffline;
		}
	}
}
