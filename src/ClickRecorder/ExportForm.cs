/*
 * Runs a modal dialog that exports recorded capture items through one of several document writers,
 * either to a file or to the clipboard. Opening the dialog restores the last writer, image codec
 * and open-after-save choice from the settings. Each change of writer or item scope re-runs
 * SetEnabled, which enables only the controls the chosen writer supports. Pressing Save or Copy
 * stores the settings and configures the writer. The chosen items are then written one by one
 * under a progress form, and the writer is closed even if a write fails.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using ClickRecorder.DocWriter;
using ClickRecorder.Properties;
using Solveto;
using Solveto.Win32;
using Solveto.Windows.Forms;

namespace ClickRecorder
{
	public class ExportForm : Form
	{
		/// <summary>
		/// The writers are added in a fixed order, and list positions match DocWriters indexes. The
		/// three Word entries differ only in how pictures are handled.
		/// </summary>
		public ExportForm(MainForm form)
		{
			InitializeComponent();
			MainForm = form;
			ArrayList writers = new ArrayList();
			writers.Add(new DocTextWriter());
			writers.Add(new DocImageWriter());
			writers.Add(new DocWordWriter(DocWordWriter.PictureMode.Embed));
			writers.Add(new DocWordWriter(DocWordWriter.PictureMode.Link));
			writers.Add(new DocWordWriter(DocWordWriter.PictureMode.LinkAndEmbed));
			writers.Add(new DocHtmlWriter());
			writers.Add(new DocRtfWriter());
			DocWriters = (DocWriter.DocWriter[]) writers.ToArray(typeof (DocWriter.DocWriter));
			lstWriters.DataSource = DocWriters;
		}
		public enum ExportMethod
		{
			TextOnly,
			ImageOnly,
			Rtf,
			Html,
		}

		DocWriter.DocWriter[] DocWriters;
		MainForm MainForm;
		CaptureOptions CaptureOptions
		{
			get { return MainForm.CaptureOptions; }
		}

		/// <summary>
		/// Chooses which button Enter presses: Copy when true, Save otherwise.
		/// </summary>
		public bool IsDefaultClipboard
		{
			set { AcceptButton = value ? bCopy : bOK; }
		}

		public DialogResult ShowDialog(bool fClipboard)
		{
			IsDefaultClipboard = fClipboard;
			return ShowDialog(MainForm);
		}

		/// <summary>
		/// The using block disposes the form once the modal loop returns.
		/// </summary>
		public static void ShowExportForm(MainForm form, bool fClipboard)
		{
			using (ExportForm export = new ExportForm(form))
				export.ShowDialog(fClipboard);
		}
		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		Button bImgFileOptions;
		Label label1;
		ComboBox lstImageFormat;
		Button bCopy;
		Button bOK;
		Button bCancel;
		SaveFileDialog saveFileDialog;
		GroupBox groupBox2;
		RadioButton chkSelectedItem;
		RadioButton chkCheckedItems;
		RadioButton chkAllItems;
		CheckBox chkOpenAfterSave;
		ListBox lstWriters;
		Label label2;
		Label label3;
		Button bImgFolderOptions;
		Button bOptions;
		Button bImgSizeOptions;
		System.ComponentModel.Container components;

		void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof (ExportForm));
			this.bImgFileOptions = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.lstImageFormat = new System.Windows.Forms.ComboBox();
			this.bCopy = new System.Windows.Forms.Button();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.chkAllItems = new System.Windows.Forms.RadioButton();
			this.chkCheckedItems = new System.Windows.Forms.RadioButton();
			this.chkSelectedItem = new System.Windows.Forms.RadioButton();
			this.chkOpenAfterSave = new System.Windows.Forms.CheckBox();
			this.lstWriters = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.bImgFolderOptions = new System.Windows.Forms.Button();
			this.bOptions = new System.Windows.Forms.Button();
			this.bImgSizeOptions = new System.Windows.Forms.Button();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// bImgFileOptions
			// 
			this.bImgFileOptions.AccessibleDescription = ((string) (resources.GetObject("bImgFileOptions.AccessibleDescription")));
			this.bImgFileOptions.AccessibleName = ((string) (resources.GetObject("bImgFileOptions.AccessibleName")));
			this.bImgFileOptions.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("bImgFileOptions.Anchor")));
			this.bImgFileOptions.BackgroundImage =
				((System.Drawing.Image) (resources.GetObject("bImgFileOptions.BackgroundImage")));
			this.bImgFileOptions.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("bImgFileOptions.Dock")));
			this.bImgFileOptions.Enabled = ((bool) (resources.GetObject("bImgFileOptions.Enabled")));
			this.bImgFileOptions.FlatStyle =
				((System.Windows.Forms.FlatStyle) (resources.GetObject("bImgFileOptions.FlatStyle")));
			this.bImgFileOptions.Font = ((System.Drawing.Font) (resources.GetObject("bImgFileOptions.Font")));
			this.bImgFileOptions.Image = ((System.Drawing.Image) (resources.GetObject("bImgFileOptions.Image")));
			this.bImgFileOptions.ImageAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("bImgFileOptions.ImageAlign")));
			this.bImgFileOptions.ImageIndex = ((int) (resources.GetObject("bImgFileOptions.ImageIndex")));
			this.bImgFileOptions.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("bImgFileOptions.ImeMode")));
			this.bImgFileOptions.Location = ((System.Drawing.Point) (resources.GetObject("bImgFileOptions.Location")));
			this.bImgFileOptions.Name = "bImgFileOptions";
			this.bImgFileOptions.RightToLeft =
				((System.Windows.Forms.RightToLeft) (resources.GetObject("bImgFileOptions.RightToLeft")));
			this.bImgFileOptions.Size = ((System.Drawing.Size) (resources.GetObject("bImgFileOptions.Size")));
			this.bImgFileOptions.TabIndex = ((int) (resources.GetObject("bImgFileOptions.TabIndex")));
			this.bImgFileOptions.Text = resources.GetString("bImgFileOptions.Text");
			this.bImgFileOptions.TextAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("bImgFileOptions.TextAlign")));
			this.bImgFileOptions.Visible = ((bool) (resources.GetObject("bImgFileOptions.Visible")));
			this.bImgFileOptions.Click += new System.EventHandler(this.bImgFileOptions_Click);
			// 
			// label1
			// 
			this.label1.AccessibleDescription = ((string) (resources.GetObject("label1.AccessibleDescription")));
			this.label1.AccessibleName = ((string) (resources.GetObject("label1.AccessibleName")));
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("label1.Anchor")));
			this.label1.AutoSize = ((bool) (resources.GetObject("label1.AutoSize")));
			this.label1.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("label1.Dock")));
			this.label1.Enabled = ((bool) (resources.GetObject("label1.Enabled")));
			this.label1.Font = ((System.Drawing.Font) (resources.GetObject("label1.Font")));
			this.label1.Image = ((System.Drawing.Image) (resources.GetObject("label1.Image")));
			this.label1.ImageAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("label1.ImageAlign")));
			this.label1.ImageIndex = ((int) (resources.GetObject("label1.ImageIndex")));
			this.label1.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("label1.ImeMode")));
			this.label1.Location = ((System.Drawing.Point) (resources.GetObject("label1.Location")));
			this.label1.Name = "label1";
			this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("label1.RightToLeft")));
			this.label1.Size = ((System.Drawing.Size) (resources.GetObject("label1.Size")));
			this.label1.TabIndex = ((int) (resources.GetObject("label1.TabIndex")));
			this.label1.Text = resources.GetString("label1.Text");
			this.label1.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("label1.TextAlign")));
			this.label1.Visible = ((bool) (resources.GetObject("label1.Visible")));
			// 
			// lstImageFormat
			// 
			this.lstImageFormat.AccessibleDescription =
				((string) (resources.GetObject("lstImageFormat.AccessibleDescription")));
			this.lstImageFormat.AccessibleName = ((string) (resources.GetObject("lstImageFormat.AccessibleName")));
			this.lstImageFormat.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("lstImageFormat.Anchor")));
			this.lstImageFormat.BackgroundImage =
				((System.Drawing.Image) (resources.GetObject("lstImageFormat.BackgroundImage")));
			this.lstImageFormat.DisplayMember = "FormatDescription";
			this.lstImageFormat.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("lstImageFormat.Dock")));
			this.lstImageFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstImageFormat.Enabled = ((bool) (resources.GetObject("lstImageFormat.Enabled")));
			this.lstImageFormat.Font = ((System.Drawing.Font) (resources.GetObject("lstImageFormat.Font")));
			this.lstImageFormat.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("lstImageFormat.ImeMode")));
			this.lstImageFormat.IntegralHeight = ((bool) (resources.GetObject("lstImageFormat.IntegralHeight")));
			this.lstImageFormat.ItemHeight = ((int) (resources.GetObject("lstImageFormat.ItemHeight")));
			this.lstImageFormat.Location = ((System.Drawing.Point) (resources.GetObject("lstImageFormat.Location")));
			this.lstImageFormat.MaxDropDownItems = ((int) (resources.GetObject("lstImageFormat.MaxDropDownItems")));
			this.lstImageFormat.MaxLength = ((int) (resources.GetObject("lstImageFormat.MaxLength")));
			this.lstImageFormat.Name = "lstImageFormat";
			this.lstImageFormat.RightToLeft =
				((System.Windows.Forms.RightToLeft) (resources.GetObject("lstImageFormat.RightToLeft")));
			this.lstImageFormat.Size = ((System.Drawing.Size) (resources.GetObject("lstImageFormat.Size")));
			this.lstImageFormat.TabIndex = ((int) (resources.GetObject("lstImageFormat.TabIndex")));
			this.lstImageFormat.Text = resources.GetString("lstImageFormat.Text");
			this.lstImageFormat.Visible = ((bool) (resources.GetObject("lstImageFormat.Visible")));
			// 
			// bCopy
			// 
			this.bCopy.AccessibleDescription = ((string) (resources.GetObject("bCopy.AccessibleDescription")));
			this.bCopy.AccessibleName = ((string) (resources.GetObject("bCopy.AccessibleName")));
			this.bCopy.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("bCopy.Anchor")));
			this.bCopy.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("bCopy.BackgroundImage")));
			this.bCopy.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bCopy.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("bCopy.Dock")));
			this.bCopy.Enabled = ((bool) (resources.GetObject("bCopy.Enabled")));
			this.bCopy.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject("bCopy.FlatStyle")));
			this.bCopy.Font = ((System.Drawing.Font) (resources.GetObject("bCopy.Font")));
			this.bCopy.Image = ((System.Drawing.Image) (resources.GetObject("bCopy.Image")));
			this.bCopy.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bCopy.ImageAlign")));
			this.bCopy.ImageIndex = ((int) (resources.GetObject("bCopy.ImageIndex")));
			this.bCopy.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("bCopy.ImeMode")));
			this.bCopy.Location = ((System.Drawing.Point) (resources.GetObject("bCopy.Location")));
			this.bCopy.Name = "bCopy";
			this.bCopy.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("bCopy.RightToLeft")));
			this.bCopy.Size = ((System.Drawing.Size) (resources.GetObject("bCopy.Size")));
			this.bCopy.TabIndex = ((int) (resources.GetObject("bCopy.TabIndex")));
			this.bCopy.Text = resources.GetString("bCopy.Text");
			this.bCopy.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bCopy.TextAlign")));
			this.bCopy.Visible = ((bool) (resources.GetObject("bCopy.Visible")));
			this.bCopy.Click += new System.EventHandler(this.bCopy_Click);
			// 
			// bOK
			// 
			this.bOK.AccessibleDescription = ((string) (resources.GetObject("bOK.AccessibleDescription")));
			this.bOK.AccessibleName = ((string) (resources.GetObject("bOK.AccessibleName")));
			this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("bOK.Anchor")));
			this.bOK.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("bOK.BackgroundImage")));
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("bOK.Dock")));
			this.bOK.Enabled = ((bool) (resources.GetObject("bOK.Enabled")));
			this.bOK.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject("bOK.FlatStyle")));
			this.bOK.Font = ((System.Drawing.Font) (resources.GetObject("bOK.Font")));
			this.bOK.Image = ((System.Drawing.Image) (resources.GetObject("bOK.Image")));
			this.bOK.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bOK.ImageAlign")));
			this.bOK.ImageIndex = ((int) (resources.GetObject("bOK.ImageIndex")));
			this.bOK.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("bOK.ImeMode")));
			this.bOK.Location = ((System.Drawing.Point) (resources.GetObject("bOK.Location")));
			this.bOK.Name = "bOK";
			this.bOK.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("bOK.RightToLeft")));
			this.bOK.Size = ((System.Drawing.Size) (resources.GetObject("bOK.Size")));
			this.bOK.TabIndex = ((int) (resources.GetObject("bOK.TabIndex")));
			this.bOK.Text = resources.GetString("bOK.Text");
			this.bOK.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bOK.TextAlign")));
			this.bOK.Visible = ((bool) (resources.GetObject("bOK.Visible")));
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			// 
			// bCancel
			// 
			this.bCancel.AccessibleDescription = ((string) (resources.GetObject("bCancel.AccessibleDescription")));
			this.bCancel.AccessibleName = ((string) (resources.GetObject("bCancel.AccessibleName")));
			this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("bCancel.Anchor")));
			this.bCancel.BackgroundImage =
				((System.Drawing.Image) (resources.GetObject("bCancel.BackgroundImage")));
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("bCancel.Dock")));
			this.bCancel.Enabled = ((bool) (resources.GetObject("bCancel.Enabled")));
			this.bCancel.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject("bCancel.FlatStyle")));
			this.bCancel.Font = ((System.Drawing.Font) (resources.GetObject("bCancel.Font")));
			this.bCancel.Image = ((System.Drawing.Image) (resources.GetObject("bCancel.Image")));
			this.bCancel.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bCancel.ImageAlign")));
			this.bCancel.ImageIndex = ((int) (resources.GetObject("bCancel.ImageIndex")));
			this.bCancel.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("bCancel.ImeMode")));
			this.bCancel.Location = ((System.Drawing.Point) (resources.GetObject("bCancel.Location")));
			this.bCancel.Name = "bCancel";
			this.bCancel.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("bCancel.RightToLeft")));
			this.bCancel.Size = ((System.Drawing.Size) (resources.GetObject("bCancel.Size")));
			this.bCancel.TabIndex = ((int) (resources.GetObject("bCancel.TabIndex")));
			this.bCancel.Text = resources.GetString("bCancel.Text");
			this.bCancel.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bCancel.TextAlign")));
			this.bCancel.Visible = ((bool) (resources.GetObject("bCancel.Visible")));
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.Filter = resources.GetString("saveFileDialog.Filter");
			this.saveFileDialog.Title = resources.GetString("saveFileDialog.Title");
			// 
			// groupBox2
			// 
			this.groupBox2.AccessibleDescription = ((string) (resources.GetObject("groupBox2.AccessibleDescription")));
			this.groupBox2.AccessibleName = ((string) (resources.GetObject("groupBox2.AccessibleName")));
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("groupBox2.Anchor")));
			this.groupBox2.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("groupBox2.BackgroundImage")));
			this.groupBox2.Controls.AddRange(new Control[]
			                                 { this.chkAllItems, this.chkCheckedItems, this.chkSelectedItem});
			this.groupBox2.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("groupBox2.Dock")));
			this.groupBox2.Enabled = ((bool) (resources.GetObject("groupBox2.Enabled")));
			this.groupBox2.Font = ((System.Drawing.Font) (resources.GetObject("groupBox2.Font")));
			this.groupBox2.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("groupBox2.ImeMode")));
			this.groupBox2.Location = ((System.Drawing.Point) (resources.GetObject("groupBox2.Location")));
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("groupBox2.RightToLeft")));
			this.groupBox2.Size = ((System.Drawing.Size) (resources.GetObject("groupBox2.Size")));
			this.groupBox2.TabIndex = ((int) (resources.GetObject("groupBox2.TabIndex")));
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = resources.GetString("groupBox2.Text");
			this.groupBox2.Visible = ((bool) (resources.GetObject("groupBox2.Visible")));
			// 
			// chkAllItems
			// 
			this.chkAllItems.AccessibleDescription = ((string) (resources.GetObject("chkAllItems.AccessibleDescription")));
			this.chkAllItems.AccessibleName = ((string) (resources.GetObject("chkAllItems.AccessibleName")));
			this.chkAllItems.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("chkAllItems.Anchor")));
			this.chkAllItems.Appearance =
				((System.Windows.Forms.Appearance) (resources.GetObject("chkAllItems.Appearance")));
			this.chkAllItems.BackgroundImage =
				((System.Drawing.Image) (resources.GetObject("chkAllItems.BackgroundImage")));
			this.chkAllItems.CheckAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("chkAllItems.CheckAlign")));
			this.chkAllItems.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("chkAllItems.Dock")));
			this.chkAllItems.Enabled = ((bool) (resources.GetObject("chkAllItems.Enabled")));
			this.chkAllItems.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject("chkAllItems.FlatStyle")));
			this.chkAllItems.Font = ((System.Drawing.Font) (resources.GetObject("chkAllItems.Font")));
			this.chkAllItems.Image = ((System.Drawing.Image) (resources.GetObject("chkAllItems.Image")));
			this.chkAllItems.ImageAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("chkAllItems.ImageAlign")));
			this.chkAllItems.ImageIndex = ((int) (resources.GetObject("chkAllItems.ImageIndex")));
			this.chkAllItems.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("chkAllItems.ImeMode")));
			this.chkAllItems.Location = ((System.Drawing.Point) (resources.GetObject("chkAllItems.Location")));
			this.chkAllItems.Name = "chkAllItems";
			this.chkAllItems.RightToLeft =
				((System.Windows.Forms.RightToLeft) (resources.GetObject("chkAllItems.RightToLeft")));
			this.chkAllItems.Size = ((System.Drawing.Size) (resources.GetObject("chkAllItems.Size")));
			this.chkAllItems.TabIndex = ((int) (resources.GetObject("chkAllItems.TabIndex")));
			this.chkAllItems.Text = resources.GetString("chkAllItems.Text");
			this.chkAllItems.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("chkAllItems.TextAlign")));
			this.chkAllItems.Visible = ((bool) (resources.GetObject("chkAllItems.Visible")));
			this.chkAllItems.CheckedChanged += new System.EventHandler(this.SetEnabled);
			// 
			// chkCheckedItems
			// 
			this.chkCheckedItems.AccessibleDescription =
				((string) (resources.GetObject("chkCheckedItems.AccessibleDescription")));
			this.chkCheckedItems.AccessibleName = ((string) (resources.GetObject("chkCheckedItems.AccessibleName")));
			this.chkCheckedItems.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("chkCheckedItems.Anchor")));
			this.chkCheckedItems.Appearance =
				((System.Windows.Forms.Appearance) (resources.GetObject("chkCheckedItems.Appearance")));
			this.chkCheckedItems.BackgroundImage =
				((System.Drawing.Image) (resources.GetObject("chkCheckedItems.BackgroundImage")));
			this.chkCheckedItems.CheckAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("chkCheckedItems.CheckAlign")));
			this.chkCheckedItems.Checked = true;
			this.chkCheckedItems.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("chkCheckedItems.Dock")));
			this.chkCheckedItems.Enabled = ((bool) (resources.GetObject("chkCheckedItems.Enabled")));
			this.chkCheckedItems.FlatStyle =
				((System.Windows.Forms.FlatStyle) (resources.GetObject("chkCheckedItems.FlatStyle")));
			this.chkCheckedItems.Font = ((System.Drawing.Font) (resources.GetObject("chkCheckedItems.Font")));
			this.chkCheckedItems.Image = ((System.Drawing.Image) (resources.GetObject("chkCheckedItems.Image")));
			this.chkCheckedItems.ImageAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("chkCheckedItems.ImageAlign")));
			this.chkCheckedItems.ImageIndex = ((int) (resources.GetObject("chkCheckedItems.ImageIndex")));
			this.chkCheckedItems.ImeMode =
				((System.Windows.Forms.ImeMode) (resources.GetObject("chkCheckedItems.ImeMode")));
			this.chkCheckedItems.Location = ((System.Drawing.Point) (resources.GetObject("chkCheckedItems.Location")));
			this.chkCheckedItems.Name = "chkCheckedItems";
			this.chkCheckedItems.RightToLeft =
				((System.Windows.Forms.RightToLeft) (resources.GetObject("chkCheckedItems.RightToLeft")));
			this.chkCheckedItems.Size = ((System.Drawing.Size) (resources.GetObject("chkCheckedItems.Size")));
			this.chkCheckedItems.TabIndex = ((int) (resources.GetObject("chkCheckedItems.TabIndex")));
			this.chkCheckedItems.TabStop = true;
			this.chkCheckedItems.Text = resources.GetString("chkCheckedItems.Text");
			this.chkCheckedItems.TextAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("chkCheckedItems.TextAlign")));
			this.chkCheckedItems.Visible = ((bool) (resources.GetObject("chkCheckedItems.Visible")));
			this.chkCheckedItems.CheckedChanged += new System.EventHandler(this.SetEnabled);
			// 
			// chkSelectedItem
			// 
			this.chkSelectedItem.AccessibleDescription =
				((string) (resources.GetObject("chkSelectedItem.AccessibleDescription")));
			this.chkSelectedItem.AccessibleName = ((string) (resources.GetObject("chkSelectedItem.AccessibleName")));
			this.chkSelectedItem.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("chkSelectedItem.Anchor")));
			this.chkSelectedItem.Appearance =
				((System.Windows.Forms.Appearance) (resources.GetObject("chkSelectedItem.Appearance")));
			this.chkSelectedItem.BackgroundImage =
				((System.Drawing.Image) (resources.GetObject("chkSelectedItem.BackgroundImage")));
			this.chkSelectedItem.CheckAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("chkSelectedItem.CheckAlign")));
			this.chkSelectedItem.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("chkSelectedItem.Dock")));
			this.chkSelectedItem.Enabled = ((bool) (resources.GetObject("chkSelectedItem.Enabled")));
			this.chkSelectedItem.FlatStyle =
				((System.Windows.Forms.FlatStyle) (resources.GetObject("chkSelectedItem.FlatStyle")));
			this.chkSelectedItem.Font = ((System.Drawing.Font) (resources.GetObject("chkSelectedItem.Font")));
			this.chkSelectedItem.Image = ((System.Drawing.Image) (resources.GetObject("chkSelectedItem.Image")));
			this.chkSelectedItem.ImageAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("chkSelectedItem.ImageAlign")));
			this.chkSelectedItem.ImageIndex = ((int) (resources.GetObject("chkSelectedItem.ImageIndex")));
			this.chkSelectedItem.ImeMode =
				((System.Windows.Forms.ImeMode) (resources.GetObject("chkSelectedItem.ImeMode")));
			this.chkSelectedItem.Location = ((System.Drawing.Point) (resources.GetObject("chkSelectedItem.Location")));
			this.chkSelectedItem.Name = "chkSelectedItem";
			this.chkSelectedItem.RightToLeft =
				((System.Windows.Forms.RightToLeft) (resources.GetObject("chkSelectedItem.RightToLeft")));
			this.chkSelectedItem.Size = ((System.Drawing.Size) (resources.GetObject("chkSelectedItem.Size")));
			this.chkSelectedItem.TabIndex = ((int) (resources.GetObject("chkSelectedItem.TabIndex")));
			this.chkSelectedItem.Text = resources.GetString("chkSelectedItem.Text");
			this.chkSelectedItem.TextAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("chkSelectedItem.TextAlign")));
			this.chkSelectedItem.Visible = ((bool) (resources.GetObject("chkSelectedItem.Visible")));
			this.chkSelectedItem.CheckedChanged += new System.EventHandler(this.SetEnabled);
			// 
			// chkOpenAfterSave
			// 
			this.chkOpenAfterSave.AccessibleDescription =
				((string) (resources.GetObject("chkOpenAfterSave.AccessibleDescription")));
			this.chkOpenAfterSave.AccessibleName = ((string) (resources.GetObject("chkOpenAfterSave.AccessibleName")));
			this.chkOpenAfterSave.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("chkOpenAfterSave.Anchor")));
			this.chkOpenAfterSave.Appearance =
				((System.Windows.Forms.Appearance) (resources.GetObject("chkOpenAfterSave.Appearance")));
			this.chkOpenAfterSave.BackgroundImage =
				((System.Drawing.Image) (resources.GetObject("chkOpenAfterSave.BackgroundImage")));
			this.chkOpenAfterSave.CheckAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("chkOpenAfterSave.CheckAlign")));
			this.chkOpenAfterSave.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("chkOpenAfterSave.Dock")));
			this.chkOpenAfterSave.Enabled = ((bool) (resources.GetObject("chkOpenAfterSave.Enabled")));
			this.chkOpenAfterSave.FlatStyle =
				((System.Windows.Forms.FlatStyle) (resources.GetObject("chkOpenAfterSave.FlatStyle")));
			this.chkOpenAfterSave.Font = ((System.Drawing.Font) (resources.GetObject("chkOpenAfterSave.Font")));
			this.chkOpenAfterSave.Image = ((System.Drawing.Image) (resources.GetObject("chkOpenAfterSave.Image")));
			this.chkOpenAfterSave.ImageAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("chkOpenAfterSave.ImageAlign")));
			this.chkOpenAfterSave.ImageIndex = ((int) (resources.GetObject("chkOpenAfterSave.ImageIndex")));
			this.chkOpenAfterSave.ImeMode =
				((System.Windows.Forms.ImeMode) (resources.GetObject("chkOpenAfterSave.ImeMode")));
			this.chkOpenAfterSave.Location = ((System.Drawing.Point) (resources.GetObject("chkOpenAfterSave.Location")));
			this.chkOpenAfterSave.Name = "chkOpenAfterSave";
			this.chkOpenAfterSave.RightToLeft =
				((System.Windows.Forms.RightToLeft) (resources.GetObject("chkOpenAfterSave.RightToLeft")));
			this.chkOpenAfterSave.Size = ((System.Drawing.Size) (resources.GetObject("chkOpenAfterSave.Size")));
			this.chkOpenAfterSave.TabIndex = ((int) (resources.GetObject("chkOpenAfterSave.TabIndex")));
			this.chkOpenAfterSave.Text = resources.GetString("chkOpenAfterSave.Text");
			this.chkOpenAfterSave.TextAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("chkOpenAfterSave.TextAlign")));
			this.chkOpenAfterSave.Visible = ((bool) (resources.GetObject("chkOpenAfterSave.Visible")));
			// 
			// lstWriters
			// 
			this.lstWriters.AccessibleDescription = ((string) (resources.GetObject("lstWriters.AccessibleDescription")));
			this.lstWriters.AccessibleName = ((string) (resources.GetObject("lstWriters.AccessibleName")));
			this.lstWriters.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("lstWriters.Anchor")));
			this.lstWriters.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("lstWriters.BackgroundImage")));
			this.lstWriters.ColumnWidth = ((int) (resources.GetObject("lstWriters.ColumnWidth")));
			this.lstWriters.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("lstWriters.Dock")));
			this.lstWriters.Enabled = ((bool) (resources.GetObject("lstWriters.Enabled")));
			this.lstWriters.Font = ((System.Drawing.Font) (resources.GetObject("lstWriters.Font")));
			this.lstWriters.HorizontalExtent = ((int) (resources.GetObject("lstWriters.HorizontalExtent")));
			this.lstWriters.HorizontalScrollbar = ((bool) (resources.GetObject("lstWriters.HorizontalScrollbar")));
			this.lstWriters.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("lstWriters.ImeMode")));
			this.lstWriters.IntegralHeight = ((bool) (resources.GetObject("lstWriters.IntegralHeight")));
			this.lstWriters.ItemHeight = ((int) (resources.GetObject("lstWriters.ItemHeight")));
			this.lstWriters.Location = ((System.Drawing.Point) (resources.GetObject("lstWriters.Location")));
			this.lstWriters.Name = "lstWriters";
			this.lstWriters.RightToLeft =
				((System.Windows.Forms.RightToLeft) (resources.GetObject("lstWriters.RightToLeft")));
			this.lstWriters.ScrollAlwaysVisible = ((bool) (resources.GetObject("lstWriters.ScrollAlwaysVisible")));
			this.lstWriters.Size = ((System.Drawing.Size) (resources.GetObject("lstWriters.Size")));
			this.lstWriters.TabIndex = ((int) (resources.GetObject("lstWriters.TabIndex")));
			this.lstWriters.Visible = ((bool) (resources.GetObject("lstWriters.Visible")));
			this.lstWriters.SelectedIndexChanged += new System.EventHandler(this.SetEnabled);
			// 
			// label2
			// 
			this.label2.AccessibleDescription = ((string) (resources.GetObject("label2.AccessibleDescription")));
			this.label2.AccessibleName = ((string) (resources.GetObject("label2.AccessibleName")));
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("label2.Anchor")));
			this.label2.AutoSize = ((bool) (resources.GetObject("label2.AutoSize")));
			this.label2.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("label2.Dock")));
			this.label2.Enabled = ((bool) (resources.GetObject("label2.Enabled")));
			this.label2.Font = ((System.Drawing.Font) (resources.GetObject("label2.Font")));
			this.label2.Image = ((System.Drawing.Image) (resources.GetObject("label2.Image")));
			this.label2.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("label2.ImageAlign")));
			this.label2.ImageIndex = ((int) (resources.GetObject("label2.ImageIndex")));
			this.label2.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("label2.ImeMode")));
			this.label2.Location = ((System.Drawing.Point) (resources.GetObject("label2.Location")));
			this.label2.Name = "label2";
			this.label2.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("label2.RightToLeft")));
			this.label2.Size = ((System.Drawing.Size) (resources.GetObject("label2.Size")));
			this.label2.TabIndex = ((int) (resources.GetObject("label2.TabIndex")));
			this.label2.Text = resources.GetString("label2.Text");
			this.label2.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("label2.TextAlign")));
			this.label2.Visible = ((bool) (resources.GetObject("label2.Visible")));
			// 
			// label3
			// 
			this.label3.AccessibleDescription = ((string) (resources.GetObject("label3.AccessibleDescription")));
			this.label3.AccessibleName = ((string) (resources.GetObject("label3.AccessibleName")));
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("label3.Anchor")));
			this.label3.AutoSize = ((bool) (resources.GetObject("label3.AutoSize")));
			this.label3.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("label3.Dock")));
			this.label3.Enabled = ((bool) (resources.GetObject("label3.Enabled")));
			this.label3.Font = ((System.Drawing.Font) (resources.GetObject("label3.Font")));
			this.label3.Image = ((System.Drawing.Image) (resources.GetObject("label3.Image")));
			this.label3.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("label3.ImageAlign")));
			this.label3.ImageIndex = ((int) (resources.GetObject("label3.ImageIndex")));
			this.label3.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("label3.ImeMode")));
			this.label3.Location = ((System.Drawing.Point) (resources.GetObject("label3.Location")));
			this.label3.Name = "label3";
			this.label3.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("label3.RightToLeft")));
			this.label3.Size = ((System.Drawing.Size) (resources.GetObject("label3.Size")));
			this.label3.TabIndex = ((int) (resources.GetObject("label3.TabIndex")));
			this.label3.Text = resources.GetString("label3.Text");
			this.label3.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("label3.TextAlign")));
			this.label3.Visible = ((bool) (resources.GetObject("label3.Visible")));
			// 
			// bImgFolderOptions
			// 
			this.bImgFolderOptions.AccessibleDescription =
				((string) (resources.GetObject("bImgFolderOptions.AccessibleDescription")));
			this.bImgFolderOptions.AccessibleName = ((string) (resources.GetObject("bImgFolderOptions.AccessibleName")));
			this.bImgFolderOptions.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("bImgFolderOptions.Anchor")));
			this.bImgFolderOptions.BackgroundImage =
				((System.Drawing.Image) (resources.GetObject("bImgFolderOptions.BackgroundImage")));
			this.bImgFolderOptions.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("bImgFolderOptions.Dock")));
			this.bImgFolderOptions.Enabled = ((bool) (resources.GetObject("bImgFolderOptions.Enabled")));
			this.bImgFolderOptions.FlatStyle =
				((System.Windows.Forms.FlatStyle) (resources.GetObject("bImgFolderOptions.FlatStyle")));
			this.bImgFolderOptions.Font = ((System.Drawing.Font) (resources.GetObject("bImgFolderOptions.Font")));
			this.bImgFolderOptions.Image = ((System.Drawing.Image) (resources.GetObject("bImgFolderOptions.Image")));
			this.bImgFolderOptions.ImageAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("bImgFolderOptions.ImageAlign")));
			this.bImgFolderOptions.ImageIndex = ((int) (resources.GetObject("bImgFolderOptions.ImageIndex")));
			this.bImgFolderOptions.ImeMode =
				((System.Windows.Forms.ImeMode) (resources.GetObject("bImgFolderOptions.ImeMode")));
			this.bImgFolderOptions.Location = ((System.Drawing.Point) (resources.GetObject("bImgFolderOptions.Location")));
			this.bImgFolderOptions.Name = "bImgFolderOptions";
			this.bImgFolderOptions.RightToLeft =
				((System.Windows.Forms.RightToLeft) (resources.GetObject("bImgFolderOptions.RightToLeft")));
			this.bImgFolderOptions.Size = ((System.Drawing.Size) (resources.GetObject("bImgFolderOptions.Size")));
			this.bImgFolderOptions.TabIndex = ((int) (resources.GetObject("bImgFolderOptions.TabIndex")));
			this.bImgFolderOptions.Text = resources.GetString("bImgFolderOptions.Text");
			this.bImgFolderOptions.TextAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("bImgFolderOptions.TextAlign")));
			this.bImgFolderOptions.Visible = ((bool) (resources.GetObject("bImgFolderOptions.Visible")));
			this.bImgFolderOptions.Click += new System.EventHandler(this.bImgFolderOptions_Click);
			// 
			// bOptions
			// 
			this.bOptions.AccessibleDescription = ((string) (resources.GetObject("bOptions.AccessibleDescription")));
			this.bOptions.AccessibleName = ((string) (resources.GetObject("bOptions.AccessibleName")));
			this.bOptions.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("bOptions.Anchor")));
			this.bOptions.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("bOptions.BackgroundImage")));
			this.bOptions.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("bOptions.Dock")));
			this.bOptions.Enabled = ((bool) (resources.GetObject("bOptions.Enabled")));
			this.bOptions.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject("bOptions.FlatStyle")));
			this.bOptions.Font = ((System.Drawing.Font) (resources.GetObject("bOptions.Font")));
			this.bOptions.Image = ((System.Drawing.Image) (resources.GetObject("bOptions.Image")));
			this.bOptions.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bOptions.ImageAlign")));
			this.bOptions.ImageIndex = ((int) (resources.GetObject("bOptions.ImageIndex")));
			this.bOptions.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("bOptions.ImeMode")));
			this.bOptions.Location = ((System.Drawing.Point) (resources.GetObject("bOptions.Location")));
			this.bOptions.Name = "bOptions";
			this.bOptions.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("bOptions.RightToLeft")));
			this.bOptions.Size = ((System.Drawing.Size) (resources.GetObject("bOptions.Size")));
			this.bOptions.TabIndex = ((int) (resources.GetObject("bOptions.TabIndex")));
			this.bOptions.Text = resources.GetString("bOptions.Text");
			this.bOptions.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bOptions.TextAlign")));
			this.bOptions.Visible = ((bool) (resources.GetObject("bOptions.Visible")));
			this.bOptions.Click += new System.EventHandler(this.bOptions_Click);
			// 
			// bImgSizeOptions
			// 
			this.bImgSizeOptions.AccessibleDescription =
				((string) (resources.GetObject("bImgSizeOptions.AccessibleDescription")));
			this.bImgSizeOptions.AccessibleName = ((string) (resources.GetObject("bImgSizeOptions.AccessibleName")));
			this.bImgSizeOptions.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("bImgSizeOptions.Anchor")));
			this.bImgSizeOptions.BackgroundImage =
				((System.Drawing.Image) (resources.GetObject("bImgSizeOptions.BackgroundImage")));
			this.bImgSizeOptions.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("bImgSizeOptions.Dock")));
			this.bImgSizeOptions.Enabled = ((bool) (resources.GetObject("bImgSizeOptions.Enabled")));
			this.bImgSizeOptions.FlatStyle =
				((System.Windows.Forms.FlatStyle) (resources.GetObject("bImgSizeOptions.FlatStyle")));
			this.bImgSizeOptions.Font = ((System.Drawing.Font) (resources.GetObject("bImgSizeOptions.Font")));
			this.bImgSizeOptions.Image = ((System.Drawing.Image) (resources.GetObject("bImgSizeOptions.Image")));
			this.bImgSizeOptions.ImageAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("bImgSizeOptions.ImageAlign")));
			this.bImgSizeOptions.ImageIndex = ((int) (resources.GetObject("bImgSizeOptions.ImageIndex")));
			this.bImgSizeOptions.ImeMode =
				((System.Windows.Forms.ImeMode) (resources.GetObject("bImgSizeOptions.ImeMode")));
			this.bImgSizeOptions.Location = ((System.Drawing.Point) (resources.GetObject("bImgSizeOptions.Location")));
			this.bImgSizeOptions.Name = "bImgSizeOptions";
			this.bImgSizeOptions.RightToLeft =
				((System.Windows.Forms.RightToLeft) (resources.GetObject("bImgSizeOptions.RightToLeft")));
			this.bImgSizeOptions.Size = ((System.Drawing.Size) (resources.GetObject("bImgSizeOptions.Size")));
			this.bImgSizeOptions.TabIndex = ((int) (resources.GetObject("bImgSizeOptions.TabIndex")));
			this.bImgSizeOptions.Text = resources.GetString("bImgSizeOptions.Text");
			this.bImgSizeOptions.TextAlign =
				((System.Drawing.ContentAlignment) (resources.GetObject("bImgSizeOptions.TextAlign")));
			this.bImgSizeOptions.Visible = ((bool) (resources.GetObject("bImgSizeOptions.Visible")));
			this.bImgSizeOptions.Click += new System.EventHandler(this.bImgSizeOptions_Click);
			// 
			// ExportForm
			// 
			this.AcceptButton = this.bOK;
			this.AccessibleDescription = ((string) (resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string) (resources.GetObject("$this.AccessibleName")));
			this.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("$this.Anchor")));
			this.AutoScaleBaseSize = ((System.Drawing.Size) (resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool) (resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size) (resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size) (resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("$this.BackgroundImage")));
			this.CancelButton = this.bCancel;
			this.ClientSize = ((System.Drawing.Size) (resources.GetObject("$this.ClientSize")));
			this.Controls.AddRange(new Control[]
			                       {
			                       	this.bImgSizeOptions, this.bOptions, this.bImgFolderOptions, this.label3, this.label2,
			                       	this.chkOpenAfterSave, this.groupBox2, this.bCancel, this.bOK, this.bCopy, this.label1,
			                       	this.lstImageFormat, this.lstWriters, this.bImgFileOptions
			                       });
			this.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("$this.Dock")));
			this.Enabled = ((bool) (resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font) (resources.GetObject("$this.Font")));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point) (resources.GetObject("$this.Location")));
			this.MaximizeBox = false;
			this.MaximumSize = ((System.Drawing.Size) (resources.GetObject("$this.MaximumSize")));
			this.MinimizeBox = false;
			this.MinimumSize = ((System.Drawing.Size) (resources.GetObject("$this.MinimumSize")));
			this.Name = "ExportForm";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("$this.RightToLeft")));
			this.ShowInTaskbar = false;
			this.StartPosition = ((System.Windows.Forms.FormStartPosition) (resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.Visible = ((bool) (resources.GetObject("$this.Visible")));
			this.Load += new System.EventHandler(this.ExportForm_Load);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		void ExportForm_Load(object sender, EventArgs e)
		{
			LoadSettings();
			// Called directly so the buttons match the writer even when loading did not change the
			// list selection.
			SetEnabled(null, null);
		}

		void LoadSettings()
		{
			Settings settings = Settings.Default;
			CaptureOptions options = CaptureOptions;
			// With no checked items, the designer's default "checked items" choice would export
			// nothing, so the dialog switches to all items.
			if (options.FirstCheckedItem == null)
			{
				chkCheckedItems.Enabled = false;
				Logging.Assert(options.FirstItem != null, "FirstItem");
				chkAllItems.Checked = true;
			}
			if (options.SelectedItem == null)
				chkSelectedItem.Enabled = false;
			// load select doc. writers
			int count = DocWriters.Length;
			// The saved Id is matched case-insensitively. An unknown or empty Id falls back to the
			// first writer.
			string currentMethod = settings.ExportMethod;
			for (int i = 0; i < count; ++i)
				if (string.Equals(currentMethod, DocWriters[i].Id, StringComparison.OrdinalIgnoreCase))
				{
					lstWriters.SelectedIndex = i;
					break;
				}
			if (lstWriters.SelectedIndex < 0)
				lstWriters.SelectedIndex = 0;
			LoadImageFormat(lstImageFormat);
			chkOpenAfterSave.Checked = settings.OpenAfterSave;
		}

		void SaveSettings()
		{
			Settings settings = Settings.Default;
			settings.ExportMethod = SelectedDocWriter.Id;
			settings.ExportImageCodecName = SelectedImageCodec.FormatDescription;
			settings.OpenAfterSave = chkOpenAfterSave.Checked;
			settings.Save();
		}

		void LoadImageFormat(ComboBox list)
		{
			Settings settings = Settings.Default;
			ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
			// i counts only the codecs that were added, so it stays equal to their index in the
			// list. For example, if the first encoder is skipped, the second one gets index 0.
			int i = 0;
            var currentCodec = settings.ExportImageCodecName;
			foreach (ImageCodecInfo codec in codecs)
				if ((codec.Flags & ImageCodecFlags.SupportBitmap) != 0)
				{
					list.Items.Add(codec);
                    if (string.Equals(codec.FormatDescription, currentCodec, StringComparison.OrdinalIgnoreCase))
						list.SelectedIndex = i;
					++i;
				}
			if (list.SelectedIndex < 0)
				list.SelectedIndex = 0;
		}

		ImageCodecInfo SelectedImageCodec
		{
			get
			{
				ImageCodecInfo selectedItem = (ImageCodecInfo) lstImageFormat.SelectedItem;
				Logging.Assert(selectedItem != null, "codec");
				return selectedItem;
			}
		}

		/// <summary>
		/// Matches the MIME type exactly and case-sensitively against the codecs loaded into the
		/// combo box. Returns null if none match.
		/// </summary>
		public ImageCodecInfo GetImageCodec(string mimeType)
		{
			foreach (ImageCodecInfo codec in lstImageFormat.Items)
				if (codec.MimeType == mimeType)
					return codec;
			return null;
		}

		/// <summary>
		/// Wired to all three scope radios and to the writer list. Because a radio change fires
		/// CheckedChanged on both the old and the new button, this often runs twice per click.
		/// </summary>
		void SetEnabled(object sender, EventArgs e)
		{
			DocWriter.DocWriter writer = SelectedDocWriter;
			// SingleMode follows the "selected item" scope, so the writer's capability flags below
			// may depend on it.
			writer.SingleMode = chkSelectedItem.Checked;
			bOptions.Enabled = writer.OptionsTab >= 0;
			lstImageFormat.Enabled = writer.CanChooseImageFormat;
			bImgFileOptions.Enabled = writer.HasMultipleImageFiles;
			bImgFolderOptions.Enabled = writer.IsImageSeparateFile;
			bImgSizeOptions.Enabled = writer.CanSaveImage;
			bCopy.Enabled = writer.CanCopyToClipboard;
		}

		/// <summary>
		/// Builds the items for the chosen scope: one selected item, every item in recursive order,
		/// or only the checked ones. With no items the array is empty.
		/// </summary>
		CaptureItem[] GetItems()
		{
			CaptureOptions options = CaptureOptions;
			ArrayList items = new ArrayList();
			if (chkSelectedItem.Checked)
				items.Add(options.SelectedItem);
			else if (chkAllItems.Checked)
				for (CaptureItem item = options.FirstItem; item != null; item = item.NextItemRecursive)
					items.Add(item);
			else
			{
				Logging.Assert(chkCheckedItems.Checked, "Checked");
				for (CaptureItem item = options.FirstCheckedItem; item != null; item = item.NextCheckedItemRecursive)
					items.Add(item);
			}
			return (CaptureItem[]) items.ToArray(typeof (CaptureItem));
		}

		void bOptions_Click(object sender, EventArgs e)
		{
			DocWriter.DocWriter writer = SelectedDocWriter;
			OptionsForm.ShowOptionsForm(this, MainForm, writer.OptionsTab);
		}

		void bImgFileOptions_Click(object sender, EventArgs e)
		{
			OptionsForm.ShowOptionsForm(this, MainForm, OptionsForm.TabIndex.Image_Files);
		}

		void bImgFolderOptions_Click(object sender, EventArgs e)
		{
			OptionsForm.ShowOptionsForm(this, MainForm, OptionsForm.TabIndex.Image_Folders);
		}

		void bImgSizeOptions_Click(object sender, EventArgs e)
		{
			OptionsForm.ShowOptionsForm(this, MainForm, OptionsForm.TabIndex.Image_Settings);
		}

		void bOK_Click(object sender, EventArgs e)
		{
			try
			{
				// The buttons carry DialogResult.OK, so resetting it to None keeps the dialog open
				// after a cancel or refusal. An exception is shown but leaves OK, so the dialog
				// closes.
				if (!DoExport(sender, e, false))
					DialogResult = DialogResult.None;
			}
			catch (Exception ex)
			{
				MainForm.ShowError("SaveError", ex);
			}
		}

		void bCopy_Click(object sender, EventArgs e)
		{
			try
			{
				if (!DoExport(sender, e, true))
					DialogResult = DialogResult.None;
			}
			catch (Exception ex)
			{
				// A partial copy may leave the clipboard half-filled. A failure to clear it is
				// only logged, so the original error is still reported.
				try
				{
					Ole32.ClearClipboard();
				}
				catch (Exception ex2)
				{
					Logging.Fail(ex2, "Failed to clear clipboard; ignored");
				}
				MainForm.ShowError("ClipboardCopyError", ex);
			}
		}

		bool DoExport(object sender, EventArgs e, bool fClipboard)
		{
			// Settings are saved before the feature check and before the writer opens, so the
			// user's choices persist even when the export does not run.
			SaveSettings();
			if (!MainForm.CheckFeature())
			{
				DialogResult = DialogResult.None;
				return false;
			}
			DocWriter.DocWriter writer = SelectedDocWriter;
			if (writer.CanChooseImageFormat)
				writer.ImageCodecInfo = SelectedImageCodec;
			// False means the user backed out of the writer's own prompt, so the dialog stays
			// open.
			if (!writer.Open(this, fClipboard))
				return false; // cancel pressed
			if (writer.IsImageSeparateFile)
			{
				// create image folder first
				try
				{
					// The image folder is created before any item is written, so a folder error
					// stops the export before the progress form appears.
					writer.SetImageSubDirFormat(
						writer.Settings.ImageSubDirFormat, writer.Settings.ImageDirectory == ImageDirectoryMethod.Windows);
				}
				catch (IOException ex)
				{
					writer.Close();
					MainForm.ShowError("CannotCreateImageFolder", ex);
					return false;
				}
			}
			writer.Step = writer.Settings.TextAutoNumberStart;
			writer.ShowAfterClose = chkOpenAfterSave.Checked;
			DoExport(this, writer, GetItems(), fClipboard ? "CopyingToClipboard" : "Saving", true);
			MainForm.SaveSettings();
			return true;
		}

		/// <summary>
		/// The progress range is count + 1, leaving the last step for Close. For example, 3 items
		/// report 1, 2 and 3 after each write, and then 4 after the finally block.
		/// </summary>
		static void DoExport(Form owner, DocWriter.DocWriter writer, CaptureItem[] items, string busyText, bool fClose)
		{
			int count = items.Length;
			Logging.Assert(busyText != null, "busyText");
			busyText = Resources.GetString(busyText);
			using (ProgressForm progress = ProgressForm.Create(owner, busyText, count + 1))
			{
				try
				{
					for (int i = 0; i < count; ++i)
					{
						writer.Write(items[i]);
						progress.ProgressValue = i + 1;
					}
				}
				finally
				{
					// When fClose is false the caller owns the writer and closes it.
					if (fClose)
						writer.Close();
					progress.ProgressValue = count + 1;
				}
			}
		}

		/// <summary>
		/// Always exports the checked items, whatever scope the dialog last used.
		/// </summary>
		public static void CreateText(Form owner, CaptureOptions options, RichTextBox rtf, string busyText, bool fShowImage)
		{
			ArrayList items = new ArrayList();
			for (CaptureItem item = options.FirstCheckedItem; item != null; item = item.NextCheckedItemRecursive)
				items.Add(item);
			CreateText(owner, (CaptureItem[]) items.ToArray(typeof (CaptureItem)), rtf, busyText, fShowImage);
		}

		static void CreateText(Form owner, CaptureItem[] items, RichTextBox rtf, string busyText, bool fShowImage)
		{
			using (DocRtfWriter writer = new DocRtfWriter())
			{
				writer.SaveImage = fShowImage;
				writer.RichTextBox = rtf;
				try
				{
					DoExport(owner, writer, items, busyText, false);
				}
				finally
				{
					// The box is detached before Close runs, whether or not writing failed.
					writer.RichTextBox = null;
					writer.Close();
				}
			}
		}

		/// <summary>
		/// Every caller expects a selection; LoadSettings guarantees one by falling back to index
		/// 0.
		/// </summary>
		DocWriter.DocWriter SelectedDocWriter
		{
			get
			{
				DocWriter.DocWriter writer = (DocWriter.DocWriter) lstWriters.SelectedItem;
				Logging.Assert(writer != null, "writer");
				return writer;
			}
		}
	}
}
