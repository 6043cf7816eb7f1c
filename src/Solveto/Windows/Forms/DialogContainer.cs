/*
 * User control that lays out a content panel above OK and Cancel buttons and turns their clicks
 * into OK and Cancel events. Handlers live in the control's Events list under string keys, and
 * both buttons are disabled while one runs. When the control is placed in a form it becomes that
 * form's accept and cancel buttons, and the OK text falls back to the resource default when
 * cleared.
 */
using System;
using System.Text;
using System.Windows.Forms;
using static System.Logging;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Resources;

namespace Solveto.Windows.Forms
{
	[Designer(typeof(ContentPanelDesigner))]
	[DefaultEvent("OK")]
	public partial class DialogContainer : UserControl
	{
		public DialogContainer()
		{
			InitializeComponent();
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Localizable(false)]
		public Panel ContentPanel
		{
			get
			{
				return _ContentPanel;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Button OKButton
		{
			get
			{
				return _OKButton;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Button CancelButton
		{
			get
			{
				return _CancelButton;
			}
		}

		[DefaultValue(DialogResult.OK)]
		[Localizable(false)]
		[Category("Behavior")]
		public DialogResult OKButtonDialogResult
		{
			get
			{
				return OKButton.DialogResult;
			}
			set
			{
				OKButton.DialogResult = value;
			}
		}

		[Category("Appearance")]
		public string OKButtonText
		{
			get
			{
				return OKButton.Text;
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					// Null or empty restores the resource text, so setting null is how callers go
					// back to the default label.
					value = DefaultOKButtonText;
				}
				OKButton.Text = value;
			}
		}

		string DefaultOKButtonText
		{
			get
			{
				// A new ResourceManager is built on each read, looking up the same key that
				// InitializeComponent applied to the button.
				ResourceManager resources = new ResourceManager(typeof(DialogContainer));
				string value = resources.GetString("_OKButton.Text");
				Assert(!String.IsNullOrEmpty(value), "_OKButton.Text");
				return value;
			}
		}

		bool ShouldSerializeOKButtonText()
		{
			// Designer convention: the text is written into designer code only when it differs
			// from the resource default.
			return String.Equals(OKButtonText, DefaultOKButtonText, StringComparison.Ordinal) == false;
		}

		public void AddToContent(Control c)
		{
			ValidateArgumentIsNotNull(c, "c");

			Control container = ContentPanel;
			Assert(container != null, "ContentPanel");

			SuspendLayout();
			try
			{
				// Bounds are copied before docking, and BringToFront puts the new control at the
				// front of the z-order, over earlier content.
				c.Bounds = container.Bounds;
				c.Dock = DockStyle.Fill;

				container.Controls.Add(c);
				c.BringToFront();
			}
			finally
			{
				ResumeLayout();
			}
		}

		public void AddButton(string text, EventHandler onClick)
		{
			ValidateArgumentIsNotNullNorEmpty(text, "text");

			Button button = new Button();
			button.Text = text;
			if (onClick != null)
			{
				button.Click += onClick;
			}

			// Column 0, row 1 is the button row to the left of OK (column 1) and Cancel (column
			// 2).
			tableLayoutPanel1.Controls.Add(button, 0, 1);
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			// FindForm returns null while the control is not yet inside a form, in which case
			// nothing is set.
			Form form = FindForm();
			if (form != null)
			{
				form.AcceptButton = OKButton;
				form.CancelButton = CancelButton;
			}
		}

		protected void OnError(Exception err)
		{
			// Null input is reported and no dialog is shown.
			if (err == null)
			{
				Fail("Exception is null");
				return;
			}

			ApplicationHelper.ShowError(FindForm(), err);
		}

		const string OKEventKey = "OK";
		const string CancelEventKey = "Cancel";

		public event EventHandler OK
		{
			add
			{
				Events.AddHandler(OKEventKey, value);
			}
			remove
			{
				Events.RemoveHandler(OKEventKey, value);
			}
		}

		public event EventHandler Cancel
		{
			add
			{
				Events.AddHandler(CancelEventKey, value);
			}
			remove
			{
				Events.RemoveHandler(CancelEventKey, value);
			}
		}

		void OnOK(object sender, EventArgs e)
		{
			InvokeHandler(OKEventKey, sender, e);
		}

		void OnCancel(object sender, EventArgs e)
		{
			InvokeHandler(CancelEventKey, sender, e);
		}

		void InvokeHandler(string key, object sender, EventArgs e)
		{
			EventHandler eh = Events[key] as EventHandler;
			if (eh != null)
			{
				// Disabling both buttons while the handler runs blocks a second click from
				// reentering; finally re-enables them even when the handler throws.
				_OKButton.Enabled = false;
				_CancelButton.Enabled = false;
				try
				{
					eh(sender, e);
				}
				finally
				{
					_OKButton.Enabled = true;
					_CancelButton.Enabled = true;
				}
			}
		}
	}
}
