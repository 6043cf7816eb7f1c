/*
 * Shows a modal About dialog that also handles product registration. The product details and
 * registration state come from ProductAssembly.Default. The checked radio button decides what the
 * OK button of the WebBrowserDialogContainer does. Register and Unregister send the embedded
 * browser to a redirect page carrying the mail address and physical address, Offline shows an
 * OfflineKeyControl, and the default choice sets OK's DialogResult. The form listens to
 * ProductAssembly.StateChanged from construction until Dispose, so each state change resets the
 * controls through UpdateProductState, and finished browser pages are handed back to
 * ProductAssembly.
 */
using Solveto.Properties;
using System;
using System.Windows.Forms;
using Debug = System.Logging;
namespace Solveto.Windows.Forms
{
	public class AboutForm : Form
	{
		private System.Windows.Forms.Label _ProductNameLabel;
		private System.Windows.Forms.RadioButton _NopButton;
		private System.Windows.Forms.RadioButton _RegisterButton;
		private System.Windows.Forms.RadioButton _OfflineButton;
		private System.Windows.Forms.RadioButton _UnregisterButton;
		private System.Windows.Forms.Label _RegisterStateLabel;
		private System.Windows.Forms.LinkLabel _BuyLink;
		private System.Windows.Forms.Label _RegisterInstructionLabel;
		private System.Windows.Forms.Label _CopyrightLabel;
		private System.Windows.Forms.FlowLayoutPanel _FlowLayoutPanel;
		private System.Windows.Forms.TableLayoutPanel _TableLayoutPanel;

		private WebBrowserDialogContainer _DialogContainer;
		/// <summary>
		/// Stays null until NavigateToOfflineKeyPage first creates it and adds it to the content
		/// panel.
		/// </summary>
		private OfflineKeyControl _OfflineKeyControl;

		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
			this._DialogContainer = new global::Solveto.Windows.Forms.WebBrowserDialogContainer();
			this._TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this._FlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
			this._ProductNameLabel = new System.Windows.Forms.Label();
			this._RegisterStateLabel = new System.Windows.Forms.Label();
			this._BuyLink = new System.Windows.Forms.LinkLabel();
			this._RegisterInstructionLabel = new System.Windows.Forms.Label();
			this._NopButton = new System.Windows.Forms.RadioButton();
			this._RegisterButton = new System.Windows.Forms.RadioButton();
			this._OfflineButton = new System.Windows.Forms.RadioButton();
			this._UnregisterButton = new System.Windows.Forms.RadioButton();
			this._CopyrightLabel = new System.Windows.Forms.Label();
			this._DialogContainer.ContentPanel.SuspendLayout();
			this._TableLayoutPanel.SuspendLayout();
			this._FlowLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _DialogContainer.ContentPanel
			// 
			this._DialogContainer.ContentPanel.Controls.Add(_TableLayoutPanel);
			resources.ApplyResources(this._DialogContainer.ContentPanel, "_DialogContainer.ContentPanel");
			this._DialogContainer.ContentPanel.Name = "ContentPanel";
			this._DialogContainer.OKButtonDialogResult = System.Windows.Forms.DialogResult.None;
			resources.ApplyResources(_DialogContainer, "_DialogContainer");
			this._DialogContainer.Name = "_DialogContainer";
			this._DialogContainer.WebBrowserVisible = false;
			this._DialogContainer.OK += new System.EventHandler(OnOK);
			this._DialogContainer.WebBrowserDocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(OnWebBrowserDocumentCompleted);
			// 
			// _TableLayoutPanel
			// 
			resources.ApplyResources(this._TableLayoutPanel, "_TableLayoutPanel");
			this._TableLayoutPanel.Controls.Add(this._FlowLayoutPanel, 0, 0);
			this._TableLayoutPanel.Controls.Add(this._CopyrightLabel, 0, 1);
			this._TableLayoutPanel.Name = "_TableLayoutPanel";
			// 
			// _FlowLayoutPanel
			// 
			this._FlowLayoutPanel.Controls.Add(_ProductNameLabel);
			this._FlowLayoutPanel.Controls.Add(_RegisterStateLabel);
			this._FlowLayoutPanel.Controls.Add(_BuyLink);
			this._FlowLayoutPanel.Controls.Add(_RegisterInstructionLabel);
			this._FlowLayoutPanel.Controls.Add(_NopButton);
			this._FlowLayoutPanel.Controls.Add(_RegisterButton);
			this._FlowLayoutPanel.Controls.Add(_OfflineButton);
			this._FlowLayoutPanel.Controls.Add(_UnregisterButton);
			resources.ApplyResources(this._FlowLayoutPanel, "_FlowLayoutPanel");
			this._FlowLayoutPanel.Name = "_FlowLayoutPanel";
			// 
			// _ProductNameLabel
			// 
			resources.ApplyResources(this._ProductNameLabel, "_ProductNameLabel");
			this._ProductNameLabel.Name = "_ProductNameLabel";
			// 
			// _RegisterStateLabel
			// 
			resources.ApplyResources(this._RegisterStateLabel, "_RegisterStateLabel");
			this._RegisterStateLabel.Name = "_RegisterStateLabel";
			// 
			// _BuyLink
			// 
			resources.ApplyResources(this._BuyLink, "_BuyLink");
			this._BuyLink.Name = "_BuyLink";
			this._BuyLink.TabStop = true;
			this._BuyLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(OnBuyLinkClicked);
			// 
			// _RegisterInstructionLabel
			// 
			resources.ApplyResources(this._RegisterInstructionLabel, "_RegisterInstructionLabel");
			this._RegisterInstructionLabel.Name = "_RegisterInstructionLabel";
			// 
			// _NopButton
			// 
			resources.ApplyResources(this._NopButton, "_NopButton");
			this._NopButton.Checked = true;
			this._NopButton.Name = "_NopButton";
			this._NopButton.TabStop = true;
			this._NopButton.UseVisualStyleBackColor = true;
			// 
			// _RegisterButton
			// 
			resources.ApplyResources(this._RegisterButton, "_RegisterButton");
			this._RegisterButton.Name = "_RegisterButton";
			this._RegisterButton.UseVisualStyleBackColor = true;
			// 
			// _OfflineButton
			// 
			resources.ApplyResources(this._OfflineButton, "_OfflineButton");
			this._OfflineButton.Name = "_OfflineButton";
			this._OfflineButton.UseVisualStyleBackColor = true;
			// 
			// _UnregisterButton
			// 
			resources.ApplyResources(this._UnregisterButton, "_UnregisterButton");
			this._UnregisterButton.Name = "_UnregisterButton";
			this._UnregisterButton.UseVisualStyleBackColor = true;
			// 
			// _CopyrightLabel
			// 
			resources.ApplyResources(this._CopyrightLabel, "_CopyrightLabel");
			this._CopyrightLabel.Name = "_CopyrightLabel";
			// 
			// AboutForm
			// 
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, "$this");
			Controls.Add(_DialogContainer);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AboutForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			this._DialogContainer.ContentPanel.ResumeLayout(false);
			this._TableLayoutPanel.ResumeLayout(false);
			this._TableLayoutPanel.PerformLayout();
			this._FlowLayoutPanel.ResumeLayout(false);
			this._FlowLayoutPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		public AboutForm()
		{
			InitializeComponent();
			ProductAssembly.StateChanged += OnProductStateChanged;
		}

		protected override void Dispose(bool disposing)
		{
			// The handler is on a static event that would otherwise keep this form referenced
			// after it closes.
			ProductAssembly.StateChanged -= OnProductStateChanged;
			base.Dispose(disposing);
		}

		public static void ShowAboutForm(IWin32Window owner)
		{
			using (var form = new AboutForm())
				form.ShowDialog(owner);
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!DesignMode) {
				var info = ProductAssembly.Default;
				Debug.Assert(info != null, "ProductInformation");
				// The title text from resources is used as a format string, with the product title
				// as {0}.
				Text = string.Format(Text, info.Title);
				this._ProductNameLabel.Text = info.TitleLong;
				this._CopyrightLabel.Text = info.Copyright;
				UpdateProductState();
			}
			base.OnLoad(e);
		}

		private void OnError(Exception err)
		{
			ApplicationHelper.ShowError(this, err);
		}

		private Button OKButton
		{
			get { return this._DialogContainer.OKButton; }
		}

		private bool EnableOKButton
		{
			get { return OKButton.Enabled; }
			set { OKButton.Enabled = value; }
		}

		private void AddToContent(Control c)
		{
			this._DialogContainer.AddToContent(c);
		}

		private void OnProductStateChanged(object sender, EventArgs e)
		{
			// If the form was disposed while still subscribed, the handler removes itself instead
			// of touching disposed controls.
			if (IsDisposed) {
				Debug.Fail("Forgot to turn off event listening?");
				ProductAssembly.StateChanged -= OnProductStateChanged;
				return;
			}
			UpdateProductState();
		}

		private void UpdateProductState()
		{
			var wb = this._DialogContainer;
			// Resets to the first page: browser and offline key control hidden and OK enabled.
			wb.WebBrowserVisible = false;
			var okc = this._OfflineKeyControl;
			if (okc != null) okc.Visible = false;

			EnableOKButton = true;

			var info = ProductAssembly.Default;
			Debug.Assert(info != null, "ProductAssembly");

			this._RegisterStateLabel.Text = info.RegistrationStateText;

			var isRegistered = info.IsRegistered;
			this._BuyLink.Visible = !isRegistered;
			this._RegisterInstructionLabel.Visible = !isRegistered;
			// Register and Offline apply only when unregistered and Unregister only when
			// registered, and the selection goes back to the no-op button.
			this._RegisterButton.Enabled = !isRegistered;
			this._OfflineButton.Enabled = !isRegistered;
			this._UnregisterButton.Enabled = isRegistered;

			this._NopButton.Checked = true;
		}

		private void OnBuyLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try {
				ProductAssembly.Default.GoToRedir("Buy");
			} catch (Exception err) {
				OnError(err);
			}
		}

		private void OnOK(object sender, EventArgs e)
		{
			try {
				var okc = this._OfflineKeyControl;
				// While the offline key page is shown, OK validates the key instead of reading the
				// radio buttons.
				if (okc != null && okc.Visible) {
					okc.ValidateRegistration();
				} else if (this._RegisterButton.Checked) {
					NavigateToProductNameCategory("Register");
				} else if (this._UnregisterButton.Checked) {
					// With the secret key held, Unregister clears the registrations locally after
					// a Yes instead of opening the page.
					if (ApplicationHelper.IsSecretKeyPressed) {
						if (MessageBox.Show(this,
							Properties.Resources.RegisterConfirmClear,
							Text, MessageBoxButtons.YesNo,
							MessageBoxIcon.Question) == DialogResult.Yes) {
							ProductAssembly.Default.ClearRegistrations();
						}
					} else {
						NavigateToProductNameCategory("Unregister");
					}
				} else if (this._OfflineButton.Checked) {
					NavigateToOfflineKeyPage();
				} else
					OKButton.DialogResult = DialogResult.OK;
			} catch (Exception err) {
				OnError(err);
			}
		}

		private void NavigateToProductNameCategory(string productNameCategory)
		{
			var info = ProductAssembly.Default;
			Debug.Assert(info != null, "ProductAssembly");

			string macAddr = ProductAssembly.GetPhysicalAddress();
			var uri = ProductAssembly.Default.GetRedirUri(productNameCategory, "email=" + info.MailAddress, "mid=" + macAddr);

			this._DialogContainer.NavigateWebBrowser(uri);
			// OK stays disabled while the browser page is shown, until UpdateProductState enables
			// it again.
			EnableOKButton = false;
		}

		private void OnWebBrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			var info = ProductAssembly.Default;
			Debug.Assert(info != null, "ProductAssembly");

			info.OnWebBrowserDocumentCompleted(this._DialogContainer.WebBrowser, e);
		}

		private void NavigateToOfflineKeyPage()
		{
			var c = this._OfflineKeyControl;
			if (c == null) {
				this._OfflineKeyControl = c = new OfflineKeyControl();
				AddToContent(c);
			}
			c.Visible = true;
		}
	}
}
