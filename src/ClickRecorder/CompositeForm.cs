/*
 * Shows a modal dialog that edits the draw-over settings of the main window's selected capture
 * item. Each handler reads the item through the owner's SelectedItem, changes it, and then calls
 * OnSelectedItemChanged, which notifies the owner and re-syncs the controls from the item. The
 * owner must be a MainForm, because Owner is cast to it and the load handler makes the item, or
 * its primary child, visible before the first sync.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ClickRecorder
{
    public class CompositeForm : Form
    {
        private Button bOK;
        private Label label1;
        private Button bIncDrawOver;
        private Button bDecDrawOver;
        private GroupBox groupBox1;
        private Button bClear;
        private CheckBox chkDrawOver;
        private System.ComponentModel.Container components;

        public CompositeForm()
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

        /// <summary>
        /// Layout, text and images all come from the form's resources. bOK is both the accept
        /// button and the cancel button, so Enter and Escape both close the dialog with OK.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CompositeForm));
            this.bOK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.bIncDrawOver = new System.Windows.Forms.Button();
            this.bDecDrawOver = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.bClear = new System.Windows.Forms.Button();
            this.chkDrawOver = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // bOK
            // 
            this.bOK.AccessibleDescription = ((string)(resources.GetObject("bOK.AccessibleDescription")));
            this.bOK.AccessibleName = ((string)(resources.GetObject("bOK.AccessibleName")));
            this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("bOK.Anchor")));
            this.bOK.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bOK.BackgroundImage")));
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("bOK.Dock")));
            this.bOK.Enabled = ((bool)(resources.GetObject("bOK.Enabled")));
            this.bOK.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("bOK.FlatStyle")));
            this.bOK.Font = ((System.Drawing.Font)(resources.GetObject("bOK.Font")));
            this.bOK.Image = ((System.Drawing.Image)(resources.GetObject("bOK.Image")));
            this.bOK.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bOK.ImageAlign")));
            this.bOK.ImageIndex = ((int)(resources.GetObject("bOK.ImageIndex")));
            this.bOK.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("bOK.ImeMode")));
            this.bOK.Location = ((System.Drawing.Point)(resources.GetObject("bOK.Location")));
            this.bOK.Name = "bOK";
            this.bOK.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("bOK.RightToLeft")));
            this.bOK.Size = ((System.Drawing.Size)(resources.GetObject("bOK.Size")));
            this.bOK.TabIndex = ((int)(resources.GetObject("bOK.TabIndex")));
            this.bOK.Text = resources.GetString("bOK.Text");
            this.bOK.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bOK.TextAlign")));
            this.bOK.Visible = ((bool)(resources.GetObject("bOK.Visible")));
            // 
            // label1
            // 
            this.label1.AccessibleDescription = ((string)(resources.GetObject("label1.AccessibleDescription")));
            this.label1.AccessibleName = ((string)(resources.GetObject("label1.AccessibleName")));
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
            this.label1.AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
            this.label1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
            this.label1.Enabled = ((bool)(resources.GetObject("label1.Enabled")));
            this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
            this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
            this.label1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.ImageAlign")));
            this.label1.ImageIndex = ((int)(resources.GetObject("label1.ImageIndex")));
            this.label1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label1.ImeMode")));
            this.label1.Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
            this.label1.Name = "label1";
            this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label1.RightToLeft")));
            this.label1.Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
            this.label1.TabIndex = ((int)(resources.GetObject("label1.TabIndex")));
            this.label1.Text = resources.GetString("label1.Text");
            this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
            this.label1.Visible = ((bool)(resources.GetObject("label1.Visible")));
            // 
            // bIncDrawOver
            // 
            this.bIncDrawOver.AccessibleDescription = ((string)(resources.GetObject("bIncDrawOver.AccessibleDescription")));
            this.bIncDrawOver.AccessibleName = ((string)(resources.GetObject("bIncDrawOver.AccessibleName")));
            this.bIncDrawOver.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("bIncDrawOver.Anchor")));
            this.bIncDrawOver.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bIncDrawOver.BackgroundImage")));
            this.bIncDrawOver.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("bIncDrawOver.Dock")));
            this.bIncDrawOver.Enabled = ((bool)(resources.GetObject("bIncDrawOver.Enabled")));
            this.bIncDrawOver.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("bIncDrawOver.FlatStyle")));
            this.bIncDrawOver.Font = ((System.Drawing.Font)(resources.GetObject("bIncDrawOver.Font")));
            this.bIncDrawOver.Image = ((System.Drawing.Image)(resources.GetObject("bIncDrawOver.Image")));
            this.bIncDrawOver.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bIncDrawOver.ImageAlign")));
            this.bIncDrawOver.ImageIndex = ((int)(resources.GetObject("bIncDrawOver.ImageIndex")));
            this.bIncDrawOver.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("bIncDrawOver.ImeMode")));
            this.bIncDrawOver.Location = ((System.Drawing.Point)(resources.GetObject("bIncDrawOver.Location")));
            this.bIncDrawOver.Name = "bIncDrawOver";
            this.bIncDrawOver.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("bIncDrawOver.RightToLeft")));
            this.bIncDrawOver.Size = ((System.Drawing.Size)(resources.GetObject("bIncDrawOver.Size")));
            this.bIncDrawOver.TabIndex = ((int)(resources.GetObject("bIncDrawOver.TabIndex")));
            this.bIncDrawOver.Text = resources.GetString("bIncDrawOver.Text");
            this.bIncDrawOver.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bIncDrawOver.TextAlign")));
            this.bIncDrawOver.Visible = ((bool)(resources.GetObject("bIncDrawOver.Visible")));
            this.bIncDrawOver.Click += new System.EventHandler(this.bIncDrawOver_Click);
            // 
            // bDecDrawOver
            // 
            this.bDecDrawOver.AccessibleDescription = ((string)(resources.GetObject("bDecDrawOver.AccessibleDescription")));
            this.bDecDrawOver.AccessibleName = ((string)(resources.GetObject("bDecDrawOver.AccessibleName")));
            this.bDecDrawOver.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("bDecDrawOver.Anchor")));
            this.bDecDrawOver.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bDecDrawOver.BackgroundImage")));
            this.bDecDrawOver.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("bDecDrawOver.Dock")));
            this.bDecDrawOver.Enabled = ((bool)(resources.GetObject("bDecDrawOver.Enabled")));
            this.bDecDrawOver.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("bDecDrawOver.FlatStyle")));
            this.bDecDrawOver.Font = ((System.Drawing.Font)(resources.GetObject("bDecDrawOver.Font")));
            this.bDecDrawOver.Image = ((System.Drawing.Image)(resources.GetObject("bDecDrawOver.Image")));
            this.bDecDrawOver.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bDecDrawOver.ImageAlign")));
            this.bDecDrawOver.ImageIndex = ((int)(resources.GetObject("bDecDrawOver.ImageIndex")));
            this.bDecDrawOver.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("bDecDrawOver.ImeMode")));
            this.bDecDrawOver.Location = ((System.Drawing.Point)(resources.GetObject("bDecDrawOver.Location")));
            this.bDecDrawOver.Name = "bDecDrawOver";
            this.bDecDrawOver.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("bDecDrawOver.RightToLeft")));
            this.bDecDrawOver.Size = ((System.Drawing.Size)(resources.GetObject("bDecDrawOver.Size")));
            this.bDecDrawOver.TabIndex = ((int)(resources.GetObject("bDecDrawOver.TabIndex")));
            this.bDecDrawOver.Text = resources.GetString("bDecDrawOver.Text");
            this.bDecDrawOver.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bDecDrawOver.TextAlign")));
            this.bDecDrawOver.Visible = ((bool)(resources.GetObject("bDecDrawOver.Visible")));
            this.bDecDrawOver.Click += new System.EventHandler(this.bDecDrawOver_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = ((string)(resources.GetObject("groupBox1.AccessibleDescription")));
            this.groupBox1.AccessibleName = ((string)(resources.GetObject("groupBox1.AccessibleName")));
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("groupBox1.Anchor")));
            this.groupBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("groupBox1.BackgroundImage")));
            this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.bClear,
            this.bIncDrawOver,
            this.bDecDrawOver});
            this.groupBox1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("groupBox1.Dock")));
            this.groupBox1.Enabled = ((bool)(resources.GetObject("groupBox1.Enabled")));
            this.groupBox1.Font = ((System.Drawing.Font)(resources.GetObject("groupBox1.Font")));
            this.groupBox1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("groupBox1.ImeMode")));
            this.groupBox1.Location = ((System.Drawing.Point)(resources.GetObject("groupBox1.Location")));
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("groupBox1.RightToLeft")));
            this.groupBox1.Size = ((System.Drawing.Size)(resources.GetObject("groupBox1.Size")));
            this.groupBox1.TabIndex = ((int)(resources.GetObject("groupBox1.TabIndex")));
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = resources.GetString("groupBox1.Text");
            this.groupBox1.Visible = ((bool)(resources.GetObject("groupBox1.Visible")));
            // 
            // bClear
            // 
            this.bClear.AccessibleDescription = ((string)(resources.GetObject("bClear.AccessibleDescription")));
            this.bClear.AccessibleName = ((string)(resources.GetObject("bClear.AccessibleName")));
            this.bClear.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("bClear.Anchor")));
            this.bClear.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bClear.BackgroundImage")));
            this.bClear.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("bClear.Dock")));
            this.bClear.Enabled = ((bool)(resources.GetObject("bClear.Enabled")));
            this.bClear.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("bClear.FlatStyle")));
            this.bClear.Font = ((System.Drawing.Font)(resources.GetObject("bClear.Font")));
            this.bClear.Image = ((System.Drawing.Image)(resources.GetObject("bClear.Image")));
            this.bClear.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bClear.ImageAlign")));
            this.bClear.ImageIndex = ((int)(resources.GetObject("bClear.ImageIndex")));
            this.bClear.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("bClear.ImeMode")));
            this.bClear.Location = ((System.Drawing.Point)(resources.GetObject("bClear.Location")));
            this.bClear.Name = "bClear";
            this.bClear.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("bClear.RightToLeft")));
            this.bClear.Size = ((System.Drawing.Size)(resources.GetObject("bClear.Size")));
            this.bClear.TabIndex = ((int)(resources.GetObject("bClear.TabIndex")));
            this.bClear.Text = resources.GetString("bClear.Text");
            this.bClear.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bClear.TextAlign")));
            this.bClear.Visible = ((bool)(resources.GetObject("bClear.Visible")));
            this.bClear.Click += new System.EventHandler(this.bClear_Click);
            // 
            // chkDrawOver
            // 
            this.chkDrawOver.AccessibleDescription = ((string)(resources.GetObject("chkDrawOver.AccessibleDescription")));
            this.chkDrawOver.AccessibleName = ((string)(resources.GetObject("chkDrawOver.AccessibleName")));
            this.chkDrawOver.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("chkDrawOver.Anchor")));
            this.chkDrawOver.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("chkDrawOver.Appearance")));
            this.chkDrawOver.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chkDrawOver.BackgroundImage")));
            this.chkDrawOver.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkDrawOver.CheckAlign")));
            this.chkDrawOver.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("chkDrawOver.Dock")));
            this.chkDrawOver.Enabled = ((bool)(resources.GetObject("chkDrawOver.Enabled")));
            this.chkDrawOver.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("chkDrawOver.FlatStyle")));
            this.chkDrawOver.Font = ((System.Drawing.Font)(resources.GetObject("chkDrawOver.Font")));
            this.chkDrawOver.Image = ((System.Drawing.Image)(resources.GetObject("chkDrawOver.Image")));
            this.chkDrawOver.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkDrawOver.ImageAlign")));
            this.chkDrawOver.ImageIndex = ((int)(resources.GetObject("chkDrawOver.ImageIndex")));
            this.chkDrawOver.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("chkDrawOver.ImeMode")));
            this.chkDrawOver.Location = ((System.Drawing.Point)(resources.GetObject("chkDrawOver.Location")));
            this.chkDrawOver.Name = "chkDrawOver";
            this.chkDrawOver.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("chkDrawOver.RightToLeft")));
            this.chkDrawOver.Size = ((System.Drawing.Size)(resources.GetObject("chkDrawOver.Size")));
            this.chkDrawOver.TabIndex = ((int)(resources.GetObject("chkDrawOver.TabIndex")));
            this.chkDrawOver.Text = resources.GetString("chkDrawOver.Text");
            this.chkDrawOver.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkDrawOver.TextAlign")));
            this.chkDrawOver.Visible = ((bool)(resources.GetObject("chkDrawOver.Visible")));
            this.chkDrawOver.CheckedChanged += new System.EventHandler(this.chkDrawOver_CheckedChanged);
            // 
            // CompositeForm
            // 
            this.AcceptButton = this.bOK;
            this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
            this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
            this.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("$this.Anchor")));
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.CancelButton = this.bOK;
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.groupBox1,
            this.label1,
            this.bOK,
            this.chkDrawOver});
            this.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("$this.Dock")));
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximizeBox = false;
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.MinimizeBox = false;
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = "CompositeForm";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.ShowInTaskbar = false;
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.Visible = ((bool)(resources.GetObject("$this.Visible")));
            this.Load += new System.EventHandler(this.CompositeForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Blocks until the dialog closes, then disposes the form, since closing a form shown with
        /// ShowDialog does not dispose it.
        /// </summary>
        public static void ShowCompositeForm(IWin32Window owner)
        {
            CompositeForm form = new CompositeForm();
            form.ShowDialog(owner);
            form.Dispose();
        }

        MainForm MainForm
        {
            get { return ((MainForm)(Owner)); }
        }

        CaptureItem SelectedItem
        {
            get { return (MainForm.SelectedItem); }
        }

        private void OnSelectedItemChanged(object sender, EventArgs e)
        {
            MainForm.OnSelectedItemChanged();

            CaptureItem item = SelectedItem;
            bIncDrawOver.Enabled = bDecDrawOver.Enabled = bClear.Enabled = chkDrawOver.Enabled = (item != null);
            if (item == null)
                return;
            // Decrement and clear only apply to a positive count; with a count of 0, only
            // increment and the checkbox stay enabled.
            bDecDrawOver.Enabled = bClear.Enabled = (item.DrawOverCount > 0);
            // If the value differs, this raises chkDrawOver_CheckedChanged, which writes the same
            // value back and re-enters this method; that second pass changes nothing, so the
            // recursion stops.
            chkDrawOver.Checked = item.DrawOverPrevItem;
        }

        private void CompositeForm_Load(object sender, EventArgs e)
        {
            CaptureItem item = SelectedItem;
            CaptureItem prime = item.PrimaryChild;
            if (prime != null)
                prime.MakeVisible();
            else
                item.MakeVisible();

            OnSelectedItemChanged(sender, e);
        }

        private void AddDrawOverCount(object sender, EventArgs e, int count)
        {
            CaptureItem item = SelectedItem;
            if (item == null)
                return;

            item.AddDrawOverCount(count, false);
            OnSelectedItemChanged(sender, e);
        }

        private void bIncDrawOver_Click(object sender, EventArgs e)
        {
            AddDrawOverCount(sender, e, +1);
        }

        private void bDecDrawOver_Click(object sender, EventArgs e)
        {
            AddDrawOverCount(sender, e, -1);
        }

        private void bClear_Click(object sender, EventArgs e)
        {
            CaptureItem item = SelectedItem;
            if (item == null)
                return;

            item.DrawOverCount = 0;
            OnSelectedItemChanged(sender, e);
        }

        private void chkDrawOver_CheckedChanged(object sender, EventArgs e)
        {
            CaptureItem item = SelectedItem;
            if (item == null)
                return;

            item.DrawOverPrevItem = chkDrawOver.Checked;
            OnSelectedItemChanged(sender, e);
        }
    }
}
