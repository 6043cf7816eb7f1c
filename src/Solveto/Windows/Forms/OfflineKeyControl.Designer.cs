namespace Solveto.Windows.Forms
{
	partial class OfflineKeyControl
	{
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OfflineKeyControl));
			this.label1 = new System.Windows.Forms.Label();
			this._TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.label2 = new System.Windows.Forms.Label();
			this._MacAddress = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this._MailAddress = new System.Windows.Forms.TextBox();
			this._ProductKey = new System.Windows.Forms.TextBox();
			this._OfflineKeyLink = new System.Windows.Forms.LinkLabel();
			this._TableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this._TableLayoutPanel.SetColumnSpan(this.label1, 2);
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// _TableLayoutPanel
			// 
			this._TableLayoutPanel.AccessibleDescription = null;
			this._TableLayoutPanel.AccessibleName = null;
			resources.ApplyResources(this._TableLayoutPanel, "_TableLayoutPanel");
			this._TableLayoutPanel.BackgroundImage = null;
			this._TableLayoutPanel.Controls.Add(this.label1, 0, 0);
			this._TableLayoutPanel.Controls.Add(this.label2, 0, 1);
			this._TableLayoutPanel.Controls.Add(this._MacAddress, 1, 1);
			this._TableLayoutPanel.Controls.Add(this.label3, 0, 2);
			this._TableLayoutPanel.Controls.Add(this.button1, 0, 3);
			this._TableLayoutPanel.Controls.Add(this.label4, 0, 4);
			this._TableLayoutPanel.Controls.Add(this.label5, 0, 5);
			this._TableLayoutPanel.Controls.Add(this._MailAddress, 1, 4);
			this._TableLayoutPanel.Controls.Add(this._ProductKey, 1, 5);
			this._TableLayoutPanel.Controls.Add(this._OfflineKeyLink, 2, 2);
			this._TableLayoutPanel.Font = null;
			this._TableLayoutPanel.Name = "_TableLayoutPanel";
			// 
			// label2
			// 
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Font = null;
			this.label2.Name = "label2";
			// 
			// _MacAddress
			// 
			this._MacAddress.AccessibleDescription = null;
			this._MacAddress.AccessibleName = null;
			resources.ApplyResources(this._MacAddress, "_MacAddress");
			this._MacAddress.BackgroundImage = null;
			this._MacAddress.Font = null;
			this._MacAddress.Name = "_MacAddress";
			this._MacAddress.ReadOnly = true;
			// 
			// label3
			// 
			this.label3.AccessibleDescription = null;
			this.label3.AccessibleName = null;
			resources.ApplyResources(this.label3, "label3");
			this.label3.Font = null;
			this.label3.Name = "label3";
			// 
			// button1
			// 
			this.button1.AccessibleDescription = null;
			this.button1.AccessibleName = null;
			resources.ApplyResources(this.button1, "button1");
			this.button1.BackgroundImage = null;
			this.button1.Font = null;
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.OnCopyUrlToClipboard);
			// 
			// label4
			// 
			this.label4.AccessibleDescription = null;
			this.label4.AccessibleName = null;
			resources.ApplyResources(this.label4, "label4");
			this.label4.Font = null;
			this.label4.Name = "label4";
			// 
			// label5
			// 
			this.label5.AccessibleDescription = null;
			this.label5.AccessibleName = null;
			resources.ApplyResources(this.label5, "label5");
			this.label5.Font = null;
			this.label5.Name = "label5";
			// 
			// _MailAddress
			// 
			this._MailAddress.AccessibleDescription = null;
			this._MailAddress.AccessibleName = null;
			resources.ApplyResources(this._MailAddress, "_MailAddress");
			this._MailAddress.BackgroundImage = null;
			this._MailAddress.Font = null;
			this._MailAddress.Name = "_MailAddress";
			// 
			// _ProductKey
			// 
			this._ProductKey.AccessibleDescription = null;
			this._ProductKey.AccessibleName = null;
			resources.ApplyResources(this._ProductKey, "_ProductKey");
			this._ProductKey.BackgroundImage = null;
			this._ProductKey.Font = null;
			this._ProductKey.Name = "_ProductKey";
			// 
			// _OfflineKeyLink
			// 
			this._OfflineKeyLink.AccessibleDescription = null;
			this._OfflineKeyLink.AccessibleName = null;
			resources.ApplyResources(this._OfflineKeyLink, "_OfflineKeyLink");
			this._OfflineKeyLink.Font = null;
			this._OfflineKeyLink.Name = "_OfflineKeyLink";
			this._TableLayoutPanel.SetRowSpan(this._OfflineKeyLink, 2);
			this._OfflineKeyLink.TabStop = true;
			this._OfflineKeyLink.UseMnemonic = false;
			this._OfflineKeyLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnOfflineKeyLinkClicked);
			// 
			// OfflineKeyControl
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.Controls.Add(this._TableLayoutPanel);
			this.Font = null;
			this.Name = "OfflineKeyControl";
			this._TableLayoutPanel.ResumeLayout(false);
			this._TableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TableLayoutPanel _TableLayoutPanel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox _MacAddress;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.LinkLabel _OfflineKeyLink;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox _MailAddress;
		private System.Windows.Forms.TextBox _ProductKey;
	}
}
