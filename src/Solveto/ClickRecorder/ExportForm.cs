/*
 * Shows a modal dialog that exports capture items from the owning main form through one of several
 * document writers, either to a file or to the clipboard. The constructor builds the writer list
 * and binds it to the list box. On load, saved settings choose the writer, the image codec and the
 * open-after-save flag, and SetEnabled then enables buttons from the selected writer's
 * capabilities. The save and copy buttons both run DoExport, which saves settings, configures and
 * opens the writer, collects the items picked by the radio buttons and streams them through
 * ExportCore under a progress form. CreateText reuses ExportCore with an RTF writer to fill a
 * RichTextBox without showing the dialog.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using Solveto.ClickRecorder.DocWriter;
using Solveto.Properties;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Solveto.Win32;
using System.Linq;
using Solveto.Windows.Forms;



namespace Solveto.ClickRecorder
{
	/// <summary>
	/// 保存ダイアログは、クリップボードへのコピー、Word/Excelへの保存などの場合
	/// にもここを使う
	/// </summary>
	public class ExportForm : Form
	{
        #region フィールド
        /// <summary>
        /// ドキュメントライターの配列
        /// </summary>
        private DocWriter.DocWriter[] DocWriters;

        /// <summary>
        /// コンテナのフォーム
        /// </summary>
        private MainForm MainForm;


        #endregion


        #region プロパティ

        /// <summary>
        /// Read live from MainForm on each access, so the form must be built with a non-null
        /// MainForm before this is used.
        /// </summary>
        private CaptureOptions CaptureOptions
        {
            get { return MainForm.CaptureOptions; }
        }

        /// <summary>
        /// GetItems walks this collection recursively, so it always reflects the main form's
        /// current items rather than a copy taken when the dialog opened.
        /// </summary>
        private CaptureItemCollection Items
        {
            get { return MainForm.Items; }
        }




        #endregion








        #region コンストラクタ・初期化
		/// <summary>
		/// InitializeComponent must run first, because lstWriters does not exist before it. The
		/// order in which writers are added is the order shown in the list and the order
		/// LoadSettings searches.
		/// </summary>
		public ExportForm(MainForm form)
		{
			InitializeComponent();

            MainForm = form;

            // ライターの一覧
            ArrayList writers = new ArrayList();
            writers.Add(new DocTextWriter());
            writers.Add(new DocImageWriter());
            writers.Add(new DocWordWriter(DocWordWriter.PictureMode.Embed));
            writers.Add(new DocWordWriter(DocWordWriter.PictureMode.Link));
            writers.Add(new DocWordWriter(DocWordWriter.PictureMode.LinkAndEmbed));
            writers.Add(new DocHtmlWriter());

            // ArrayList.ToArray(Type) builds a typed array, and binding it as DataSource makes
            // each list entry a writer instance, which SelectedDocWriter casts back.
            DocWriters = (DocWriter.DocWriter[])(writers.ToArray(typeof(DocWriter.DocWriter)));
            lstWriters.DataSource = DocWriters;
		}

        /// <summary>
        /// 「クリップボードへ」をデフォルトにする場合は、True。
        /// </summary>
        public bool IsDefaultClipboard
        {
            // With true, Enter triggers the copy button; with false, it triggers the save button.
            set
            {
                // クリップボードへコピーメニューから起動した場合は、
                // クリップボードボタンを Enter ボタンにする。
                AcceptButton = value ? bCopy : bOK;
            }
        }

        /// <summary>
        /// fClipboard = true の場合、クリップボードボタンを既定にして表示する
        /// </summary>
        /// <param name="fClipboard"></param>
        /// <returns></returns>
        public DialogResult ShowDialog(bool fClipboard)
        {
            // クリップボードへコピーメニューから起動した場合は、
            // クリップボードボタンを Enter ボタンにする。
            IsDefaultClipboard = fClipboard;
            // MainForm is passed as the owner, so the dialog is modal to the main form.
            return base.ShowDialog(MainForm);
        }

        #endregion


        /// <summary>
        /// The using block disposes the dialog, and through Dispose its writers, once ShowDialog
        /// returns; the dialog result is not used.
        /// </summary>
        public static void ShowExportForm(MainForm form, bool fClipboard)
        {
            using (ExportForm exportForm = new ExportForm(form))
            {
                exportForm.ShowDialog(fClipboard);
            }
        }

        #region リソース解放
        /// <summary>
        /// リソースをクリーンアップする
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

                // The form created these writers, so it disposes them. Setting the array to null
                // means a second Dispose call skips this loop.
                if (DocWriters != null)
                {
                    foreach (var writer in DocWriters)
                    {
                        writer.Dispose();
                    }
                    DocWriters = null;
                }
            }
			
			base.Dispose( disposing );
		}
		#endregion

		#region Windows フォームデザイナで生成されたコード 
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button bCopy;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.ComboBox lstImageFormat;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton chkSelectedItem;
		private System.Windows.Forms.RadioButton chkCheckedItems;
		private System.Windows.Forms.RadioButton chkAllItems;
		private System.Windows.Forms.CheckBox chkOpenAfterSave;
		private System.Windows.Forms.ListBox lstWriters;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button bImgFileOptions;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button bImgFolderOptions;
		private System.Windows.Forms.Button bOptions;
		private System.Windows.Forms.Button bImgSizeOptions;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportForm));
			this.bImgFileOptions = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.lstImageFormat = new System.Windows.Forms.ComboBox();
			this.bCopy = new System.Windows.Forms.Button();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
			this.chkSelectedItem = new System.Windows.Forms.RadioButton();
			this.chkCheckedItems = new System.Windows.Forms.RadioButton();
			this.chkAllItems = new System.Windows.Forms.RadioButton();
			this.chkOpenAfterSave = new System.Windows.Forms.CheckBox();
			this.lstWriters = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.bImgFolderOptions = new System.Windows.Forms.Button();
			this.bOptions = new System.Windows.Forms.Button();
			this.bImgSizeOptions = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.groupBox2.SuspendLayout();
			this.flowLayoutPanel3.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// bImgFileOptions
			// 
			resources.ApplyResources(this.bImgFileOptions, "bImgFileOptions");
			this.bImgFileOptions.Name = "bImgFileOptions";
			this.bImgFileOptions.Click += new System.EventHandler(this.bImgFileOptions_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// lstImageFormat
			// 
			resources.ApplyResources(this.lstImageFormat, "lstImageFormat");
			this.lstImageFormat.DisplayMember = "FormatDescription";
			this.lstImageFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstImageFormat.Name = "lstImageFormat";
			// 
			// bCopy
			// 
			resources.ApplyResources(this.bCopy, "bCopy");
			this.bCopy.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bCopy.Name = "bCopy";
			this.bCopy.Click += new System.EventHandler(this.bCopy_Click);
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
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.tableLayoutPanel1.SetColumnSpan(this.groupBox2, 2);
			this.groupBox2.Controls.Add(this.flowLayoutPanel3);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// flowLayoutPanel3
			// 
			resources.ApplyResources(this.flowLayoutPanel3, "flowLayoutPanel3");
			this.flowLayoutPanel3.Controls.Add(this.chkSelectedItem);
			this.flowLayoutPanel3.Controls.Add(this.chkCheckedItems);
			this.flowLayoutPanel3.Controls.Add(this.chkAllItems);
			this.flowLayoutPanel3.Name = "flowLayoutPanel3";
			// 
			// chkSelectedItem
			// 
			resources.ApplyResources(this.chkSelectedItem, "chkSelectedItem");
			this.chkSelectedItem.Name = "chkSelectedItem";
			this.chkSelectedItem.CheckedChanged += new System.EventHandler(this.SetEnabled);
			// 
			// chkCheckedItems
			// 
			resources.ApplyResources(this.chkCheckedItems, "chkCheckedItems");
			this.chkCheckedItems.Checked = true;
			this.chkCheckedItems.Name = "chkCheckedItems";
			this.chkCheckedItems.TabStop = true;
			this.chkCheckedItems.CheckedChanged += new System.EventHandler(this.SetEnabled);
			// 
			// chkAllItems
			// 
			resources.ApplyResources(this.chkAllItems, "chkAllItems");
			this.chkAllItems.Name = "chkAllItems";
			this.chkAllItems.CheckedChanged += new System.EventHandler(this.SetEnabled);
			// 
			// chkOpenAfterSave
			// 
			resources.ApplyResources(this.chkOpenAfterSave, "chkOpenAfterSave");
			this.tableLayoutPanel1.SetColumnSpan(this.chkOpenAfterSave, 2);
			this.chkOpenAfterSave.Name = "chkOpenAfterSave";
			// 
			// lstWriters
			// 
			resources.ApplyResources(this.lstWriters, "lstWriters");
			this.lstWriters.Name = "lstWriters";
			this.lstWriters.SelectedIndexChanged += new System.EventHandler(this.SetEnabled);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// bImgFolderOptions
			// 
			resources.ApplyResources(this.bImgFolderOptions, "bImgFolderOptions");
			this.bImgFolderOptions.Name = "bImgFolderOptions";
			this.bImgFolderOptions.Click += new System.EventHandler(this.bImgFolderOptions_Click);
			// 
			// bOptions
			// 
			resources.ApplyResources(this.bOptions, "bOptions");
			this.bOptions.Name = "bOptions";
			this.bOptions.Click += new System.EventHandler(this.bOptions_Click);
			// 
			// bImgSizeOptions
			// 
			resources.ApplyResources(this.bImgSizeOptions, "bImgSizeOptions");
			this.bImgSizeOptions.Name = "bImgSizeOptions";
			this.bImgSizeOptions.Click += new System.EventHandler(this.bImgSizeOptions_Click);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.groupBox2, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.label2, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.bOptions, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.chkOpenAfterSave, 0, 5);
			this.tableLayoutPanel1.Controls.Add(this.label3, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.lstWriters, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.lstImageFormat, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 1, 4);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 2);
			this.flowLayoutPanel1.Controls.Add(this.bCopy);
			this.flowLayoutPanel1.Controls.Add(this.bOK);
			this.flowLayoutPanel1.Controls.Add(this.bCancel);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// flowLayoutPanel2
			// 
			resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
			this.flowLayoutPanel2.Controls.Add(this.bImgSizeOptions);
			this.flowLayoutPanel2.Controls.Add(this.bImgFileOptions);
			this.flowLayoutPanel2.Controls.Add(this.bImgFolderOptions);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			// 
			// ExportForm
			// 
			this.AcceptButton = this.bOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.bCancel;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExportForm";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.ExportForm_Load);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.flowLayoutPanel3.ResumeLayout(false);
			this.flowLayoutPanel3.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}


		#endregion

        /// <summary>
        /// LoadSettings must run before SetEnabled, because SetEnabled reads SelectedDocWriter,
        /// which has a value only once a writer is selected. The null arguments are fine, since
        /// SetEnabled ignores them.
        /// </summary>
        private void ExportForm_Load(object sender, EventArgs e)
        {
            LoadSettings();
            SetEnabled(null, null);
        }

        /// <summary>
        /// 設定の初期値をロードする
        /// </summary>
        private void LoadSettings()
        {
            Settings settings = Settings.Default;

            CaptureItemCollection items = MainForm.Items;

            System.Logging.Assert(items.Any(), "no items?");

            // ItemsRecursive searches the whole item tree for checked items, not just the top
            // level.
            var itemsChecked = items.ItemsRecursive().Where(i => i.Checked);

            // With nothing checked, the checked-items option would export nothing, so it is
            // disabled and all-items is selected instead of the designer default.
            if (!itemsChecked.Any())
            {
                chkCheckedItems.Enabled = false;
                chkAllItems.Checked = true;
            }

            // GetItems wraps SelectedItem without a null check, so the single-item option is
            // disabled when the main form has no selection.
            if (MainForm.SelectedItem == null)
            {
                chkSelectedItem.Enabled = false;
            }

            int count = DocWriters.Length;

            string exportMethod = settings.ExportMethod;

            for (int i = 0; i < count; i++)
            {
                // The stored ExportMethod is compared with each writer's Id, ignoring case; the
                // first match ends the search.
                if (String.Equals(exportMethod, DocWriters[i].Id,
                    StringComparison.OrdinalIgnoreCase))
                {
                    lstWriters.SelectedIndex = i;
                    break;
                }
            }

            // If no writer matched and nothing is selected, the first writer in the list is used.
            if (lstWriters.SelectedIndex < 0)
            {
                lstWriters.SelectedIndex = 0;
            }

            LoadImageFormat(lstImageFormat);
        
            chkOpenAfterSave.Checked = settings.OpenAfterSave;
        }

        /// <summary>
        /// 設定を保存する
        /// </summary>
        private void SaveSettings()
        {
            Settings settings = Settings.Default;

            // Stores the writer Id, the codec's FormatDescription and the checkbox, which are the
            // keys LoadSettings and LoadImageFormat match against next time.
            settings.ExportMethod = SelectedDocWriter.Id;

            settings.ExportImageCodecName = SelectedImageCodec.FormatDescription;

            settings.OpenAfterSave = chkOpenAfterSave.Checked;

            settings.Save();
        }

        /// <summary>
        /// 保存可能な画像形式をすべて返す。
        /// </summary>
        /// <param name="list"></param>
		private void LoadImageFormat(ComboBox list)
		{
		    Settings settings = Settings.Default;

		    // Only encoders are listed, and of those, only ones flagged SupportBitmap are added.
		    ImageCodecInfo[] infos = ImageCodecInfo.GetImageEncoders();
		    // no counts only the codecs that were added, so it equals the new item's ComboBox
		    // index. Example: if encoders 0 and 2 support bitmaps and encoder 2 matches the
		    // setting, no is 1 when it is added, so index 1 is selected.
		    int no = 0;
		    string formatName = settings.ExportImageCodecName;
		    foreach (ImageCodecInfo ici in infos)
		    {
		        Logging.Verbose("Codec " + ici.FormatDescription + ": " + ici.Flags);
		        if ((ici.Flags & ImageCodecFlags.SupportBitmap) != 0)
		        {
		            list.Items.Add(ici);
		            // Matched by FormatDescription, ignoring case; if several match, the last one
		            // added stays selected.
		            if (String.Equals(ici.FormatDescription, formatName, StringComparison.OrdinalIgnoreCase))
		            {
		                list.SelectedIndex = no;
		            }
                    no++;
		        }
		    }

		    // When the saved name matched nothing, the first listed codec is chosen; with an empty
		    // list, setting index 0 throws.
		    if (list.SelectedIndex < 0)
		    {
		        list.SelectedIndex = 0;
		    }
		}


        private ImageCodecInfo SelectedImageCodec
        {
            get
            {
                // The ComboBox holds ImageCodecInfo objects and only displays FormatDescription,
                // so the selected item is the codec itself.
                ImageCodecInfo result = (ImageCodecInfo)lstImageFormat.SelectedItem;

                System.Logging.Assert(result != null, "codec");

                return result;
            }
        }



        /// <summary>
        /// mimeTypeの指す形式を返す。見つからなかった場合は、nullを返す。
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        public ImageCodecInfo GetImageCodec(string mimeType)
        {
            // Searches only the codecs loaded into the combo box, so it returns null before
            // LoadImageFormat has run or for a type with no bitmap encoder. The MIME comparison is
            // exact and case-sensitive.
            foreach (ImageCodecInfo codec in lstImageFormat.Items)
            {
                if (codec.MimeType == mimeType)
                {
                    return codec;
                }
            }
            return null;
        }





		#region 使用可要素の切り替え
		/// <summary>
		/// Shared handler for the three radio buttons and the writer list. Each call pushes the
		/// single-item choice into the selected writer and sets each button from that writer's
		/// capability flags.
		/// </summary>
		private void SetEnabled(object sender, EventArgs e)
		{
			DocWriter.DocWriter writer = SelectedDocWriter;

			// DoExport does not set SingleMode again, so the writer relies on the value stored
			// here.
			writer.SingleMode = chkSelectedItem.Checked;

			// An OptionsTab below zero means the writer has no options page to open.
			bOptions.Enabled = writer.OptionsTab >= 0;

			lstImageFormat.Enabled = writer.CanChooseImageFormat;

            bImgFileOptions.Enabled = writer.HasMultipleImageFiles;

			bImgFolderOptions.Enabled = writer.IsImageSeparateFile;
		    
		    bImgSizeOptions.Enabled = writer.CanSaveImage;

		    bCopy.Enabled = writer.CanCopyToClipboard;
		}
		#endregion














        #region 画像保存フォルダなどのオプションボタン

		/// <summary>
		/// Returns only the main form's selected item, every item in the tree, or only the checked
		/// ones, according to the radio buttons, in ItemsRecursive order.
		/// </summary>
		private CaptureItem[] GetItems()
		{
            if (chkSelectedItem.Checked)
            {
                return new CaptureItem[] { MainForm.SelectedItem };
            }
            else
            {
                var items = Items.ItemsRecursive();
                if (!chkAllItems.Checked)
                {
                    items = items.Where(i => i.Checked);
                }
                return items.ToArray();
            }
		}
        #endregion


        #region オプションボタン処理
        #region ドライバオプションボタン
        private void bOptions_Click(object sender, EventArgs e)
		{
			DocWriter.DocWriter writer = SelectedDocWriter;

			// Opens the shared options form on the tab that the selected writer reports.
			OptionsForm.ShowOptionsForm(this, MainForm, writer.OptionsTab);
		}
        #endregion

        #region 画像方法オプションボタン
        /// <summary>
        /// The three image buttons below each open the shared options form on a fixed tab.
        /// </summary>
        private void bImgFileOptions_Click(object sender, EventArgs e)
        {
            OptionsForm.ShowOptionsForm(this, MainForm, OptionsForm.TabImageName);
        }
        #endregion

        #region 画像保存フォルダボタン
        private void bImgFolderOptions_Click(object sender, EventArgs e)
        {
            OptionsForm.ShowOptionsForm(this, MainForm, OptionsForm.TabImageFolder);
        }
        #endregion

        #region 画像サイズオプションボタン
        private void bImgSizeOptions_Click(object sender, EventArgs e)
        {
            OptionsForm.ShowOptionsForm(this, MainForm, OptionsForm.TabImageResize);
        }
        #endregion
        #endregion



        #region 保存・コピー ボタン







        /// <summary>
        /// The designer gives bOK a DialogResult of OK, so the form closes after this handler
        /// unless DoExport resets it to None. If an exception is caught, the error is shown and the
        /// dialog still closes.
        /// </summary>
        private void bOK_Click(object sender, EventArgs e)
		{
            try
            {
                if (!DoExport(sender, e, false))
                {
                    // ダイアログを閉じない。
                    DialogResult = DialogResult.None;
                }
            }
            catch (Exception ex)
            {
                // エラーメッセージを表示する
                MainForm.ShowErrorText(Resources.SaveError, ex);
            }
        }

        /// <summary>
        /// Same flow as bOK_Click, but on failure the clipboard is cleared first. A failure to
        /// clear is only logged, so the original error still reaches the user.
        /// </summary>
        private void bCopy_Click(object sender, EventArgs e)
        {
            try
            {
                if (!DoExport(sender, e, true))
                {
                    // ダイアログを閉じない。
                    DialogResult = DialogResult.None;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // とりあえずクリップボードをクリアする。
                    Ole32.ClearClipboard();
                }
                catch (Exception ex2)
                {
                    Logging.Fail(ex2, "Failed to clear clipboard; ignored");
                }

                // クリップボードエラーメッセージを表示する
                MainForm.ShowErrorText(Resources.ClipboardCopyError, ex);
            }
        }


        /// <returns>ダイアログを閉じる場合は true</returns>
        private bool DoExport(object sender, EventArgs e, bool fClipboard)
        {
            // !!! ユーザの操作に依存する場合は、Settingsの保存を忘れずに
            SaveSettings();

            //----------

            if (!MainForm.CheckFeature())
            {
                // returnする場合は明示的に DialogResult を None にする
                DialogResult = DialogResult.None;
                // Settings were already saved above, so the user's choices persist even when the
                // feature check refuses the export.
                return false;
            }

            DocWriter.DocWriter writer = SelectedDocWriter;

            // The selected codec is passed only to writers that let the user choose a format;
            // other writers keep their own.
            if (writer.CanChooseImageFormat)
            {
                writer.ImageCodecInfo = SelectedImageCodec;
            }

            // ファイル保存ダイアログボックスを表示する
            if (!writer.Open(this, fClipboard))
            {
                // When Open returns false, the writer is not closed here and the dialog stays
                // open.
                return false;
            }

            if (writer.IsImageSeparateFile)
            {
                // 画像フォルダを作成する
                try
                {
                    // The second argument is true only when the image directory method is Windows.
                    // On an IOException, the opened writer is closed, an error is shown and the
                    // dialog stays open; other exceptions reach the button handler.
                    writer.SetImageSubDirFormat(writer.Settings.ImageSubDirFormat, writer.Settings.ImageDirectory == ImageDirectoryMethod.Windows);
                }
                catch (IOException ioe)
                {
                    writer.Close();
                    MainForm.ShowErrorText(Resources.CannotCreateImageFolder, ioe);
                    return false;
                }

            }

            // Numbering restarts at the configured start value on every export.
            writer.Step = writer.Settings.TextAutoNumberStart;

            writer.ShowAfterClose = chkOpenAfterSave.Checked;

            // メッセージを表示する。
            string busyText = fClipboard ? Resources.CopyingToClipboard : Resources.Saving;

            CaptureItem[] items = GetItems();

            ExportCore(this, writer, items, busyText, true);

            // The main form's settings are saved only after the export has finished without an
            // exception.
            MainForm.SaveSettings();
            return true;
        }

        private static void ExportCore(Form owner, DocWriter.DocWriter writer,
            CaptureItem[] items, string busyText, bool fClose)
        {
            int count = items.Length;
            // The progress form has count + 1 steps, one per item plus one for closing. Example:
            // with 3 items the maximum is 4; the value is 1 to 3 after each write, then 4 in
            // finally.
            using (var progressForm = ProgressForm.Create(owner, busyText, count + 1))
            {
                try
                {
                    int n = 0;
                    foreach (CaptureItem item in items)
                    {
                        writer.Write(item);
                        n++;
                        progressForm.ProgressValue = n;
                    }
                }
                finally
                {
                    // When fClose is true, the writer is closed even if a Write throws. CreateText
                    // passes false because it closes the writer itself after detaching the
                    // RichTextBox.
                    if (fClose)
                    {
                        writer.Close();
                    }
                    progressForm.ProgressValue = count + 1;
                }
            }
        }


        public static void CreateText(Form owner,
            CaptureOptions options, RichTextBox rtf, string busyText, bool fShowImage)
        {
            // Takes only checked items, recursively, from the given options rather than from the
            // dialog's radio choice; with none checked, nothing is written.
            CaptureItem[] items = options.Items.ItemsRecursive().Where(i => i.Checked).ToArray();
            CreateText(owner, items, rtf, busyText, fShowImage);
        }

        private static void CreateText(Form owner,
            CaptureItem[] items, RichTextBox rtf, string busyText, bool fShowImage)
        {
            // A new RTF writer is made per call and disposed by using. The RichTextBox is detached
            // before Close, even when writing fails.
            using (var writer = new DocWriter.DocRtfWriter())
            {
                writer.SaveImage = fShowImage;
                writer.RichTextBox = rtf;
                try
                {
                    ExportCore(owner, writer, items, busyText, false);
                }
                finally
                {
                    writer.RichTextBox = null;
                    writer.Close();
                }
            }
        }




        #endregion

        #region プロパティ
        /// <summary>
        /// 選択中のドキュメントライター
        /// </summary>
		private DocWriter.DocWriter SelectedDocWriter
		{
			get
			{
				DocWriter.DocWriter result = (DocWriter.DocWriter)lstWriters.SelectedItem ;

                System.Logging.Assert(result != null, "writer");

                return result;
			}
		}

        #region ExportMethod 列挙体
        public enum ExportMethod
        {
            /// <summary>
            /// テキストのみ
            /// </summary>
            TextOnly,
            /// <summary>
            /// 画像のみ
            /// </summary>
            ImageOnly,
            /// <summary>
            /// RTF
            /// </summary>
            Rtf,
            /// <summary>
            /// HTML
            /// </summary>
            Html
        }
        #endregion
        #endregion


        #region ヘルプ
        /// <summary>
        /// オンラインヘルプを開く。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnHelpButtonClicked(CancelEventArgs e)
        {
            // Setting Cancel stops the help button's default context-help mode after the help page
            // has been opened.
            base.OnHelpButtonClicked(e);
            ShowHelp();
            e.Cancel = true;
        }

        /// <summary>
        /// オンラインヘルプを開く。
        /// </summary>
        /// <param name="hlpevent"></param>
        protected override void OnHelpRequested(HelpEventArgs hlpevent)
        {
            // Marking the event handled keeps the help request from being passed on to parent
            // controls.
            base.OnHelpRequested(hlpevent);
            ShowHelp();
            hlpevent.Handled = true;
        }

        /// <summary>
        /// オンラインヘルプを開く。
        /// </summary>
        private void ShowHelp()
        {
            ProductAssembly app = ProductAssembly.Default;
            app.GoToRedir("Help/Export");
        }
        #endregion
    }
}
