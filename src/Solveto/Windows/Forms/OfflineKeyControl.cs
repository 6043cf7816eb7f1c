/*
 * Shows this machine's physical address and a link built from it, lets the user copy or open that
 * link, and passes the entered mail address and product key on for registration. OnLoad sets the
 * address, the link and _OfflineKeyUri outside design mode, and the click handlers rely on that
 * state.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Solveto.Windows.Forms
{
	public partial class OfflineKeyControl : UserControl
	{
		private Uri _OfflineKeyUri;

		public OfflineKeyControl()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnLoad(EventArgs e)
		{
			if(!DesignMode) {
				var pa = Properties.ProductAssembly.Default;
				Logging.Assert(pa!=null, "ProductAssembly");

				var mac = Properties.ProductAssembly.GetPhysicalAddress();
				this._MacAddress.Text = mac;
				
				// The link's query carries the physical address as "mid=" followed by its value.
				_OfflineKeyUri = pa.GetRedirUri(
					"OfflineKey",
					"mid=" + mac);
				_OfflineKeyLink.Text = _OfflineKeyUri.ToString();
				_MailAddress.Focus();
			}

			base.OnLoad(e);
		}

		private void OnCopyUrlToClipboard(object sender, EventArgs e)
		{
			// The label text is the URI string assigned in OnLoad, so it is what gets copied.
			Clipboard.SetDataObject(_OfflineKeyLink.Text);
		}

		private void OnOfflineKeyLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Solveto.Win32.WebBrowserWindow.GoToWeb(_OfflineKeyUri);
		}

		public void ValidateRegistration()
		{
			var pa = Solveto.Properties.ProductAssembly.Default;
			Logging.Assert(pa != null, "ProductAssembly");

			var mail = _MailAddress.Text.Trim();
			var offlineKey = "";
			var productKey = _ProductKey.Text.Trim();

			// The offline key argument is always passed as an empty string from this control.
			pa.ValidateRegistration(mail, offlineKey, productKey);
		}
	}
}
