/*
 * Adds to DialogContainer a web browser created lazily on first use, placed in the content panel
 * and kept hidden until its first page finishes loading. Document-completed notifications are
 * forwarded to subscribers of WebBrowserDocumentCompleted, and any exception on that path is shown
 * through OnError.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using static System.Logging;

namespace Solveto.Windows.Forms
{
	public partial class WebBrowserDialogContainer : DialogContainer
	{
		public WebBrowserDialogContainer()
		{
			InitializeComponent();
		}

		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				WebBrowser web = _WebBrowser;
				if (web != null)
				{
					web.Dispose();
					_WebBrowser = null;
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		WebBrowser _WebBrowser;
		Uri _NavigateUriOnComplete;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public WebBrowser WebBrowser
		{
			get
			{
				// First access creates the browser and docks it into the content panel; later
				// accesses return the same instance.
				WebBrowser web = _WebBrowser;
				if (web == null)
				{
					web = CreateWebBrowser();
					if (web == null)
					{
						// An override of CreateWebBrowser that returns null makes this property
						// throw.
						throw new InvalidOperationException();
					}
					_WebBrowser = web;
					AddToContent(web);
				}
				return web;
			}
		}

		[Localizable(false)]
		[DefaultValue(false)]
		public bool WebBrowserVisible
		{
			get
			{
				// Reading never creates the browser: with no browser the answer is false.
				WebBrowser web = _WebBrowser;
				if (web == null)
				{
					return false;
				}
				return web.Visible;
			}
			set
			{
				if (value)
				{
					WebBrowser.Visible = true;
				}
				else
				{
					// Hiding never creates a browser, while showing does.
					WebBrowser web = _WebBrowser;
					if (web != null)
					{
						web.Visible = false;
					}
				}
			}
		}

		protected virtual WebBrowser CreateWebBrowser()
		{
			WebBrowser web = new WebBrowser();
			try
			{
				// Shortcuts, the context menu and script error prompts are turned off, and the
				// control starts hidden.
				web.WebBrowserShortcutsEnabled = false;
				web.ScriptErrorsSuppressed = true;
				web.IsWebBrowserContextMenuEnabled = false;
				web.Visible = false;
				web.DocumentCompleted += OnWebBrowserDocumentCompleted;

				return web;
			}
			catch
			{
				// Disposes the half-configured browser if a setting throws, then rethrows.
				web.Dispose();
				throw;
			}
		}

		public void NavigateWebBrowser(Uri uri)
		{
			ValidateArgumentIsNotNull(uri, "uri");

			Verbose("NavigateWebBrowser({0})", uri);

			WebBrowser web = WebBrowser;
			if (web == null)
			{
				Fail("WebBrowser");
				throw new InvalidOperationException();
			}

			web.Navigate(uri);
		}

		const string WebBrowserDocumentCompletedKey = "WebBrowserDocumentCompleted";

		public event WebBrowserDocumentCompletedEventHandler WebBrowserDocumentCompleted
		{
			add
			{
				Events.AddHandler(WebBrowserDocumentCompletedKey, value);
			}
			remove
			{
				Events.RemoveHandler(WebBrowserDocumentCompletedKey, value);
			}
		}

		void OnWebBrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			try
			{
				Verbose("OnWebBrowserDocumentCompleted({0})", e.Url);

				WebBrowser web = _WebBrowser;
				Assert(web != null, "WebBrowser");

				if (_NavigateUriOnComplete != null)
				{
					Uri uri = e.Url;
					Assert(uri.AbsoluteUri == "about:blank", "Uri={0}", uri);

					web.Visible = true;
					web.Focus();

					uri = _NavigateUriOnComplete;
					_NavigateUriOnComplete = null;
					web.Navigate(uri);
				}
				else
				{
					// The first completed document reveals and focuses the browser; later ones
					// leave visibility alone.
					if (!web.Visible)
					{
						web.Visible = true;
						web.Focus();
					}

					// Subscribers registered through the event accessors above are read from
					// Events under the same key.
					WebBrowserDocumentCompletedEventHandler eh = Events[WebBrowserDocumentCompletedKey] as WebBrowserDocumentCompletedEventHandler;
					if (eh != null)
					{
						eh(sender, e);
					}
				}
			}
			catch (Exception err)
			{
				// Exceptions from subscribers are caught here and shown by OnError.
				OnError(err);
			}
		}
	}
}
