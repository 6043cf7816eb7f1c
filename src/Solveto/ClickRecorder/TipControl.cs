/*
 * Shows tip text in a read-only, multiline, light-yellow text box filling the control; setting
 * text shows it, while null text or a mouse button released over it hides it.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Solveto.Windows.Forms;

namespace Solveto.ClickRecorder
{
	public class TipControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TextBox TextBox;
		/// 必要なデザイナ変数です。
		private System.ComponentModel.Container components;

		public TipControl()
		{
			// この呼び出しはデザイナで必要です。
			InitializeComponent();
		}

		/// 使用されているすべてのリソースをクリーンアップします。
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region コンポーネント デザイナ (Component Designer) で生成されたコード 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		private void InitializeComponent()
		{
			this.TextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// TextBox
			// 
            this.TextBox.BackColor = Color.FromArgb(0xff, 0xff, 0xc0);
			this.TextBox.Cursor = Cursors.Arrow;
			this.TextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TextBox.Location = new System.Drawing.Point(0, 0);
			this.TextBox.Multiline = true;
			this.TextBox.Name = "TextBox";
			this.TextBox.ReadOnly = true;
			this.TextBox.Size = new System.Drawing.Size(304, 48);
			this.TextBox.TabIndex = 0;
			this.TextBox.Text = "";
			this.TextBox.MouseUp += new MouseEventHandler(OnMouseUp);
			// 
			// TipControl
			// 
			this.Controls.Add(this.TextBox);
			this.Name = "TipControl";
			this.Size = new System.Drawing.Size(304, 48);
            this.ResumeLayout(false);
		}
		#endregion

		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			// Hides the whole control, not just the text box.
			Visible = false;
		}

		public void AddTipText(string text)
		{
			// Null hides the tip but leaves the previous text in the box.
			if (text == null)
			{
				Visible = false;
				return;
			}
			TextBox.Text = text;
			Visible = (text != null);
		}
	}
}
