/*
 * A modal options dialog that copies values from the main form's Settings and its recorder's
 * CaptureOptions into tabbed controls on Load, then writes them back and saves when OK is clicked.
 * ShowOptionsForm creates the dialog, optionally opens it on a given tab, and disposes it after it
 * closes. UpdateEnabled turns dependent controls on or off from their governing checkbox or
 * selection. It runs on those controls' change events and once more at the end of Load. Cancel
 * closes the dialog with nothing written back, because only the OK handler copies values out.
 */
namespace ClickRecorder
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class OptionsForm : System.Windows.Forms.Form
    {
        #region テンプレートタブ番号
        /// <summary>
        /// Tab indexes for ShowOptionsForm. They match the order in which InitializeComponent adds
        /// the pages to TabControl (Record, Text, ImageResize, ImageName, ImageFolder, Html, Word),
        /// so reordering the pages means renumbering these.
        /// </summary>
        public const int TabCapture = 0;
        public const int TabText = 1;
        public const int TabImageResize = 2;
        public const int TabImageName = 3;
        public const int TabImageFolder = 4;
        public const int TabHtml = 5;
        public const int TabWord = 6;
        #endregion

        private System.Windows.Forms.CheckBox chkShowMouseCursor;
        private System.Windows.Forms.CheckBox chkHilightControl;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkCaptureSound;
        private System.Windows.Forms.ComboBox lstScreenCaptureMode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox grpScreenDefault;
        private System.Windows.Forms.TabControl TabControl;
        private System.Windows.Forms.TabPage TabPageRecord;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtImagePrefix;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown numImageDigits;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rdoImageNumAutoReset;
        private System.Windows.Forms.RadioButton rdoImageNumIncrement;
        private System.Windows.Forms.NumericUpDown numImageNumber;
        private System.Windows.Forms.CheckBox chkImageExtLowerCase;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TabPage TabPageImageFolder;
        private System.Windows.Forms.RadioButton chkImageDirNone;
        private System.Windows.Forms.TextBox tImageDir;
        private System.Windows.Forms.RadioButton chkImageDirUser;
        private System.Windows.Forms.RadioButton chkImageDirDoc;
        private System.Windows.Forms.RadioButton chkImageDirPair;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TabPage TabPageHtml;
        private System.Windows.Forms.Label label9;
        private Solveto.Windows.Forms.FileTextBox txtHtmlTemplate;
        private System.Windows.Forms.TabPage TabPageWord;
        private Solveto.Windows.Forms.FileTextBox txtWordTemplate;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Button bWordAddin;
        private System.Windows.Forms.TabPage TabPageImageName;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.CheckBox chkImgResize;
        private System.Windows.Forms.GroupBox grpImageResize;
        private System.Windows.Forms.CheckBox chkImgResizeIf;
        private System.Windows.Forms.NumericUpDown numImgResizeIf;
        private System.Windows.Forms.NumericUpDown numImgReisze;
        private System.Windows.Forms.RadioButton chkImgResizePercent;
        private System.Windows.Forms.RadioButton chkImgResizeWidth;
        private System.Windows.Forms.TabPage TabPageImageResize;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.CheckedListBox cklScaleByProperty;
        private System.Windows.Forms.CheckBox chkForcePhotoshopCompatible;
        private System.Windows.Forms.Label label14;
        private Solveto.Windows.Forms.FileTextBox txtWordDocTemplate;
        private System.Windows.Forms.TabPage TabPageText;
        private System.Windows.Forms.CheckBox chkAutoNumber;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.NumericUpDown numAutoNumberStart;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.ComboBox lstCaptureStartAction;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// Returns the form passed to the constructor, or else falls back to casting Owner. With no
        /// Owner this yields null, which Load and the OK handler assert against; an Owner of
        /// another type makes the cast throw.
        /// </summary>
        protected MainForm MainForm
        {
            get
            {
                if (this._MainForm == null)
                {
                    return (MainForm)this.Owner;
                } // if:
                return this._MainForm;
            }
        }
        MainForm _MainForm;

        /// <summary>
        /// InitializeComponent must run first so the controls exist before their maximum and
        /// initial directory are set below.
        /// </summary>
        public OptionsForm(MainForm owner)
        {
            //
            // Windows フォーム デザイナ サポートに必要です。
            //
            InitializeComponent();

            this._MainForm = owner;
            // The designer gives numImageNumber no maximum, so it keeps the NumericUpDown default
            // until this line. It has to be raised before Load assigns settings.ImageNumber,
            // because a Value above Maximum throws.
            this.numImageNumber.Maximum = new decimal(Properties.Settings.ImageNumberMax);
            // Both template file boxes start browsing in the DocWriter template directory, and the
            // OK handler strips that directory back off these two paths.
            this.txtHtmlTemplate.InitialDirectory = this.txtWordTemplate.InitialDirectory = ClickRecorder.DocWriter.DocWriter.TemplateDirectory;
            return;
        }

        /// <summary>
        /// With a null owner, the MainForm property relies on Owner, which ShowDialog sets.
        /// </summary>
        public OptionsForm() : this(null)
        {
        }

        /// <summary>
        /// 使用されているリソースに後処理を実行します。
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

        #region Windows フォーム デザイナで生成されたコード
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
            this.chkShowMouseCursor = new System.Windows.Forms.CheckBox();
            this.chkHilightControl = new System.Windows.Forms.CheckBox();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.grpScreenDefault = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkCaptureSound = new System.Windows.Forms.CheckBox();
            this.lstScreenCaptureMode = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.TabControl = new System.Windows.Forms.TabControl();
            this.TabPageRecord = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label17 = new System.Windows.Forms.Label();
            this.lstCaptureStartAction = new System.Windows.Forms.ComboBox();
            this.TabPageText = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label16 = new System.Windows.Forms.Label();
            this.chkAutoNumber = new System.Windows.Forms.CheckBox();
            this.label15 = new System.Windows.Forms.Label();
            this.numAutoNumberStart = new System.Windows.Forms.NumericUpDown();
            this.TabPageImageResize = new System.Windows.Forms.TabPage();
            this.chkForcePhotoshopCompatible = new System.Windows.Forms.CheckBox();
            this.chkImgResize = new System.Windows.Forms.CheckBox();
            this.grpImageResize = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.cklScaleByProperty = new System.Windows.Forms.CheckedListBox();
            this.label13 = new System.Windows.Forms.Label();
            this.chkImgResizeWidth = new System.Windows.Forms.RadioButton();
            this.chkImgResizePercent = new System.Windows.Forms.RadioButton();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.numImgReisze = new System.Windows.Forms.NumericUpDown();
            this.chkImgResizeIf = new System.Windows.Forms.CheckBox();
            this.numImgResizeIf = new System.Windows.Forms.NumericUpDown();
            this.TabPageImageName = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.label5 = new System.Windows.Forms.Label();
            this.chkImageExtLowerCase = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.numImageNumber = new System.Windows.Forms.NumericUpDown();
            this.rdoImageNumIncrement = new System.Windows.Forms.RadioButton();
            this.rdoImageNumAutoReset = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtImagePrefix = new System.Windows.Forms.TextBox();
            this.numImageDigits = new System.Windows.Forms.NumericUpDown();
            this.TabPageImageFolder = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.chkImageDirNone = new System.Windows.Forms.RadioButton();
            this.chkImageDirDoc = new System.Windows.Forms.RadioButton();
            this.chkImageDirPair = new System.Windows.Forms.RadioButton();
            this.tImageDir = new System.Windows.Forms.TextBox();
            this.chkImageDirUser = new System.Windows.Forms.RadioButton();
            this.TabPageHtml = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.label9 = new System.Windows.Forms.Label();
            this.txtHtmlTemplate = new Solveto.Windows.Forms.FileTextBox();
            this.TabPageWord = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
            this.label10 = new System.Windows.Forms.Label();
            this.txtWordDocTemplate = new Solveto.Windows.Forms.FileTextBox();
            this.txtWordTemplate = new Solveto.Windows.Forms.FileTextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.bWordAddin = new System.Windows.Forms.Button();
            this.grpScreenDefault.SuspendLayout();
            this.TabControl.SuspendLayout();
            this.TabPageRecord.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.TabPageText.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoNumberStart)).BeginInit();
            this.TabPageImageResize.SuspendLayout();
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
            this.TabPageHtml.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            this.TabPageWord.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkShowMouseCursor
            // 
            resources.ApplyResources(this.chkShowMouseCursor, "chkShowMouseCursor");
            this.chkShowMouseCursor.Name = "chkShowMouseCursor";
            // 
            // chkHilightControl
            // 
            resources.ApplyResources(this.chkHilightControl, "chkHilightControl");
            this.chkHilightControl.Name = "chkHilightControl";
            // 
            // bOK
            // 
            resources.ApplyResources(this.bOK, "bOK");
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Name = "bOK";
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            resources.ApplyResources(this.bCancel, "bCancel");
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Name = "bCancel";
            // 
            // grpScreenDefault
            // 
            resources.ApplyResources(this.grpScreenDefault, "grpScreenDefault");
            this.grpScreenDefault.Controls.Add(this.label1);
            this.grpScreenDefault.Controls.Add(this.chkShowMouseCursor);
            this.grpScreenDefault.Controls.Add(this.chkHilightControl);
            this.grpScreenDefault.Name = "grpScreenDefault";
            this.grpScreenDefault.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // chkCaptureSound
            // 
            resources.ApplyResources(this.chkCaptureSound, "chkCaptureSound");
            this.tableLayoutPanel1.SetColumnSpan(this.chkCaptureSound, 2);
            this.chkCaptureSound.Name = "chkCaptureSound";
            // 
            // lstScreenCaptureMode
            // 
            resources.ApplyResources(this.lstScreenCaptureMode, "lstScreenCaptureMode");
            this.lstScreenCaptureMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lstScreenCaptureMode.Items.AddRange(new object[] {
            resources.GetString("lstScreenCaptureMode.Items"),
            resources.GetString("lstScreenCaptureMode.Items1"),
            resources.GetString("lstScreenCaptureMode.Items2")});
            this.lstScreenCaptureMode.Name = "lstScreenCaptureMode";
            this.lstScreenCaptureMode.SelectedIndexChanged += new System.EventHandler(this.UpdateEnabled);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // TabControl
            // 
            resources.ApplyResources(this.TabControl, "TabControl");
            this.TabControl.Controls.Add(this.TabPageRecord);
            this.TabControl.Controls.Add(this.TabPageText);
            this.TabControl.Controls.Add(this.TabPageImageResize);
            this.TabControl.Controls.Add(this.TabPageImageName);
            this.TabControl.Controls.Add(this.TabPageImageFolder);
            this.TabControl.Controls.Add(this.TabPageHtml);
            this.TabControl.Controls.Add(this.TabPageWord);
            this.TabControl.Name = "TabControl";
            this.TabControl.SelectedIndex = 0;
            // 
            // TabPageRecord
            // 
            this.TabPageRecord.Controls.Add(this.tableLayoutPanel1);
            this.TabPageRecord.Controls.Add(this.grpScreenDefault);
            resources.ApplyResources(this.TabPageRecord, "TabPageRecord");
            this.TabPageRecord.Name = "TabPageRecord";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.label17, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lstScreenCaptureMode, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lstCaptureStartAction, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.chkCaptureSound, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // lstCaptureStartAction
            // 
            resources.ApplyResources(this.lstCaptureStartAction, "lstCaptureStartAction");
            this.lstCaptureStartAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lstCaptureStartAction.Items.AddRange(new object[] {
            resources.GetString("lstCaptureStartAction.Items"),
            resources.GetString("lstCaptureStartAction.Items1"),
            resources.GetString("lstCaptureStartAction.Items2")});
            this.lstCaptureStartAction.Name = "lstCaptureStartAction";
            // 
            // TabPageText
            // 
            this.TabPageText.Controls.Add(this.tableLayoutPanel2);
            resources.ApplyResources(this.TabPageText, "TabPageText");
            this.TabPageText.Name = "TabPageText";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.chkAutoNumber, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.label16, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.label15, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.numAutoNumberStart, 1, 1);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tableLayoutPanel2.SetColumnSpan(this.label16, 2);
            this.label16.Name = "label16";
            // 
            // chkAutoNumber
            // 
            resources.ApplyResources(this.chkAutoNumber, "chkAutoNumber");
            this.tableLayoutPanel2.SetColumnSpan(this.chkAutoNumber, 2);
            this.chkAutoNumber.Name = "chkAutoNumber";
            this.chkAutoNumber.CheckedChanged += new System.EventHandler(this.UpdateEnabled);
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // numAutoNumberStart
            // 
            resources.ApplyResources(this.numAutoNumberStart, "numAutoNumberStart");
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
            // TabPageImageResize
            // 
            this.TabPageImageResize.Controls.Add(this.chkForcePhotoshopCompatible);
            this.TabPageImageResize.Controls.Add(this.chkImgResize);
            this.TabPageImageResize.Controls.Add(this.grpImageResize);
            resources.ApplyResources(this.TabPageImageResize, "TabPageImageResize");
            this.TabPageImageResize.Name = "TabPageImageResize";
            // 
            // chkForcePhotoshopCompatible
            // 
            resources.ApplyResources(this.chkForcePhotoshopCompatible, "chkForcePhotoshopCompatible");
            this.chkForcePhotoshopCompatible.Name = "chkForcePhotoshopCompatible";
            // 
            // chkImgResize
            // 
            resources.ApplyResources(this.chkImgResize, "chkImgResize");
            this.chkImgResize.Name = "chkImgResize";
            this.chkImgResize.CheckedChanged += new System.EventHandler(this.UpdateEnabled);
            // 
            // grpImageResize
            // 
            resources.ApplyResources(this.grpImageResize, "grpImageResize");
            this.grpImageResize.Controls.Add(this.tableLayoutPanel3);
            this.grpImageResize.Name = "grpImageResize";
            this.grpImageResize.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.chkImgResizePercent, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.cklScaleByProperty, 0, 5);
            this.tableLayoutPanel3.Controls.Add(this.chkImgResizeWidth, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.label13, 0, 4);
            this.tableLayoutPanel3.Controls.Add(this.label12, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.label11, 2, 3);
            this.tableLayoutPanel3.Controls.Add(this.numImgReisze, 1, 2);
            this.tableLayoutPanel3.Controls.Add(this.chkImgResizeIf, 0, 3);
            this.tableLayoutPanel3.Controls.Add(this.numImgResizeIf, 1, 3);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // cklScaleByProperty
            // 
            resources.ApplyResources(this.cklScaleByProperty, "cklScaleByProperty");
            this.tableLayoutPanel3.SetColumnSpan(this.cklScaleByProperty, 3);
            this.cklScaleByProperty.Items.AddRange(new object[] {
            resources.GetString("cklScaleByProperty.Items"),
            resources.GetString("cklScaleByProperty.Items1")});
            this.cklScaleByProperty.Name = "cklScaleByProperty";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.tableLayoutPanel3.SetColumnSpan(this.label13, 3);
            this.label13.Name = "label13";
            // 
            // chkImgResizeWidth
            // 
            resources.ApplyResources(this.chkImgResizeWidth, "chkImgResizeWidth");
            this.tableLayoutPanel3.SetColumnSpan(this.chkImgResizeWidth, 3);
            this.chkImgResizeWidth.Name = "chkImgResizeWidth";
            // 
            // chkImgResizePercent
            // 
            resources.ApplyResources(this.chkImgResizePercent, "chkImgResizePercent");
            this.chkImgResizePercent.Checked = true;
            this.tableLayoutPanel3.SetColumnSpan(this.chkImgResizePercent, 3);
            this.chkImgResizePercent.Name = "chkImgResizePercent";
            this.chkImgResizePercent.TabStop = true;
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // numImgReisze
            // 
            resources.ApplyResources(this.numImgReisze, "numImgReisze");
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
            resources.ApplyResources(this.chkImgResizeIf, "chkImgResizeIf");
            this.chkImgResizeIf.Name = "chkImgResizeIf";
            this.chkImgResizeIf.CheckedChanged += new System.EventHandler(this.UpdateEnabled);
            // 
            // numImgResizeIf
            // 
            resources.ApplyResources(this.numImgResizeIf, "numImgResizeIf");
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
            // TabPageImageName
            // 
            this.TabPageImageName.Controls.Add(this.tableLayoutPanel4);
            resources.ApplyResources(this.TabPageImageName, "TabPageImageName");
            this.TabPageImageName.Name = "TabPageImageName";
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.label5, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.label3, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.label4, 0, 2);
            this.tableLayoutPanel4.Controls.Add(this.txtImagePrefix, 1, 1);
            this.tableLayoutPanel4.Controls.Add(this.groupBox1, 0, 3);
            this.tableLayoutPanel4.Controls.Add(this.numImageDigits, 1, 2);
            this.tableLayoutPanel4.Controls.Add(this.chkImageExtLowerCase, 0, 4);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.tableLayoutPanel4.SetColumnSpan(this.label5, 2);
            this.label5.Name = "label5";
            // 
            // chkImageExtLowerCase
            // 
            resources.ApplyResources(this.chkImageExtLowerCase, "chkImageExtLowerCase");
            this.tableLayoutPanel4.SetColumnSpan(this.chkImageExtLowerCase, 2);
            this.chkImageExtLowerCase.Name = "chkImageExtLowerCase";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.tableLayoutPanel4.SetColumnSpan(this.groupBox1, 2);
            this.groupBox1.Controls.Add(this.numImageNumber);
            this.groupBox1.Controls.Add(this.rdoImageNumIncrement);
            this.groupBox1.Controls.Add(this.rdoImageNumAutoReset);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // numImageNumber
            // 
            resources.ApplyResources(this.numImageNumber, "numImageNumber");
            this.numImageNumber.Name = "numImageNumber";
            // 
            // rdoImageNumIncrement
            // 
            resources.ApplyResources(this.rdoImageNumIncrement, "rdoImageNumIncrement");
            this.rdoImageNumIncrement.Name = "rdoImageNumIncrement";
            // 
            // rdoImageNumAutoReset
            // 
            resources.ApplyResources(this.rdoImageNumAutoReset, "rdoImageNumAutoReset");
            this.rdoImageNumAutoReset.Name = "rdoImageNumAutoReset";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // txtImagePrefix
            // 
            resources.ApplyResources(this.txtImagePrefix, "txtImagePrefix");
            this.txtImagePrefix.Name = "txtImagePrefix";
            // 
            // numImageDigits
            // 
            resources.ApplyResources(this.numImageDigits, "numImageDigits");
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
            // TabPageImageFolder
            // 
            this.TabPageImageFolder.Controls.Add(this.tableLayoutPanel5);
            resources.ApplyResources(this.TabPageImageFolder, "TabPageImageFolder");
            this.TabPageImageFolder.Name = "TabPageImageFolder";
            // 
            // tableLayoutPanel5
            // 
            resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
            this.tableLayoutPanel5.Controls.Add(this.label6, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.label8, 0, 6);
            this.tableLayoutPanel5.Controls.Add(this.chkImageDirPair, 0, 1);
            this.tableLayoutPanel5.Controls.Add(this.chkImageDirNone, 0, 5);
            this.tableLayoutPanel5.Controls.Add(this.label7, 0, 2);
            this.tableLayoutPanel5.Controls.Add(this.tImageDir, 1, 4);
            this.tableLayoutPanel5.Controls.Add(this.chkImageDirDoc, 0, 3);
            this.tableLayoutPanel5.Controls.Add(this.chkImageDirUser, 0, 4);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tableLayoutPanel5.SetColumnSpan(this.label8, 2);
            this.label8.Name = "label8";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tableLayoutPanel5.SetColumnSpan(this.label7, 2);
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.tableLayoutPanel5.SetColumnSpan(this.label6, 2);
            this.label6.Name = "label6";
            // 
            // chkImageDirNone
            // 
            resources.ApplyResources(this.chkImageDirNone, "chkImageDirNone");
            this.tableLayoutPanel5.SetColumnSpan(this.chkImageDirNone, 2);
            this.chkImageDirNone.Name = "chkImageDirNone";
            this.chkImageDirNone.Tag = "None";
            // 
            // chkImageDirDoc
            // 
            resources.ApplyResources(this.chkImageDirDoc, "chkImageDirDoc");
            this.tableLayoutPanel5.SetColumnSpan(this.chkImageDirDoc, 2);
            this.chkImageDirDoc.Name = "chkImageDirDoc";
            this.chkImageDirDoc.Tag = "Document";
            // 
            // chkImageDirPair
            // 
            resources.ApplyResources(this.chkImageDirPair, "chkImageDirPair");
            this.chkImageDirPair.Checked = true;
            this.tableLayoutPanel5.SetColumnSpan(this.chkImageDirPair, 2);
            this.chkImageDirPair.Name = "chkImageDirPair";
            this.chkImageDirPair.TabStop = true;
            this.chkImageDirPair.Tag = "Windows";
            // 
            // tImageDir
            // 
            resources.ApplyResources(this.tImageDir, "tImageDir");
            this.tImageDir.Name = "tImageDir";
            // 
            // chkImageDirUser
            // 
            resources.ApplyResources(this.chkImageDirUser, "chkImageDirUser");
            this.chkImageDirUser.Name = "chkImageDirUser";
            this.chkImageDirUser.Tag = "User";
            this.chkImageDirUser.CheckedChanged += new System.EventHandler(this.UpdateEnabled);
            // 
            // TabPageHtml
            // 
            this.TabPageHtml.Controls.Add(this.tableLayoutPanel6);
            resources.ApplyResources(this.TabPageHtml, "TabPageHtml");
            this.TabPageHtml.Name = "TabPageHtml";
            // 
            // tableLayoutPanel6
            // 
            resources.ApplyResources(this.tableLayoutPanel6, "tableLayoutPanel6");
            this.tableLayoutPanel6.Controls.Add(this.label9, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.txtHtmlTemplate, 1, 0);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // txtHtmlTemplate
            // 
            resources.ApplyResources(this.txtHtmlTemplate, "txtHtmlTemplate");
            this.txtHtmlTemplate.DefaultExt = ".htm";
            this.txtHtmlTemplate.Name = "txtHtmlTemplate";
            // 
            // TabPageWord
            // 
            this.TabPageWord.Controls.Add(this.tableLayoutPanel7);
            this.TabPageWord.Controls.Add(this.bWordAddin);
            resources.ApplyResources(this.TabPageWord, "TabPageWord");
            this.TabPageWord.Name = "TabPageWord";
            // 
            // tableLayoutPanel7
            // 
            resources.ApplyResources(this.tableLayoutPanel7, "tableLayoutPanel7");
            this.tableLayoutPanel7.Controls.Add(this.label10, 0, 0);
            this.tableLayoutPanel7.Controls.Add(this.txtWordDocTemplate, 1, 1);
            this.tableLayoutPanel7.Controls.Add(this.txtWordTemplate, 1, 0);
            this.tableLayoutPanel7.Controls.Add(this.label14, 0, 1);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // txtWordDocTemplate
            // 
            resources.ApplyResources(this.txtWordDocTemplate, "txtWordDocTemplate");
            this.txtWordDocTemplate.DefaultExt = ".doc";
            this.txtWordDocTemplate.Name = "txtWordDocTemplate";
            // 
            // txtWordTemplate
            // 
            resources.ApplyResources(this.txtWordTemplate, "txtWordTemplate");
            this.txtWordTemplate.DefaultExt = ".doc";
            this.txtWordTemplate.Name = "txtWordTemplate";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // bWordAddin
            // 
            resources.ApplyResources(this.bWordAddin, "bWordAddin");
            this.bWordAddin.Name = "bWordAddin";
            this.bWordAddin.Click += new System.EventHandler(this.bWordAddin_Click);
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.bOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.bCancel;
            this.Controls.Add(this.TabControl);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.OptionsForm_Load);
            this.grpScreenDefault.ResumeLayout(false);
            this.TabControl.ResumeLayout(false);
            this.TabPageRecord.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.TabPageText.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoNumberStart)).EndInit();
            this.TabPageImageResize.ResumeLayout(false);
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
            this.TabPageHtml.ResumeLayout(false);
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            this.TabPageWord.ResumeLayout(false);
            this.tableLayoutPanel7.ResumeLayout(false);
            this.tableLayoutPanel7.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// A negative tab keeps the designer's SelectedIndex of 0. The using block disposes the
        /// dialog once ShowDialog returns, so no caller can read its controls afterwards.
        /// </summary>
        public static DialogResult ShowOptionsForm(IWin32Window owner, MainForm main, int tab)
        {
            using (OptionsForm dlg = new OptionsForm(main))
            {
                if (tab >= 0)
                {
                    dlg.TabControl.SelectedIndex = tab;
                } // if:
                return dlg.ShowDialog(owner);
            }
        }

        public static DialogResult ShowOptionsForm(MainForm main)
        {
            // The main form serves both as the owner window and as the source of settings, with no
            // tab preselected.
            return ShowOptionsForm(main, main, -1);
        }

        /// <summary>
        /// All five states are recomputed on every call whatever the sender, so one handler serves
        /// every event it is attached to. Index 2 is the third capture-mode item; selecting it
        /// disables the cursor and highlight group.
        /// </summary>
        private void UpdateEnabled(object sender, System.EventArgs e)
        {
            this.grpScreenDefault.Enabled = (this.lstScreenCaptureMode.SelectedIndex != 2);
            this.numAutoNumberStart.Enabled = this.chkAutoNumber.Checked;
            this.tImageDir.Enabled = this.chkImageDirUser.Checked;
            this.grpImageResize.Enabled = this.chkImgResize.Checked;
            this.numImgResizeIf.Enabled = this.chkImgResizeIf.Checked;
            return;
        }

        #region ウィンドウイベントハンドラ

        /// <summary>
        /// Setting Checked and SelectedIndex here already raises UpdateEnabled along the way, but
        /// the final explicit call is what guarantees a consistent state when no value actually
        /// changes.
        /// </summary>
        private void OptionsForm_Load(object sender, System.EventArgs e)
        {
            MainForm frm = this.MainForm;
            System.Logging.Assert(frm != null, "frm");

            Properties.Settings settings = frm.Settings;
            CaptureOptions opt = frm.Recorder.Options;
            System.Logging.Assert(opt != null, "opt");

            Solveto.EnumHelper.Select(this.lstCaptureStartAction, settings.CaptureStartAction);
            this.chkCaptureSound.Checked = settings.PlaySoundOnCapture;

            // スクリーンキャプチャ方式関係
            this.lstScreenCaptureMode.SelectedIndex = (int)opt.ScreenCaptureMode;
            // The capture mode just above maps an enum to a combo index by casting, so the
            // resource item order must follow the enum values, both here and in the OK handler.
            this.chkShowMouseCursor.Checked = opt.fDrawMouseCursor;
            this.chkHilightControl.Checked = opt.fHilightControl;

            // テキスト関係
            this.chkAutoNumber.Checked = settings.TextAutoNumber;
            this.numAutoNumberStart.Value = settings.TextAutoNumberStart;

            // 画像サイズ変更
            int nResize = settings.ResizeImage;
            // ResizeImage packs three states into one int. 0 means resizing is off, a negative
            // value selects the width radio, and a positive value selects the percent radio. For
            // example, -640 checks width and shows 640, while 50 checks percent and shows 50. When
            // it is off, the number keeps its designer default of 100.
            if (nResize != 0)
            {
                this.chkImgResize.Checked = true;
                if (nResize < 0)
                {
                    this.chkImgResizeWidth.Checked = true;
                    nResize = -nResize;
                } // if
                else
                {
                    this.chkImgResizePercent.Checked = true;
                } // else
                // The value must lie within the designer range 1 to 99999, or the NumericUpDown
                // throws.
                this.numImgReisze.Value = nResize;
            } // if
            else
            {
                this.chkImgResize.Checked = false;
            }
            // 0 means the minimum-width condition is off. Otherwise the stored number, for example
            // 400, fills the box.
            nResize = settings.ResizeImageMinWidth;
            if (nResize != 0)
            {
                this.chkImgResizeIf.Checked = true;
                this.numImgResizeIf.Value = nResize;
            } // if
            else
            {
                this.chkImgResizeIf.Checked = false;
            } // else
            // List item 0 stands for "Html" and item 1 for "Word". The OK handler depends on the
            // same positions.
            this.cklScaleByProperty.SetItemChecked(0, settings.IsResizeByProperty("Html"));
            this.cklScaleByProperty.SetItemChecked(1, settings.IsResizeByProperty("Word"));
            this.chkForcePhotoshopCompatible.Checked = settings.ForcePhotoshopCompatible;

            // 画像ファイル名
            this.txtImagePrefix.Text = settings.ImagePrefix;
            this.numImageDigits.Value = settings.ImageNumberDigits;
            // Only two rules are handled. Any other value leaves both radios unchecked, and OK
            // would then save Increment.
            switch (settings.ImageNumberingRule)
            {
            case ImageNumberingRule.AutoReset: this.rdoImageNumAutoReset.Checked = true; break;
            case ImageNumberingRule.Increment: this.rdoImageNumIncrement.Checked = true; break;
            } // switch
            this.numImageNumber.Value = settings.ImageNumber;
            this.chkImageExtLowerCase.Checked = settings.ImageExtLowerCase;

            // 画像フォルダ
            Solveto.EnumHelper.Select(this.chkImageDirNone, settings.ImageDirectory);
            // The folder name is loaded even when the user-folder radio is off. The text box is
            // merely disabled then, and its text is still saved on OK.
            this.tImageDir.Text = settings.ImageDirectoryName;

            // その他
            this.txtHtmlTemplate.Text = settings.HtmlTemplate;
            this.txtWordTemplate.Text = settings.WordTemplate;
            this.txtWordDocTemplate.Text = settings.WordDocTemplate;

            // Load's sender and event args are passed on unchanged, and UpdateEnabled ignores
            // them.
            this.UpdateEnabled(sender, e); // 有効・無効設定をコントロールに反映
            return;
        }

        /// <summary>
        /// bOK's DialogResult is OK, so the dialog closes after this handler returns. The
        /// CaptureOptions object is modified in place, not replaced.
        /// </summary>
        private void bOK_Click(object sender, System.EventArgs e)
        {
            MainForm frm = this.MainForm;
            System.Logging.Assert(frm != null, "frm");
            Properties.Settings settings = frm.Settings;
            CaptureOptions opt = frm.Recorder.Options;
            System.Logging.Assert(opt != null, "opt");

            settings.CaptureStartAction = Solveto.EnumHelper.GetSelectedValue<CaptureStartAction>(this.lstCaptureStartAction);
            settings.PlaySoundOnCapture = this.chkCaptureSound.Checked;

            // スクリーンキャプチャ方式
            opt.ScreenCaptureMode = (ScreenCaptureMode)this.lstScreenCaptureMode.SelectedIndex;
            opt.fDrawMouseCursor = this.chkShowMouseCursor.Checked;
            opt.fHilightControl = this.chkHilightControl.Checked;

            // テキスト関係
            settings.TextAutoNumber = this.chkAutoNumber.Checked;
            settings.TextAutoNumberStart = (int)this.numAutoNumberStart.Value;

            // 画像サイズ変更
            int nResize;
            // This reverses Load's encoding. A width of 640 is stored as -640 and a percent of 50
            // as 50, while an unchecked box stores 0.
            if (this.chkImgResize.Checked)
            {
                nResize = (int)this.numImgReisze.Value;
                if (this.chkImgResizeWidth.Checked)
                {
                    nResize = -nResize;
                } // if
                settings.ResizeImage = nResize;
            } // if
            else
            {
                settings.ResizeImage = 0;
            } // else
            // Unchecked stores 0, which Load reads back as the condition being off.
            settings.ResizeImageMinWidth = this.chkImgResizeIf.Checked ? (int)this.numImgResizeIf.Value : 0;
            // The list is rebuilt from scratch, so formats whose items are unchecked are dropped.
            // Item 0 adds "Html" and item 1 adds "Word", matching Load.
            System.Collections.Specialized.StringCollection formats = new System.Collections.Specialized.StringCollection();

            if (this.cklScaleByProperty.GetItemChecked(0))
            {
                formats.Add("Html");
            } // if
            if (this.cklScaleByProperty.GetItemChecked(1))
            {
                formats.Add("Word");
            } // if
            settings.ResizeByPropertyFormats = formats;
            settings.ForcePhotoshopCompatible = this.chkForcePhotoshopCompatible.Checked;

            // 画像ファイル名
            settings.ImagePrefix = this.txtImagePrefix.Text;
            settings.ImageNumberDigits = (int)this.numImageDigits.Value;
            // Anything other than the AutoReset radio is saved as Increment, including the case
            // where neither radio is checked.
            settings.ImageNumberingRule = this.rdoImageNumAutoReset.Checked ? ImageNumberingRule.AutoReset : ImageNumberingRule.Increment;
            settings.ImageNumber = (int)this.numImageNumber.Value;
            settings.ImageExtLowerCase = this.chkImageExtLowerCase.Checked;

            // 画像フォルダ
            settings.ImageDirectory = Solveto.EnumHelper.GetSelectedValue<ImageDirectoryMethod>(this.chkImageDirNone);
            settings.ImageDirectoryName = this.tImageDir.Text;
            // その他
            settings.HtmlTemplate = ClickRecorder.DocWriter.DocWriter.StripTemplateDirectory(this.txtHtmlTemplate.Text);
            settings.WordTemplate = ClickRecorder.DocWriter.DocWriter.StripTemplateDirectory(this.txtWordTemplate.Text);
            settings.WordDocTemplate = this.txtWordDocTemplate.Text;

            // SaveSettings runs only after every field has been assigned, so a single save
            // persists the whole dialog.
            frm.SaveSettings();
            return;
        }

        /// <summary>
        /// This goes through the MainForm property, so the Owner fallback applies here as well, and
        /// it passes this button on as the sender.
        /// </summary>
        private void bWordAddin_Click(object sender, System.EventArgs e)
        {
            this.MainForm.SetupWordAddin(sender, e);
            return;
        }
        #endregion
    }
}
