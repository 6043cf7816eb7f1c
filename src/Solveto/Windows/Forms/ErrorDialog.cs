/*
 * Modal form that shows an error and lets the user post it to the server given by
 * ProductAssembly.SendErrorUri. An OK click submits the error as an "errxml" form field through
 * the container's web browser. When the returned page contains an element with id ReceiveSuccess,
 * the stored error is cleared and the button text reset, so the next OK click closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Solveto.Diagnostics;
using System.Text;
using static System.Logging;
using Solveto.Properties;
using System.Web;
using System.Diagnostics;

namespace Solveto.Windows.Forms
{
	public partial class ErrorDialog : Form
	{
		public ErrorDialog()
		{
			InitializeComponent();

			_IconPictureBox.Image = SystemIcons.Error.ToBitmap();

			if (Debugger.IsAttached)
			{
				_DialogContainer.AddButton("Break", delegate { Debugger.Break(); });
			}
		}

		void InitializeMessage(ErrorInfo err)
		{
			_Error = err;
			// With no error there is nothing to send, so OK starts disabled.
			_DialogContainer.OKButton.Enabled = (err != null);
			_DetailTextBox.Text = err != null && err.Exception != null ? err.Exception.Message : String.Empty;
		}

		ErrorInfo _Error;

		void OnOK(object sender, EventArgs e)
		{
			try
			{
				// 送信ボタンをクリック
				ErrorInfo err = _Error;
				// Once a successful send has cleared _Error, the else branch closes the dialog;
				// the designer sets OK's DialogResult to None, so only that assignment ends it.
				if (err != null)
				{
					UseWaitCursor = true;
					_DialogContainer.OKButton.Enabled = false;
					// Repaints the disabled button at once, before the blocking work below.
					_DialogContainer.OKButton.Update();

					// サーバURL
					Uri uri = ProductAssembly.SendErrorUri;
					Assert(uri != null, "uri");

					// データ作成
					string data = err.ToXmlString();
					Encoding enc = Encoding.UTF8;
					// The XML is URL-encoded as UTF-8 to match the charset declared in the
					// Content-Type header sent with the POST.
					data = HttpUtility.UrlEncode(data, enc);
					data = "errxml=" + data;
					byte[] postBytes = enc.GetBytes(data);

					// サーバに送信
					_DialogContainer.WebBrowser.Navigate(uri, null, postBytes, "Content-Type: application/x-www-form-urlencoded; charset=UTF-8");
				}
				else
				{
					// 閉じるボタンをクリック
					DialogResult = DialogResult.OK;
				}
			}
			catch (Exception err)
			{
				MessageBox.Show(this, Properties.Resources.ErrorDialogSendFailed + Environment.NewLine + Environment.NewLine + err.Message,
					Text, MessageBoxButtons.OK, MessageBoxIcon.Error);

				UseWaitCursor = false;
				_DialogContainer.OKButton.Enabled = true;
			}
		}

		void OnWebBrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			WebBrowser web = _DialogContainer.WebBrowser;
			string receiveSuccess = HtmlHelper.GetValueById(web.Document, "ReceiveSuccess");
			// A page lacking the ReceiveSuccess element leaves _Error set, so the user can send
			// again.
			if (receiveSuccess != null)
			{
				_Error = null;
				_DialogContainer.OKButtonText = null;
			}

			UseWaitCursor = false;
			_DialogContainer.OKButton.Enabled = true;
		}

		public static void ShowAndSend(IWin32Window owner, Exception err)
		{
			ShowAndSend(owner, new ErrorInfo(err));
		}

		public static void ShowAndSend(IWin32Window owner, ErrorInfo err)
		{
			using (ErrorDialog dlg = new ErrorDialog())
			{
				dlg.InitializeMessage(err);
				dlg.ShowDialog(owner);
			}
		}
	}
}
