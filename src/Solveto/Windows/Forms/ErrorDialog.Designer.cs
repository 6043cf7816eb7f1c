namespace Solveto.Windows.Forms
{
	partial class ErrorDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorDialog));
			this._DialogContainer = new Solveto.Windows.Forms.WebBrowserDialogContainer();
			this._TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this._IconPictureBox = new System.Windows.Forms.PictureBox();
			this._MessageLabel = new System.Windows.Forms.Label();
			this._SendLabel = new System.Windows.Forms.Label();
			this._DetailTextBox = new System.Windows.Forms.TextBox();
			this._DialogContainer.ContentPanel.SuspendLayout();
			this._TableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._IconPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _DialogContainer.ContentPanel
			// 
			this._DialogContainer.ContentPanel.Controls.Add(this._TableLayoutPanel);
			resources.ApplyResources(this._DialogContainer.ContentPanel, "_DialogContainer.ContentPanel");
			this._DialogContainer.ContentPanel.Name = "ContentPanel";
			// 
			// _DialogContainer
			// 
			resources.ApplyResources(this._DialogContainer, "_DialogContainer");
			this._DialogContainer.Name = "_DialogContainer";
			this._DialogContainer.OKButtonDialogResult = System.Windows.Forms.DialogResult.None;
			this._DialogContainer.OKButtonText = "送信";
			this._DialogContainer.OK += new System.EventHandler(this.OnOK);
			this._DialogContainer.WebBrowserDocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.OnWebBrowserDocumentCompleted);
			// 
			// _TableLayoutPanel
			// 
			resources.ApplyResources(this._TableLayoutPanel, "_TableLayoutPanel");
			this._TableLayoutPanel.Controls.Add(this._IconPictureBox, 0, 0);
			this._TableLayoutPanel.Controls.Add(this._MessageLabel, 1, 0);
			this._TableLayoutPanel.Controls.Add(this._SendLabel, 1, 2);
			this._TableLayoutPanel.Controls.Add(this._DetailTextBox, 1, 1);
			this._TableLayoutPanel.Name = "_TableLayoutPanel";
			// 
			// _IconPictureBox
			// 
			resources.ApplyResources(this._IconPictureBox, "_IconPictureBox");
			this._IconPictureBox.Name = "_IconPictureBox";
			this._IconPictureBox.TabStop = false;
			// 
			// _MessageLabel
			// 
			resources.ApplyResources(this._MessageLabel, "_MessageLabel");
			this._MessageLabel.Name = "_MessageLabel";
			this._MessageLabel.UseMnemonic = false;
			// 
			// _SendLabel
			// 
			resources.ApplyResources(this._SendLabel, "_SendLabel");
			this._SendLabel.Name = "_SendLabel";
			this._SendLabel.UseMnemonic = false;
			// 
			// _DetailTextBox
			// 
			resources.ApplyResources(this._DetailTextBox, "_DetailTextBox");
			this._DetailTextBox.Name = "_DetailTextBox";
			this._DetailTextBox.ReadOnly = true;
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ControlBox = false;
			this.Controls.Add(this._DialogContainer);
			this.Name = "ErrorDialog";
			this._DialogContainer.ContentPanel.ResumeLayout(false);
			this._TableLayoutPanel.ResumeLayout(false);
			this._TableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._IconPictureBox)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private System.Windows.Forms.PictureBox _IconPictureBox;
		private System.Windows.Forms.Label _MessageLabel;
		private System.Windows.Forms.Label _SendLabel;
		private System.Windows.Forms.TableLayoutPanel _TableLayoutPanel;
		private System.Windows.Forms.TextBox _DetailTextBox;
		private Solveto.Windows.Forms.WebBrowserDialogContainer _DialogContainer;
	}
}
