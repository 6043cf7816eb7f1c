/*
 * A modeless progress dialog that callers obtain only through Create, which shows it over the
 * owner and paints it at once. Setting Text or ProgressValue repaints immediately when the value
 * changes, so updates appear while the caller keeps the UI thread busy. A static list holds each
 * shown form until Dispose removes it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Solveto.Windows.Forms
{
    public class ProgressForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label _Label;
        private System.Windows.Forms.ProgressBar _ProgressBar;

        private void InitializeComponent()
        {
            this._Label = new System.Windows.Forms.Label();
            this._ProgressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // _Label
            // 
            this._Label.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._Label.Location = new System.Drawing.Point(13, 13);
            this._Label.Name = "_Label";
            this._Label.Size = new System.Drawing.Size(307, 46);
            this._Label.TabIndex = 0;
            // 
            // _ProgressBar
            // 
            this._ProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._ProgressBar.Location = new System.Drawing.Point(13, 62);
            this._ProgressBar.Name = "_ProgressBar";
            this._ProgressBar.Size = new System.Drawing.Size(307, 16);
            this._ProgressBar.TabIndex = 1;
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(332, 90);
            this.ControlBox = false;
            this.Controls.Add(this._ProgressBar);
            this.Controls.Add(this._Label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.UseWaitCursor = true;
            this.ResumeLayout(false);
        }

        private ProgressForm()
        {
            InitializeComponent();
        }

        private ProgressForm(Form owner, string text, int progressMax)
            : this()
        {
            Owner = owner;
            _Label.Text = text;
            ProgressMax = progressMax;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            Remove(this);
            base.Dispose(disposing);
        }

        static readonly List<ProgressForm> _Instances = new List<ProgressForm>();

        public static ProgressForm Create(Form owner, string text, int progressMax)
        {
            Logging.ValidateArgumentIsNotNull(owner, "owner");
            Logging.ValidateArgumentIsNotNullNorEmpty(text, "text");

            var result = new ProgressForm(owner, text, progressMax);
            result.Show();
            // Update paints the form synchronously right after Show, before control returns to the
            // caller's work.
            result.Update();

            _Instances.Add(result);

            return result;
        }

        static void Remove(ProgressForm form)
        {
            Logging.ValidateArgumentIsNotNull(form, "form");

            _Instances.Remove(form);
        }

        /// <summary>
        /// This hides Form.Text, so the message goes to the label, not the title bar.
        /// </summary>
        public string Text
        {
            get
            {
                return _Label.Text;
            }
            set
            {
                if (value == _Label.Text)
                {
                    return;
                }

                _Label.Text = value;
                Update();
            }
        }

        public int ProgressValue
        {
            get
            {
                return _ProgressBar.Value;
            }
            set
            {
                // Unchanged values skip the repaint. A value outside 0..Maximum makes the
                // ProgressBar throw ArgumentOutOfRangeException.
                if (value == _ProgressBar.Value)
                {
                    return;
                }

                _ProgressBar.Value = value;
                Update();
            }
        }

        int ProgressMax
        {
            set
            {
                var progressBar = _ProgressBar;
                // Zero or less switches to an endless marquee, so Create(owner, "Copying", 0)
                // shows no measurable progress. Otherwise Maximum is set and Minimum stays 0, so
                // with 10 each ProgressValue step is a tenth of the bar.
                if (value <= 0)
                {
                    progressBar.Style = ProgressBarStyle.Marquee;
                }
                else
                {
                    progressBar.Maximum = value;
                }
            }
        }
    }
}
