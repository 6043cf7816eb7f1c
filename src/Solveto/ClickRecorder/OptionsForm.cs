/*
 * Presents a modal, tabbed options dialog for the recorder. On Load it copies values into the
 * controls from three places: the main form's Settings, the recorder's CaptureOptions and
 * CaptureSettings.Default. On OK it writes the values back to the same places, then calls
 * main.SaveSettings and Recorder.SetupCaptureSettings in that order. ShowOptionsForm builds the
 * dialog, can preselect a tab, shows it modally and disposes it. UpdateEnabled keeps dependent
 * inputs enabled only while their check box is checked.
 */
using Solveto.ClickRecorder.DocWriter;
using Solveto.Properties;
using Solveto.Windows.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Solveto.ClickRecorder
{
    public class OptionsForm : Form
    {
        /// <summary>
        /// Each constant is the index of a tab page in the order the pages are added to TabControl
        /// in InitializeComponent. Pass one to ShowOptionsForm to open the dialog on that page;
        /// reordering the pages changes what these values select.
        /// </summary>
        public const int TabCapture = 0;
        public const int TabImageResize = 1;
        public const int TabImageName = 2;
        public const int TabImageFolder = 3;
        public const int TabText = 4;
        public const int TabHtml = 5;
        public const int TabWord = 6;

        MainForm _MainForm;

        /// <summary>
        /// Prefers the instance passed to the constructor, and otherwise falls back to Owner. The
        /// cast gives null when there is no owner, and throws if the owner is some other kind of
        /// form.
        /// </summary>
        protected MainForm MainForm
        {
            get
            {
                if (_MainForm == null)
                    return (MainForm) this.Owner;
                else
                    return _MainForm;
            }
        }

        #region IDE created fields etc.

        /// <summary>
        /// Maximum is set after InitializeComponent so it replaces the designer value. It must be
        /// in place before Load assigns numImageNumber.Value, because NumericUpDown throws
        /// ArgumentOutOfRangeException for values outside its bounds.
        /// </summary>
        public OptionsForm(MainForm owner)
        {
            InitializeComponent();

            _MainForm = owner;

            numImageNumber.Maximum = Settings.ImageNumberMax;
            txtHtmlTemplate.InitialDirectory = txtWordTemplate.InitialDirectory = DocWriter.DocWriter.TemplateDirectory;
        }
        /// <summary>
        /// Leaves _MainForm null, so the MainForm property resolves through Owner when it is first
        /// used in Load or OK.
        /// </summary>
        public OptionsForm() : this(null) { }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        private System.ComponentModel.Container components;
        private Solveto.Windows.Forms.ColorPicker BackgroundColorPicker;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.CheckBox chkAutoNumber;
        private System.Windows.Forms.CheckBox chkBackgroundTransparentPng;
        private System.Windows.Forms.CheckBox chkCaptureSound;
        private System.Windows.Forms.CheckBox chkForcePhotoshopCompatible;
        private System.Windows.Forms.CheckBox chkHilightControl;
        private System.Windows.Forms.CheckBox chkImageExtLowerCase;
        private System.Windows.Forms.RadioButton chkImageDirDoc;
        private System.Windows.Forms.RadioButton chkImageDirNone;
        private System.Windows.Forms.RadioButton chkImageDirPair;
        private System.Windows.Forms.RadioButton chkImageDirUser;
        private System.Windows.Forms.CheckBox chkImgResize;
        private System.Windows.Forms.CheckBox chkImgResizeIf;
        private System.Windows.Forms.RadioButton chkImgResizePercent;
        private System.Windows.Forms.RadioButton chkImgResizeWidth;
        private System.Windows.Forms.CheckBox chkScaleByPropertyHtml;
        private System.Windows.Forms.CheckBox chkScaleByPropertyWord;
        private System.Windows.Forms.CheckBox chkShowMouseCursor;
        private System.Windows.Forms.CheckBox chkUINameBoldHtml;
        private System.Windows.Forms.CheckBox chkUIValueBoldHtml;
        private System.Windows.Forms.RadioButton rdoImageNumAutoReset;
        private System.Windows.Forms.RadioButton rdoImageNumIncrement;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bWordAddin;
        private System.Windows.Forms.CheckedListBox clbDisableFeatures;
        private System.Windows.Forms.ComboBox lstCaptureStartAction;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.GroupBox grpImageResize;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown numAutoNumberStart;
        private System.Windows.Forms.NumericUpDown numImageDigits;
        private System.Windows.Forms.NumericUpDown numImageNumber;
        private System.Windows.Forms.NumericUpDown numImgReisze;
        private System.Windows.Forms.NumericUpDown numImgResizeIf;
        private System.Windows.Forms.TabControl TabControl;
        private System.Windows.Forms.TabPage TabPageHtml;
        private System.Windows.Forms.TabPage TabPageImageFolder;
        private System.Windows.Forms.TabPage TabPageImageName;
        private System.Windows.Forms.TabPage TabPageImageResize;
        private System.Windows.Forms.TabPage TabPageRecord;
        private System.Windows.Forms.TabPage TabPageText;
        private System.Windows.Forms.TabPage TabPageWord;
        private System.Windows.Forms.TableLayoutPanel _RootTableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
        private System.Windows.Forms.TextBox tImageDir;
        private System.Windows.Forms.TextBox txtImagePrefix;
        private Solveto.Windows.Forms.FileTextBox txtHtmlTemplate;
        private Solveto.Windows.Forms.FileTextBox txtWordDocTemplate;
        private Solveto.Windows.Forms.FileTextBox txtWordTemplate;

        /// <summary>
        /// Designer layout code: ApplyResources supplies texts, sizes and positions. The numeric
        /// bounds set here limit what Load can assign: resize value 1–99999 (default 100), minimum
        /// width 1–99999 (default 400), digits 1–8, text start number 1–999. The same UpdateEnabled
        /// handler is attached to four check boxes.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
            this.chkShowMouseCursor = new System.Windows.Forms.CheckBox();
            this.chkHilightControl = new System.Windows.Forms.CheckBox();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.chkCaptureSound = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.TabControl = new System.Windows.Forms.TabControl();
            this.TabPageRecord = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label17 = new System.Windows.Forms.Label();
            this.lstCaptureStartAction = new System.Windows.Forms.ComboBox();
            this.label18 = new System.Windows.Forms.Label();
            this.clbDisableFeatures = new System.Windows.Forms.CheckedListBox();
            this.TabPageImageResize = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
            this.chkImgResize = new System.Windows.Forms.CheckBox();
            this.chkForcePhotoshopCompatible = new System.Windows.Forms.CheckBox();
            this.grpImageResize = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.chkImgResizePercent = new System.Windows.Forms.RadioButton();
            this.chkImgResizeWidth = new System.Windows.Forms.RadioButton();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.numImgReisze = new System.Windows.Forms.NumericUpDown();
            this.chkImgResizeIf = new System.Windows.Forms.CheckBox();
            this.numImgResizeIf = new System.Windows.Forms.NumericUpDown();
            this.label19 = new System.Windows.Forms.Label();
            this.BackgroundColorPicker = new Solveto.Windows.Forms.ColorPicker();
            this.chkBackgroundTransparentPng = new System.Windows.Forms.CheckBox();
            this.TabPageImageName = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtImagePrefix = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.numImageNumber = new System.Windows.Forms.NumericUpDown();
            this.rdoImageNumIncrement = new System.Windows.Forms.RadioButton();
            this.rdoImageNumAutoReset = new System.Windows.Forms.RadioButton();
            this.numImageDigits = new System.Windows.Forms.NumericUpDown();
            this.chkImageExtLowerCase = new System.Windows.Forms.CheckBox();
            this.TabPageImageFolder = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.label6 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.chkImageDirPair = new System.Windows.Forms.RadioButton();
            this.chkImageDirNone = new System.Windows.Forms.RadioButton();
            this.label7 = new System.Windows.Forms.Label();
            this.tImageDir = new System.Windows.Forms.TextBox();
            this.chkImageDirDoc = new System.Windows.Forms.RadioButton();
            this.chkImageDirUser = new System.Windows.Forms.RadioButton();
            this.TabPageText = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.chkAutoNumber = new System.Windows.Forms.CheckBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.numAutoNumberStart = new System.Windows.Forms.NumericUpDown();
            this.TabPageHtml = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.label9 = new System.Windows.Forms.Label();
            this.txtHtmlTemplate = new Solveto.Windows.Forms.FileTextBox();
            this.chkScaleByPropertyHtml = new System.Windows.Forms.CheckBox();
            this.chkUINameBoldHtml = new System.Windows.Forms.CheckBox();
            this.chkUIValueBoldHtml = new System.Windows.Forms.CheckBox();
            this.TabPageWord = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
            this.label10 = new System.Windows.Forms.Label();
            this.bWordAddin = new System.Windows.Forms.Button();
            this.txtWordDocTemplate = new Solveto.Windows.Forms.FileTextBox();
            this.txtWordTemplate = new Solveto.Windows.Forms.FileTextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.chkScaleByPropertyWord = new System.Windows.Forms.CheckBox();
            this._RootTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.TabControl.SuspendLayout();
            this.TabPageRecord.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.TabPageImageResize.SuspendLayout();
            this.tableLayoutPanel8.SuspendLayout();
            this.grpImageResize.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numImgReisze)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numImgResizeIf)).BeginInit();
            this.TabPageImageName.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numImageNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numImageDigits)).BeginInit();
            this.TabPageImageFolder.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.TabPageText.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoNumberStart)).BeginInit();
            this.TabPageHtml.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            this.TabPageWord.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            this._RootTableLayoutPanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkShowMouseCursor
            // 
            this.chkShowMouseCursor.AccessibleDescription = null;
            this.chkShowMouseCursor.AccessibleName = null;
            resources.ApplyResources(this.chkShowMouseCursor, "chkShowMouseCursor");
            this.chkShowMouseCursor.BackgroundImage = null;
            this.chkShowMouseCursor.Font = null;
            this.chkShowMouseCursor.Name = "chkShowMouseCursor";
            // 
            // chkHilightControl
            // 
            this.chkHilightControl.AccessibleDescription = null;
            this.chkHilightControl.AccessibleName = null;
            resources.ApplyResources(this.chkHilightControl, "chkHilightControl");
            this.chkHilightControl.BackgroundImage = null;
            this.chkHilightControl.Font = null;
            this.chkHilightControl.Name = "chkHilightControl";
            // 
            // bOK
            // 
            this.bOK.AccessibleDescription = null;
            this.bOK.AccessibleName = null;
            resources.ApplyResources(this.bOK, "bOK");
            this.bOK.BackgroundImage = null;
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Font = null;
            this.bOK.Name = "bOK";
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            this.bCancel.AccessibleDescription = null;
            this.bCancel.AccessibleName = null;
            resources.ApplyResources(this.bCancel, "bCancel");
            this.bCancel.BackgroundImage = null;
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Font = null;
            this.bCancel.Name = "bCancel";
            // 
            // chkCaptureSound
            // 
            this.chkCaptureSound.AccessibleDescription = null;
            this.chkCaptureSound.AccessibleName = null;
            resources.ApplyResources(this.chkCaptureSound, "chkCaptureSound");
            this.chkCaptureSound.BackgroundImage = null;
            this.chkCaptureSound.Font = null;
            this.chkCaptureSound.Name = "chkCaptureSound";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // TabControl
            // 
            this.TabControl.AccessibleDescription = null;
            this.TabControl.AccessibleName = null;
            resources.ApplyResources(this.TabControl, "TabControl");
            this.TabControl.BackgroundImage = null;
            this.TabControl.Controls.Add(this.TabPageRecord);
            this.TabControl.Controls.Add(this.TabPageImageResize);
            this.TabControl.Controls.Add(this.TabPageImageName);
            this.TabControl.Controls.Add(this.TabPageImageFolder);
            this.TabControl.Controls.Add(this.TabPageText);
            this.TabControl.Controls.Add(this.TabPageHtml);
            this.TabControl.Controls.Add(this.TabPageWord);
            this.TabControl.Font = null;
            this.TabControl.Name = "TabControl";
            this.TabControl.SelectedIndex = 0;
            // 
            // TabPageRecord
            // 
            this.TabPageRecord.AccessibleDescription = null;
            this.TabPageRecord.AccessibleName = null;
            resources.ApplyResources(this.TabPageRecord, "TabPageRecord");
            this.TabPageRecord.BackgroundImage = null;
            this.TabPageRecord.Controls.Add(this.tableLayoutPanel1);
            this.TabPageRecord.Font = null;
            this.TabPageRecord.Name = "TabPageRecord";
            this.TabPageRecord.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AccessibleDescription = null;
            this.tableLayoutPanel1.AccessibleName = null;
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.BackgroundImage = null;
            this.tableLayoutPanel1.Controls.Add(this.label17, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.chkHilightControl, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.chkShowMouseCursor, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lstCaptureStartAction, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.label18, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.clbDisableFeatures, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.chkCaptureSound, 1, 1);
            this.tableLayoutPanel1.Font = null;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // label17
            // 
            this.label17.AccessibleDescription = null;
            this.label17.AccessibleName = null;
            resources.ApplyResources(this.label17, "label17");
            this.label17.Font = null;
            this.label17.Name = "label17";
            // 
            // lstCaptureStartAction
            // 
            this.lstCaptureStartAction.AccessibleDescription = null;
            this.lstCaptureStartAction.AccessibleName = null;
            resources.ApplyResources(this.lstCaptureStartAction, "lstCaptureStartAction");
            this.lstCaptureStartAction.BackgroundImage = null;
            this.lstCaptureStartAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lstCaptureStartAction.Font = null;
            this.lstCaptureStartAction.Items.AddRange(new object[] {
            resources.GetString("lstCaptureStartAction.Items"),
            resources.GetString("lstCaptureStartAction.Items1"),
            resources.GetString("lstCaptureStartAction.Items2")});
            this.lstCaptureStartAction.Name = "lstCaptureStartAction";
            // 
            // label18
            // 
            this.label18.AccessibleDescription = null;
            this.label18.AccessibleName = null;
            resources.ApplyResources(this.label18, "label18");
            this.tableLayoutPanel1.SetColumnSpan(this.label18, 2);
            this.label18.Font = null;
            this.label18.Name = "label18";
            // 
            // clbDisableFeatures
            // 
            this.clbDisableFeatures.AccessibleDescription = null;
            this.clbDisableFeatures.AccessibleName = null;
            resources.ApplyResources(this.clbDisableFeatures, "clbDisableFeatures");
            this.clbDisableFeatures.BackgroundImage = null;
            this.clbDisableFeatures.CheckOnClick = true;
            this.tableLayoutPanel1.SetColumnSpan(this.clbDisableFeatures, 2);
            this.clbDisableFeatures.Font = null;
            this.clbDisableFeatures.FormattingEnabled = true;
            this.clbDisableFeatures.Items.AddRange(new object[] {
            resources.GetString("clbDisableFeatures.Items"),
            resources.GetString("clbDisableFeatures.Items1"),
            resources.GetString("clbDisableFeatures.Items2")});
            this.clbDisableFeatures.Name = "clbDisableFeatures";
            // 
            // TabPageImageResize
            // 
            this.TabPageImageResize.AccessibleDescription = null;
            this.TabPageImageResize.AccessibleName = null;
            resources.ApplyResources(this.TabPageImageResize, "TabPageImageResize");
            this.TabPageImageResize.BackgroundImage = null;
            this.TabPageImageResize.Controls.Add(this.tableLayoutPanel8);
            this.TabPageImageResize.Font = null;
            this.TabPageImageResize.Name = "TabPageImageResize";
            this.TabPageImageResize.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel8
            // 
            this.tableLayoutPanel8.AccessibleDescription = null;
            this.tableLayoutPanel8.AccessibleName = null;
            resources.ApplyResources(this.tableLayoutPanel8, "tableLayoutPanel8");
            this.tableLayoutPanel8.BackgroundImage = null;
            this.tableLayoutPanel8.Controls.Add(this.chkImgResize, 0, 2);
            this.tableLayoutPanel8.Controls.Add(this.chkForcePhotoshopCompatible, 0, 4);
            this.tableLayoutPanel8.Controls.Add(this.grpImageResize, 0, 3);
            this.tableLayoutPanel8.Controls.Add(this.label19, 0, 0);
            this.tableLayoutPanel8.Controls.Add(this.BackgroundColorPicker, 1, 0);
            this.tableLayoutPanel8.Controls.Add(this.chkBackgroundTransparentPng, 1, 1);
            this.tableLayoutPanel8.Font = null;
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            // 
            // chkImgResize
            // 
            this.chkImgResize.AccessibleDescription = null;
            this.chkImgResize.AccessibleName = null;
            resources.ApplyResources(this.chkImgResize, "chkImgResize");
            this.chkImgResize.BackgroundImage = null;
            this.tableLayoutPanel8.SetColumnSpan(this.chkImgResize, 2);
            this.chkImgResize.Font = null;
            this.chkImgResize.Name = "chkImgResize";
            this.chkImgResize.CheckedChanged += new System.EventHandler(this.UpdateEnabled);
            // 
            // chkForcePhotoshopCompatible
            // 
            this.chkForcePhotoshopCompatible.AccessibleDescription = null;
            this.chkForcePhotoshopCompatible.AccessibleName = null;
            resources.ApplyResources(this.chkForcePhotoshopCompatible, "chkForcePhotoshopCompatible");
            this.chkForcePhotoshopCompatible.BackgroundImage = null;
            this.tableLayoutPanel8.SetColumnSpan(this.chkForcePhotoshopCompatible, 2);
            this.chkForcePhotoshopCompatible.Font = null;
            this.chkForcePhotoshopCompatible.Name = "chkForcePhotoshopCompatible";
            // 
            // grpImageResize
            // 
            this.grpImageResize.AccessibleDescription = null;
            this.grpImageResize.AccessibleName = null;
            resources.ApplyResources(this.grpImageResize, "grpImageResize");
            this.grpImageResize.BackgroundImage = null;
            this.tableLayoutPanel8.SetColumnSpan(this.grpImageResize, 2);
            this.grpImageResize.Controls.Add(this.tableLayoutPanel3);
            this.grpImageResize.Font = null;
            this.grpImageResize.Name = "grpImageResize";
            this.grpImageResize.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.AccessibleDescription = null;
            this.tableLayoutPanel3.AccessibleName = null;
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.BackgroundImage = null;
            this.tableLayoutPanel3.Controls.Add(this.chkImgResizePercent, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.chkImgResizeWidth, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.label12, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.label11, 2, 3);
            this.tableLayoutPanel3.Controls.Add(this.numImgReisze, 1, 2);
            this.tableLayoutPanel3.Controls.Add(this.chkImgResizeIf, 0, 3);
            this.tableLayoutPanel3.Controls.Add(this.numImgResizeIf, 1, 3);
            this.tableLayoutPanel3.Font = null;
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // chkImgResizePercent
            // 
            this.chkImgResizePercent.AccessibleDescription = null;
            this.chkImgResizePercent.AccessibleName = null;
            resources.ApplyResources(this.chkImgResizePercent, "chkImgResizePercent");
            this.chkImgResizePercent.BackgroundImage = null;
            this.chkImgResizePercent.Checked = true;
            this.tableLayoutPanel3.SetColumnSpan(this.chkImgResizePercent, 3);
            this.chkImgResizePercent.Font = null;
            this.chkImgResizePercent.Name = "chkImgResizePercent";
            this.chkImgResizePercent.TabStop = true;
            // 
            // chkImgResizeWidth
            // 
            this.chkImgResizeWidth.AccessibleDescription = null;
            this.chkImgResizeWidth.AccessibleName = null;
            resources.ApplyResources(this.chkImgResizeWidth, "chkImgResizeWidth");
            this.chkImgResizeWidth.BackgroundImage = null;
            this.tableLayoutPanel3.SetColumnSpan(this.chkImgResizeWidth, 3);
            this.chkImgResizeWidth.Font = null;
            this.chkImgResizeWidth.Name = "chkImgResizeWidth";
            // 
            // label12
            // 
            this.label12.AccessibleDescription = null;
            this.label12.AccessibleName = null;
            resources.ApplyResources(this.label12, "label12");
            this.label12.Font = null;
            this.label12.Name = "label12";
            // 
            // label11
            // 
            this.label11.AccessibleDescription = null;
            this.label11.AccessibleName = null;
            resources.ApplyResources(this.label11, "label11");
            this.label11.Font = null;
            this.label11.Name = "label11";
            // 
            // numImgReisze
            // 
            this.numImgReisze.AccessibleDescription = null;
            this.numImgReisze.AccessibleName = null;
            resources.ApplyResources(this.numImgReisze, "numImgReisze");
            this.numImgReisze.Font = null;
            this.numImgReisze.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.numImgReisze.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numImgReisze.Name = "numImgReisze";
            this.numImgReisze.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // chkImgResizeIf
            // 
            this.chkImgResizeIf.AccessibleDescription = null;
            this.chkImgResizeIf.AccessibleName = null;
            resources.ApplyResources(this.chkImgResizeIf, "chkImgResizeIf");
            this.chkImgResizeIf.BackgroundImage = null;
            this.chkImgResizeIf.Font = null;
            this.chkImgResizeIf.Name = "chkImgResizeIf";
            this.chkImgResizeIf.CheckedChanged += new System.EventHandler(this.UpdateEnabled);
            // 
            // numImgResizeIf
            // 
            this.numImgResizeIf.AccessibleDescription = null;
            this.numImgResizeIf.AccessibleName = null;
            resources.ApplyResources(this.numImgResizeIf, "numImgResizeIf");
            this.numImgResizeIf.Font = null;
            this.numImgResizeIf.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.numImgResizeIf.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numImgResizeIf.Name = "numImgResizeIf";
            this.numImgResizeIf.Value = new decimal(new int[] {
            400,
            0,
            0,
            0});
            // 
            // label19
            // 
            this.label19.AccessibleDescription = null;
            this.label19.AccessibleName = null;
            resources.ApplyResources(this.label19, "label19");
            this.label19.Font = null;
            this.label19.Name = "label19";
            // 
            // BackgroundColorPicker
            // 
            this.BackgroundColorPicker.AccessibleDescription = null;
            this.BackgroundColorPicker.AccessibleName = null;
            resources.ApplyResources(this.BackgroundColorPicker, "BackgroundColorPicker");
            this.BackgroundColorPicker.BackgroundImage = null;
            this.BackgroundColorPicker.Color = System.Drawing.Color.Black;
            this.BackgroundColorPicker.Font = null;
            this.BackgroundColorPicker.Name = "BackgroundColorPicker";
            // 
            // chkBackgroundTransparentPng
            // 
            this.chkBackgroundTransparentPng.AccessibleDescription = null;
            this.chkBackgroundTransparentPng.AccessibleName = null;
            resources.ApplyResources(this.chkBackgroundTransparentPng, "chkBackgroundTransparentPng");
            this.chkBackgroundTransparentPng.BackgroundImage = null;
            this.chkBackgroundTransparentPng.Font = null;
            this.chkBackgroundTransparentPng.Name = "chkBackgroundTransparentPng";
            this.chkBackgroundTransparentPng.UseVisualStyleBackColor = true;
            // 
            // TabPageImageName
            // 
            this.TabPageImageName.AccessibleDescription = null;
            this.TabPageImageName.AccessibleName = null;
            resources.ApplyResources(this.TabPageImageName, "TabPageImageName");
            this.TabPageImageName.BackgroundImage = null;
            this.TabPageImageName.Controls.Add(this.tableLayoutPanel4);
            this.TabPageImageName.Font = null;
            this.TabPageImageName.Name = "TabPageImageName";
            this.TabPageImageName.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.AccessibleDescription = null;
            this.tableLayoutPanel4.AccessibleName = null;
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.BackgroundImage = null;
            this.tableLayoutPanel4.Controls.Add(this.label5, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.label3, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.label4, 0, 2);
            this.tableLayoutPanel4.Controls.Add(this.txtImagePrefix, 1, 1);
            this.tableLayoutPanel4.Controls.Add(this.groupBox1, 0, 3);
            this.tableLayoutPanel4.Controls.Add(this.numImageDigits, 1, 2);
            this.tableLayoutPanel4.Controls.Add(this.chkImageExtLowerCase, 0, 4);
            this.tableLayoutPanel4.Font = null;
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // label5
            // 
            this.label5.AccessibleDescription = null;
            this.label5.AccessibleName = null;
            resources.ApplyResources(this.label5, "label5");
            this.tableLayoutPanel4.SetColumnSpan(this.label5, 2);
            this.label5.Font = null;
            this.label5.Name = "label5";
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Font = null;
            this.label4.Name = "label4";
            // 
            // txtImagePrefix
            // 
            this.txtImagePrefix.AccessibleDescription = null;
            this.txtImagePrefix.AccessibleName = null;
            resources.ApplyResources(this.txtImagePrefix, "txtImagePrefix");
            this.txtImagePrefix.BackgroundImage = null;
            this.txtImagePrefix.Font = null;
            this.txtImagePrefix.Name = "txtImagePrefix";
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.tableLayoutPanel4.SetColumnSpan(this.groupBox1, 2);
            this.groupBox1.Controls.Add(this.numImageNumber);
            this.groupBox1.Controls.Add(this.rdoImageNumIncrement);
            this.groupBox1.Controls.Add(this.rdoImageNumAutoReset);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // numImageNumber
            // 
            this.numImageNumber.AccessibleDescription = null;
            this.numImageNumber.AccessibleName = null;
            resources.ApplyResources(this.numImageNumber, "numImageNumber");
            this.numImageNumber.Font = null;
            this.numImageNumber.Name = "numImageNumber";
            // 
            // rdoImageNumIncrement
            // 
            this.rdoImageNumIncrement.AccessibleDescription = null;
            this.rdoImageNumIncrement.AccessibleName = null;
            resources.ApplyResources(this.rdoImageNumIncrement, "rdoImageNumIncrement");
            this.rdoImageNumIncrement.BackgroundImage = null;
            this.rdoImageNumIncrement.Font = null;
            this.rdoImageNumIncrement.Name = "rdoImageNumIncrement";
            // 
            // rdoImageNumAutoReset
            // 
            this.rdoImageNumAutoReset.AccessibleDescription = null;
            this.rdoImageNumAutoReset.AccessibleName = null;
            resources.ApplyResources(this.rdoImageNumAutoReset, "rdoImageNumAutoReset");
            this.rdoImageNumAutoReset.BackgroundImage = null;
            this.rdoImageNumAutoReset.Font = null;
            this.rdoImageNumAutoReset.Name = "rdoImageNumAutoReset";
            // 
            // numImageDigits
            // 
            this.numImageDigits.AccessibleDescription = null;
            this.numImageDigits.AccessibleName = null;
            resources.ApplyResources(this.numImageDigits, "numImageDigits");
            this.numImageDigits.Font = null;
            this.numImageDigits.Maximum = new decimal(new int[] {
            8,
            0,
            0,
            0});
            this.numImageDigits.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numImageDigits.Name = "numImageDigits";
            this.numImageDigits.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // chkImageExtLowerCase
            // 
            this.chkImageExtLowerCase.AccessibleDescription = null;
            this.chkImageExtLowerCase.AccessibleName = null;
            resources.ApplyResources(this.chkImageExtLowerCase, "chkImageExtLowerCase");
            this.chkImageExtLowerCase.BackgroundImage = null;
            this.tableLayoutPanel4.SetColumnSpan(this.chkImageExtLowerCase, 2);
            this.chkImageExtLowerCase.Font = null;
            this.chkImageExtLowerCase.Name = "chkImageExtLowerCase";
            // 
            // TabPageImageFolder
            // 
            this.TabPageImageFolder.AccessibleDescription = null;
            this.TabPageImageFolder.AccessibleName = null;
            resources.ApplyResources(this.TabPageImageFolder, "TabPageImageFolder");
            this.TabPageImageFolder.BackgroundImage = null;
            this.TabPageImageFolder.Controls.Add(this.tableLayoutPanel5);
            this.TabPageImageFolder.Font = null;
            this.TabPageImageFolder.Name = "TabPageImageFolder";
            this.TabPageImageFolder.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.AccessibleDescription = null;
            this.tableLayoutPanel5.AccessibleName = null;
            resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
            this.tableLayoutPanel5.BackgroundImage = null;
            this.tableLayoutPanel5.Controls.Add(this.label6, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.label8, 0, 6);
            this.tableLayoutPanel5.Controls.Add(this.chkImageDirPair, 0, 1);
            this.tableLayoutPanel5.Controls.Add(this.chkImageDirNone, 0, 5);
            this.tableLayoutPanel5.Controls.Add(this.label7, 0, 2);
            this.tableLayoutPanel5.Controls.Add(this.tImageDir, 1, 4);
            this.tableLayoutPanel5.Controls.Add(this.chkImageDirDoc, 0, 3);
            this.tableLayoutPanel5.Controls.Add(this.chkImageDirUser, 0, 4);
            this.tableLayoutPanel5.Font = null;
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            // 
            // label6
            // 
            this.label6.AccessibleDescription = null;
            this.label6.AccessibleName = null;
            resources.ApplyResources(this.label6, "label6");
            this.tableLayoutPanel5.SetColumnSpan(this.label6, 2);
            this.label6.Font = null;
            this.label6.Name = "label6";
            // 
            // label8
            // 
            this.label8.AccessibleDescription = null;
            this.label8.AccessibleName = null;
            resources.ApplyResources(this.label8, "label8");
            this.label8.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tableLayoutPanel5.SetColumnSpan(this.label8, 2);
            this.label8.Font = null;
            this.label8.Name = "label8";
            // 
            // chkImageDirPair
            // 
            this.chkImageDirPair.AccessibleDescription = null;
            this.chkImageDirPair.AccessibleName = null;
            resources.ApplyResources(this.chkImageDirPair, "chkImageDirPair");
            this.chkImageDirPair.BackgroundImage = null;
            this.chkImageDirPair.Checked = true;
            this.tableLayoutPanel5.SetColumnSpan(this.chkImageDirPair, 2);
            this.chkImageDirPair.Font = null;
            this.chkImageDirPair.Name = "chkImageDirPair";
            this.chkImageDirPair.TabStop = true;
            this.chkImageDirPair.Tag = "Windows";
            // 
            // chkImageDirNone
            // 
            this.chkImageDirNone.AccessibleDescription = null;
            this.chkImageDirNone.AccessibleName = null;
            resources.ApplyResources(this.chkImageDirNone, "chkImageDirNone");
            this.chkImageDirNone.BackgroundImage = null;
            this.tableLayoutPanel5.SetColumnSpan(this.chkImageDirNone, 2);
            this.chkImageDirNone.Font = null;
            this.chkImageDirNone.Name = "chkImageDirNone";
            this.chkImageDirNone.Tag = "None";
            // 
            // label7
            // 
            this.label7.AccessibleDescription = null;
            this.label7.AccessibleName = null;
            resources.ApplyResources(this.label7, "label7");
            this.label7.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tableLayoutPanel5.SetColumnSpan(this.label7, 2);
            this.label7.Font = null;
            this.label7.Name = "label7";
            // 
            // tImageDir
            // 
            this.tImageDir.AccessibleDescription = null;
            this.tImageDir.AccessibleName = null;
            resources.ApplyResources(this.tImageDir, "tImageDir");
            this.tImageDir.BackgroundImage = null;
            this.tImageDir.Font = null;
            this.tImageDir.Name = "tImageDir";
            // 
            // chkImageDirDoc
            // 
            this.chkImageDirDoc.AccessibleDescription = null;
            this.chkImageDirDoc.AccessibleName = null;
            resources.ApplyResources(this.chkImageDirDoc, "chkImageDirDoc");
            this.chkImageDirDoc.BackgroundImage = null;
            this.tableLayoutPanel5.SetColumnSpan(this.chkImageDirDoc, 2);
            this.chkImageDirDoc.Font = null;
            this.chkImageDirDoc.Name = "chkImageDirDoc";
            this.chkImageDirDoc.Tag = "Document";
            // 
            // chkImageDirUser
            // 
            this.chkImageDirUser.AccessibleDescription = null;
            this.chkImageDirUser.AccessibleName = null;
            resources.ApplyResources(this.chkImageDirUser, "chkImageDirUser");
            this.chkImageDirUser.BackgroundImage = null;
            this.chkImageDirUser.Font = null;
            this.chkImageDirUser.Name = "chkImageDirUser";
            this.chkImageDirUser.Tag = "User";
            this.chkImageDirUser.CheckedChanged += new System.EventHandler(this.UpdateEnabled);
            // 
            // TabPageText
            // 
            this.TabPageText.AccessibleDescription = null;
            this.TabPageText.AccessibleName = null;
            resources.ApplyResources(this.TabPageText, "TabPageText");
            this.TabPageText.BackgroundImage = null;
            this.TabPageText.Controls.Add(this.tableLayoutPanel2);
            this.TabPageText.Font = null;
            this.TabPageText.Name = "TabPageText";
            this.TabPageText.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.AccessibleDescription = null;
            this.tableLayoutPanel2.AccessibleName = null;
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.BackgroundImage = null;
            this.tableLayoutPanel2.Controls.Add(this.chkAutoNumber, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.label16, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.label15, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.numAutoNumberStart, 1, 1);
            this.tableLayoutPanel2.Font = null;
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // chkAutoNumber
            // 
            this.chkAutoNumber.AccessibleDescription = null;
            this.chkAutoNumber.AccessibleName = null;
            resources.ApplyResources(this.chkAutoNumber, "chkAutoNumber");
            this.chkAutoNumber.BackgroundImage = null;
            this.tableLayoutPanel2.SetColumnSpan(this.chkAutoNumber, 2);
            this.chkAutoNumber.Font = null;
            this.chkAutoNumber.Name = "chkAutoNumber";
            this.chkAutoNumber.CheckedChanged += new System.EventHandler(this.UpdateEnabled);
            // 
            // label16
            // 
            this.label16.AccessibleDescription = null;
            this.label16.AccessibleName = null;
            resources.ApplyResources(this.label16, "label16");
            this.label16.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tableLayoutPanel2.SetColumnSpan(this.label16, 2);
            this.label16.Font = null;
            this.label16.Name = "label16";
            // 
            // label15
            // 
            this.label15.AccessibleDescription = null;
            this.label15.AccessibleName = null;
            resources.ApplyResources(this.label15, "label15");
            this.label15.Font = null;
            this.label15.Name = "label15";
            // 
            // numAutoNumberStart
            // 
            this.numAutoNumberStart.AccessibleDescription = null;
            this.numAutoNumberStart.AccessibleName = null;
            resources.ApplyResources(this.numAutoNumberStart, "numAutoNumberStart");
            this.numAutoNumberStart.Font = null;
            this.numAutoNumberStart.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numAutoNumberStart.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numAutoNumberStart.Name = "numAutoNumberStart";
            this.numAutoNumberStart.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // TabPageHtml
            // 
            this.TabPageHtml.AccessibleDescription = null;
            this.TabPageHtml.AccessibleName = null;
            resources.ApplyResources(this.TabPageHtml, "TabPageHtml");
            this.TabPageHtml.BackgroundImage = null;
            this.TabPageHtml.Controls.Add(this.tableLayoutPanel6);
            this.TabPageHtml.Font = null;
            this.TabPageHtml.Name = "TabPageHtml";
            this.TabPageHtml.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel6
            // 
            this.tableLayoutPanel6.AccessibleDescription = null;
            this.tableLayoutPanel6.AccessibleName = null;
            resources.ApplyResources(this.tableLayoutPanel6, "tableLayoutPanel6");
            this.tableLayoutPanel6.BackgroundImage = null;
            this.tableLayoutPanel6.Controls.Add(this.label9, 0, 3);
            this.tableLayoutPanel6.Controls.Add(this.txtHtmlTemplate, 1, 3);
            this.tableLayoutPanel6.Controls.Add(this.chkScaleByPropertyHtml, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.chkUINameBoldHtml, 0, 1);
            this.tableLayoutPanel6.Controls.Add(this.chkUIValueBoldHtml, 0, 2);
            this.tableLayoutPanel6.Font = null;
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            // 
            // label9
            // 
            this.label9.AccessibleDescription = null;
            this.label9.AccessibleName = null;
            resources.ApplyResources(this.label9, "label9");
            this.label9.Font = null;
            this.label9.Name = "label9";
            // 
            // txtHtmlTemplate
            // 
            this.txtHtmlTemplate.AccessibleDescription = null;
            this.txtHtmlTemplate.AccessibleName = null;
            resources.ApplyResources(this.txtHtmlTemplate, "txtHtmlTemplate");
            this.txtHtmlTemplate.BackgroundImage = null;
            this.txtHtmlTemplate.DefaultExt = ".htm";
            this.txtHtmlTemplate.Font = null;
            this.txtHtmlTemplate.Name = "txtHtmlTemplate";
            // 
            // chkScaleByPropertyHtml
            // 
            this.chkScaleByPropertyHtml.AccessibleDescription = null;
            this.chkScaleByPropertyHtml.AccessibleName = null;
            resources.ApplyResources(this.chkScaleByPropertyHtml, "chkScaleByPropertyHtml");
            this.chkScaleByPropertyHtml.BackgroundImage = null;
            this.tableLayoutPanel6.SetColumnSpan(this.chkScaleByPropertyHtml, 2);
            this.chkScaleByPropertyHtml.Font = null;
            this.chkScaleByPropertyHtml.Name = "chkScaleByPropertyHtml";
            this.chkScaleByPropertyHtml.UseVisualStyleBackColor = true;
            // 
            // chkUINameBoldHtml
            // 
            this.chkUINameBoldHtml.AccessibleDescription = null;
            this.chkUINameBoldHtml.AccessibleName = null;
            resources.ApplyResources(this.chkUINameBoldHtml, "chkUINameBoldHtml");
            this.chkUINameBoldHtml.BackgroundImage = null;
            this.tableLayoutPanel6.SetColumnSpan(this.chkUINameBoldHtml, 2);
            this.chkUINameBoldHtml.Font = null;
            this.chkUINameBoldHtml.Name = "chkUINameBoldHtml";
            this.chkUINameBoldHtml.UseVisualStyleBackColor = true;
            // 
            // chkUIValueBoldHtml
            // 
            this.chkUIValueBoldHtml.AccessibleDescription = null;
            this.chkUIValueBoldHtml.AccessibleName = null;
            resources.ApplyResources(this.chkUIValueBoldHtml, "chkUIValueBoldHtml");
            this.chkUIValueBoldHtml.BackgroundImage = null;
            this.tableLayoutPanel6.SetColumnSpan(this.chkUIValueBoldHtml, 2);
            this.chkUIValueBoldHtml.Font = null;
            this.chkUIValueBoldHtml.Name = "chkUIValueBoldHtml";
            this.chkUIValueBoldHtml.UseVisualStyleBackColor = true;
            // 
            // TabPageWord
            // 
            this.TabPageWord.AccessibleDescription = null;
            this.TabPageWord.AccessibleName = null;
            resources.ApplyResources(this.TabPageWord, "TabPageWord");
            this.TabPageWord.BackgroundImage = null;
            this.TabPageWord.Controls.Add(this.tableLayoutPanel7);
            this.TabPageWord.Font = null;
            this.TabPageWord.Name = "TabPageWord";
            this.TabPageWord.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel7
            // 
            this.tableLayoutPanel7.AccessibleDescription = null;
            this.tableLayoutPanel7.AccessibleName = null;
            resources.ApplyResources(this.tableLayoutPanel7, "tableLayoutPanel7");
            this.tableLayoutPanel7.BackgroundImage = null;
            this.tableLayoutPanel7.Controls.Add(this.label10, 0, 1);
            this.tableLayoutPanel7.Controls.Add(this.bWordAddin, 0, 3);
            this.tableLayoutPanel7.Controls.Add(this.txtWordDocTemplate, 1, 2);
            this.tableLayoutPanel7.Controls.Add(this.txtWordTemplate, 1, 1);
            this.tableLayoutPanel7.Controls.Add(this.label14, 0, 2);
            this.tableLayoutPanel7.Controls.Add(this.chkScaleByPropertyWord, 0, 0);
            this.tableLayoutPanel7.Font = null;
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            // 
            // label10
            // 
            this.label10.AccessibleDescription = null;
            this.label10.AccessibleName = null;
            resources.ApplyResources(this.label10, "label10");
            this.label10.Font = null;
            this.label10.Name = "label10";
            // 
            // bWordAddin
            // 
            this.bWordAddin.AccessibleDescription = null;
            this.bWordAddin.AccessibleName = null;
            resources.ApplyResources(this.bWordAddin, "bWordAddin");
            this.bWordAddin.BackgroundImage = null;
            this.tableLayoutPanel7.SetColumnSpan(this.bWordAddin, 2);
            this.bWordAddin.Font = null;
            this.bWordAddin.Name = "bWordAddin";
            this.bWordAddin.Click += new System.EventHandler(this.bWordAddin_Click);
            // 
            // txtWordDocTemplate
            // 
            this.txtWordDocTemplate.AccessibleDescription = null;
            this.txtWordDocTemplate.AccessibleName = null;
            resources.ApplyResources(this.txtWordDocTemplate, "txtWordDocTemplate");
            this.txtWordDocTemplate.BackgroundImage = null;
            this.txtWordDocTemplate.DefaultExt = ".doc";
            this.txtWordDocTemplate.Font = null;
            this.txtWordDocTemplate.Name = "txtWordDocTemplate";
            // 
            // txtWordTemplate
            // 
            this.txtWordTemplate.AccessibleDescription = null;
            this.txtWordTemplate.AccessibleName = null;
            resources.ApplyResources(this.txtWordTemplate, "txtWordTemplate");
            this.txtWordTemplate.BackgroundImage = null;
            this.txtWordTemplate.DefaultExt = ".doc";
            this.txtWordTemplate.Font = null;
            this.txtWordTemplate.Name = "txtWordTemplate";
            // 
            // label14
            // 
            this.label14.AccessibleDescription = null;
            this.label14.AccessibleName = null;
            resources.ApplyResources(this.label14, "label14");
            this.label14.Font = null;
            this.label14.Name = "label14";
            // 
            // chkScaleByPropertyWord
            // 
            this.chkScaleByPropertyWord.AccessibleDescription = null;
            this.chkScaleByPropertyWord.AccessibleName = null;
            resources.ApplyResources(this.chkScaleByPropertyWord, "chkScaleByPropertyWord");
            this.chkScaleByPropertyWord.BackgroundImage = null;
            this.tableLayoutPanel7.SetColumnSpan(this.chkScaleByPropertyWord, 2);
            this.chkScaleByPropertyWord.Font = null;
            this.chkScaleByPropertyWord.Name = "chkScaleByPropertyWord";
            this.chkScaleByPropertyWord.UseVisualStyleBackColor = true;
            // 
            // _RootTableLayoutPanel
            // 
            this._RootTableLayoutPanel.AccessibleDescription = null;
            this._RootTableLayoutPanel.AccessibleName = null;
            resources.ApplyResources(this._RootTableLayoutPanel, "_RootTableLayoutPanel");
            this._RootTableLayoutPanel.BackgroundImage = null;
            this._RootTableLayoutPanel.Controls.Add(this.TabControl, 0, 0);
            this._RootTableLayoutPanel.Controls.Add(this.flowLayoutPanel1, 0, 1);
            this._RootTableLayoutPanel.Font = null;
            this._RootTableLayoutPanel.Name = "_RootTableLayoutPanel";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AccessibleDescription = null;
            this.flowLayoutPanel1.AccessibleName = null;
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.BackgroundImage = null;
            this.flowLayoutPanel1.Controls.Add(this.bOK);
            this.flowLayoutPanel1.Controls.Add(this.bCancel);
            this.flowLayoutPanel1.Font = null;
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // checkBox1
            // 
            this.checkBox1.AccessibleDescription = null;
            this.checkBox1.AccessibleName = null;
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.BackgroundImage = null;
            this.checkBox1.Font = null;
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.bOK;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.CancelButton = this.bCancel;
            this.Controls.Add(this._RootTableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.OptionsForm_Load);
            this.TabControl.ResumeLayout(false);
            this.TabPageRecord.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.TabPageImageResize.ResumeLayout(false);
            this.tableLayoutPanel8.ResumeLayout(false);
            this.tableLayoutPanel8.PerformLayout();
            this.grpImageResize.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numImgReisze)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numImgResizeIf)).EndInit();
            this.TabPageImageName.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numImageNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numImageDigits)).EndInit();
            this.TabPageImageFolder.ResumeLayout(false);
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.TabPageText.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoNumberStart)).EndInit();
            this.TabPageHtml.ResumeLayout(false);
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            this.TabPageWord.ResumeLayout(false);
            this.tableLayoutPanel7.ResumeLayout(false);
            this.tableLayoutPanel7.PerformLayout();
            this._RootTableLayoutPanel.ResumeLayout(false);
            this._RootTableLayoutPanel.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// A negative tab keeps the designer's selection of the first page. The using block
        /// disposes the form once ShowDialog returns, so callers read only the returned
        /// DialogResult.
        /// </summary>
        public static DialogResult ShowOptionsForm(IWin32Window owner, MainForm main, int tab)
        {
            using (OptionsForm frm = new OptionsForm(main))
            {
                if (tab >= 0)
                {
                    frm.TabControl.SelectedIndex = tab;
                }
                return frm.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Uses main both as the dialog owner and as the source of the settings, and keeps the
        /// default tab.
        /// </summary>
        public static DialogResult ShowOptionsForm(MainForm main)
        {
            return ShowOptionsForm(main, main, -1);
        }

        /// <summary>
        /// Recomputes all four dependent controls whatever the sender is, so one handler serves
        /// every linked check box. numImgResizeIf sits inside grpImageResize, so while the group is
        /// disabled it cannot be used even when its own Enabled is true.
        /// </summary>
        void UpdateEnabled(object sender, EventArgs e)
        {
            numAutoNumberStart.Enabled = chkAutoNumber.Checked;
            tImageDir.Enabled = chkImageDirUser.Checked;
            grpImageResize.Enabled = chkImgResize.Checked;
            numImgResizeIf.Enabled = chkImgResizeIf.Checked;
        }

        private void OptionsForm_Load(object sender, EventArgs e)
        {
            MainForm main = MainForm;
            // The asserts run before main and main.Recorder are dereferenced; a null here would
            // otherwise surface as a NullReferenceException a line later.
            System.Logging.Assert(main != null, "frm");

            Settings s = main.Settings;
            CaptureOptions o = main.Recorder.Options;
            System.Logging.Assert(o != null, "opt");

            Solveto.EnumHelper.Select(lstCaptureStartAction, s.CaptureStartAction);
            chkCaptureSound.Checked = s.PlaySoundOnCapture;
            // Indices 0–2 follow the order of the three items added to clbDisableFeatures;
            // bOK_Click reads the same indices, so both places must change together.
            clbDisableFeatures.SetItemChecked(0, CaptureSettings.Default.DisableDwm);
            clbDisableFeatures.SetItemChecked(1, CaptureSettings.Default.DisableDropShadow);
            clbDisableFeatures.SetItemChecked(2, CaptureSettings.Default.DisableFontSmoothing);

            chkShowMouseCursor.Checked = o.fDrawMouseCursor;
            chkHilightControl.Checked = o.fHilightControl;
            chkAutoNumber.Checked = s.TextAutoNumber;
            numAutoNumberStart.Value = s.TextAutoNumberStart;

            BackgroundColorPicker.Color = s.ImageBackgroundColor;
            chkBackgroundTransparentPng.Checked = s.IsImageBackgroundTransparent;

            // ResizeImage packs three states into one int. Zero means resizing is off, and the
            // numeric keeps its default of 100. A positive value selects the Percent button, for
            // example 50 shows Percent and 50. A negative value selects the Width button and is
            // negated for display, for example -640 shows Width and 640.
            int i = s.ResizeImage;
            if (i != 0)
            {
                chkImgResize.Checked = true;
                if (i < 0)
                {
                    chkImgResizeWidth.Checked = true;
                    i = -i;
                }
                else
                    chkImgResizePercent.Checked = true;
                numImgReisze.Value = i;
            }
            else chkImgResize.Checked = false;

            // Zero means no minimum-width condition; the box is cleared and the numeric keeps its
            // default of 400.
            i = s.ResizeImageMinWidth;
            if (i != 0)
            {
                chkImgResizeIf.Checked = true;
                numImgResizeIf.Value = i;
            }
            else chkImgResizeIf.Checked = false;

            chkForcePhotoshopCompatible.Checked = s.ForcePhotoshopCompatible;

            txtImagePrefix.Text = s.ImagePrefix;
            numImageDigits.Value = s.ImageNumberDigits;
            // A rule other than these two leaves both radio buttons unchecked. On OK that state is
            // saved as Increment.
            switch (s.ImageNumberingRule)
            {
            case ImageNumberingRule.AutoReset: rdoImageNumAutoReset.Checked = true; break;
            case ImageNumberingRule.Increment: rdoImageNumIncrement.Checked = true; break;
            }
            numImageNumber.Value = s.ImageNumber;
            chkImageExtLowerCase.Checked = s.ImageExtLowerCase;

            Solveto.EnumHelper.Select(chkImageDirNone, s.ImageDirectory);
            tImageDir.Text = s.ImageDirectoryName;
            chkScaleByPropertyHtml.Checked = s.IsImageResizeByPropertyHtml;
            chkUINameBoldHtml.Checked = CaptureSettings.Default.IsUINameBoldHtml;
            chkUIValueBoldHtml.Checked = CaptureSettings.Default.IsUIValueBoldHtml;
            txtHtmlTemplate.Text = s.HtmlTemplate;
            chkScaleByPropertyWord.Checked = s.IsImageResizeByPropertyWord;
            txtWordTemplate.Text = s.WordTemplate;
            txtWordDocTemplate.Text = s.WordDocTemplate;

            // Setting Checked raises CheckedChanged only when the value actually changes. An
            // unchecked box that stays unchecked would never update its dependents, so the enabled
            // state is forced once here.
            UpdateEnabled(sender, e);
        }

        /// <summary>
        /// bOK has DialogResult.OK, so the form closes after this handler returns. There is no
        /// validation step; the values are written as shown.
        /// </summary>
        private void bOK_Click(object sender, EventArgs e)
        {
            MainForm main = MainForm;
            System.Logging.Assert(main != null, "frm");

            Settings s = main.Settings;
            CaptureOptions o = main.Recorder.Options;
            System.Logging.Assert(o != null, "opt");

            s.CaptureStartAction = Solveto.EnumHelper.GetSelectedValue<CaptureStartAction>(lstCaptureStartAction);
            s.PlaySoundOnCapture = chkCaptureSound.Checked;
            CaptureSettings.Default.DisableDwm = clbDisableFeatures.GetItemChecked(0);
            CaptureSettings.Default.DisableDropShadow = clbDisableFeatures.GetItemChecked(1);
            CaptureSettings.Default.DisableFontSmoothing = clbDisableFeatures.GetItemChecked(2);

            o.fDrawMouseCursor = chkShowMouseCursor.Checked;
            o.fHilightControl = chkHilightControl.Checked;
            s.TextAutoNumber = chkAutoNumber.Checked;
            s.TextAutoNumberStart = (int)numAutoNumberStart.Value;

            s.ImageBackgroundColor = BackgroundColorPicker.Color;
            s.IsImageBackgroundTransparent = chkBackgroundTransparentPng.Checked;

            // This reverses the packing done in Load. Checked with Width and 640 stores -640.
            // Checked with Percent and 50 stores 50. Unchecked stores 0, whatever the numeric
            // holds.
            if (chkImgResize.Checked)
            {
                int i = (int)numImgReisze.Value;
                if (chkImgResizeWidth.Checked)
                    i = -i;
                s.ResizeImage = i;
            }
            else s.ResizeImage = 0;
            // The numeric value is kept only while the condition box is checked, and 0 records
            // that no minimum applies.
            s.ResizeImageMinWidth = chkImgResizeIf.Checked ? (int)numImgResizeIf.Value : 0;
            s.ForcePhotoshopCompatible = chkForcePhotoshopCompatible.Checked;

            s.ImagePrefix = txtImagePrefix.Text;
            s.ImageNumberDigits = (int)numImageDigits.Value;
            // Any state other than AutoReset checked is stored as Increment.
            s.ImageNumberingRule = rdoImageNumAutoReset.Checked ? ImageNumberingRule.AutoReset : ImageNumberingRule.Increment;
            s.ImageNumber = (int)numImageNumber.Value;
            s.ImageExtLowerCase = chkImageExtLowerCase.Checked;

            s.ImageDirectory = Solveto.EnumHelper.GetSelectedValue<ImageDirectoryMethod>(chkImageDirNone);
            s.ImageDirectoryName = tImageDir.Text;
            s.IsImageResizeByPropertyHtml = chkScaleByPropertyHtml.Checked;
            CaptureSettings.Default.IsUINameBoldHtml = chkUINameBoldHtml.Checked;
            CaptureSettings.Default.IsUIValueBoldHtml = chkUIValueBoldHtml.Checked;
            // The HTML and Word template paths pass through StripTemplateDirectory, while
            // WordDocTemplate is stored as entered.
            s.HtmlTemplate = DocWriter.DocWriter.StripTemplateDirectory(txtHtmlTemplate.Text);
            s.IsImageResizeByPropertyWord = chkScaleByPropertyWord.Checked;
            s.WordTemplate = DocWriter.DocWriter.StripTemplateDirectory(txtWordTemplate.Text);
            s.WordDocTemplate = txtWordDocTemplate.Text;

            // Settings are saved first and capture setup runs afterwards, so SetupCaptureSettings
            // sees the CaptureSettings.Default values assigned above.
            main.SaveSettings();
            Recorder.SetupCaptureSettings();
        }

        /// <summary>
        /// Goes through the MainForm property, so it also works when the form was built without a
        /// main form and has an owner.
        /// </summary>
        private void bWordAddin_Click(object sender, EventArgs e)
        {
            MainForm.SetupWordAddin(sender, e);
        }

        #region Help implementation

        /// <summary>
        /// Setting Cancel stops the form from entering its context-help cursor mode, so the
        /// title-bar help button opens the options help directly.
        /// </summary>
        protected override void OnHelpButtonClicked(CancelEventArgs e)
        {
            base.OnHelpButtonClicked(e);
            ShowHelp();
            e.Cancel = true;
        }

        /// <summary>
        /// Marking the request handled stops it from passing on to parent controls after help has
        /// been shown.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs e)
        {
            base.OnHelpRequested(e);
            ShowHelp();
            e.Handled = true;
        }

        private void ShowHelp()
        {
            Properties.ProductAssembly p = Properties.ProductAssembly.Default;
            p.GoToRedir(@"Help/Options");
        }

        #endregion
    }
}
