/*
 * A user control pairing a text box with a browse button for choosing a file path. Clicking the
 * button opens an open-file dialog configured from the DefaultExt, Filter and InitialDirectory
 * properties and seeded with the current text. A confirmed choice replaces the text.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Solveto.Windows.Forms
{
    public class FileTextBox : UserControl
    {
        private System.ComponentModel.IContainer components;
        private TextBox _TextBox;
        private Button _BrowseButton;
        private TableLayoutPanel _TableLayoutPanel;

        public FileTextBox()
        {
            InitializeComponent();
        }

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
        void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(FileTextBox));
            this._TextBox = new TextBox();
            this._BrowseButton = new Button();
            this._TableLayoutPanel = new TableLayoutPanel();
            this._TableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _TextBox
            // 
            resources.ApplyResources(this._TextBox, "_TextBox");
            this._TextBox.Name = "_TextBox";
            // 
            // _BrowseButton
            // 
            resources.ApplyResources(this._BrowseButton, "_BrowseButton");
            this._BrowseButton.Name = "_BrowseButton";
            this._BrowseButton.UseVisualStyleBackColor = true;
            this._BrowseButton.Click += new System.EventHandler(this.OnBrowse);
            // 
            // _TableLayoutPanel
            // 
            resources.ApplyResources(this._TableLayoutPanel, "_TableLayoutPanel");
            this._TableLayoutPanel.Controls.Add(this._BrowseButton, 1, 0);
            this._TableLayoutPanel.Controls.Add(this._TextBox, 0, 0);
            this._TableLayoutPanel.Name = "_TableLayoutPanel";
            // 
            // FileTextBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._TableLayoutPanel);
            this.Name = "FileTextBox";
            this._TableLayoutPanel.ResumeLayout(false);
            this._TableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// This hides the inherited Text rather than overriding it, so the inner text box is read
        /// and written only when accessed through a FileTextBox reference.
        /// </summary>
        public string Text
        {
            get { return _TextBox.Text; }
            set { _TextBox.Text = value; }
        }

        [DefaultValue(null)]
        public string DefaultExt
        {
            get { return _DefaultExt; }
            set { _DefaultExt = value; }
        }

        /// <summary>
        /// Takes the FileDialog.Filter format of display|pattern pairs; being localizable, the
        /// designer keeps its value per culture in resources.
        /// </summary>
        [Localizable(true), DefaultValue(null)]
        public string Filter
        {
            get { return _Filter; }
            set { _Filter = value; }
        }

        [DefaultValue(null)]
        public string InitialDirectory
        {
            get { return _InitialDirectory; }
            set { _InitialDirectory = value; }
        }

        #endregion

        #region Scratch Variables

        string _DefaultExt;
        string _Filter;
        string _InitialDirectory;

        #endregion

        void OnBrowse(object sender, EventArgs e)
        {
            try
            {
                using (var ofd = new OpenFileDialog())
                {
                    ofd.DefaultExt = DefaultExt;
                    ofd.Filter = Filter;
                    ofd.InitialDirectory = InitialDirectory;
                    ofd.FileName = Text;

                    // Cancelling leaves the text unchanged, and FindForm supplies the owning form
                    // so the dialog is modal to it.
                    if (ofd.ShowDialog(FindForm()) != DialogResult.OK)
                    {
                        return;
                    }

                    Text = ofd.FileName;
                }
            }
            catch (Exception ex)
            {
                // Errors, such as a Filter string the dialog rejects, are shown to the user
                // instead of escaping the click handler.
                ApplicationHelper.ShowError(FindForm(), ex);
            }
        }
    }
}
