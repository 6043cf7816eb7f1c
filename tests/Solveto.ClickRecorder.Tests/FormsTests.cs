// Tests of the Options dialog, Preview and Composite image, run through the main window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Solveto.ClickRecorder;
using Xunit;

namespace Solveto.ClickRecorder.Tests
{
	/// <summary>
	/// The one main window of the process, on its own UI thread with a message loop. A main window another
	/// test file made already (MainForm.Current) is used as it is.
	/// </summary>
	internal static class FormsHost
	{
		static readonly object _Lock = new object();
		static MainForm _Main;

		public static MainForm Main
		{
			get
			{
				lock (_Lock)
				{
					if (_Main == null)
						_Main = MainForm.Current ?? Start();
					return _Main;
				}
			}
		}

		static MainForm Start()
		{
			MainForm main = null;
			Exception error = null;
			var ready = new ManualResetEvent(false);
			// MainForm opens its first command-line argument as a document and ends the process when it cannot
			// (MainForm.InitializeRecorder). In the test host that argument is the host's own ("--port"), so an
			// empty document is saved under that name while the window is made.
			string argDocument = null;
			string[] args = Environment.GetCommandLineArgs();
			if (args.Length > 1 && !System.IO.File.Exists(args[1]))
			{
				argDocument = System.IO.Path.GetFullPath(args[1]);
				using (var empty = new UICaptureDocument())
					empty.Save(argDocument, null);
			}
			var thread = new Thread(() =>
			{
				try
				{
					main = new MainForm();
					main.Show();
				}
				catch (Exception ex)
				{
					error = ex;
				}
				ready.Set();
				if (main != null)
					Application.Run(main);
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			try
			{
				Assert.True(ready.WaitOne(TimeSpan.FromSeconds(120)), "main window did not start; open forms: " + OpenForms());
			}
			finally
			{
				if (argDocument != null)
					System.IO.File.Delete(argDocument);
			}
			if (error != null)
				throw new Exception("main window failed", error);
			return main;
		}

		static string OpenForms()
		{
			try
			{
				return string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " '" + f.Text + "'"));
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>Runs the action on the main window's thread (at most 2 minutes).</summary>
		public static void Ui(Action action)
		{
			var main = Main;
			Exception error = null;
			if (!main.InvokeRequired)
			{
				action();
				return;
			}
			var done = new ManualResetEvent(false);
			main.BeginInvoke((MethodInvoker)(() =>
			{
				try { action(); }
				catch (Exception ex) { error = ex; }
				finally { done.Set(); }
			}));
			Assert.True(done.WaitOne(TimeSpan.FromSeconds(120)), "UI call timed out; open forms: " + OpenForms());
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}

		public static T Ui<T>(Func<T> func)
		{
			T result = default(T);
			Ui(() => { result = func(); });
			return result;
		}

		/// <summary>
		/// Runs a command that opens a modal dialog of type TForm; when it shows, drive(form) runs on the UI thread
		/// and must close it. Licence (About) forms the trial shows first are closed as a user would.
		/// </summary>
		public static void RunModal<TForm>(Action open, Action<TForm> drive) where TForm : Form
		{
			Exception error = null;
			bool seen = false;
			Ui(() =>
			{
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
					{
						if (!f.Visible || f is MainForm) continue;
						if (f is TForm && !seen)
						{
							seen = true;
							try { drive((TForm)f); }
							catch (Exception ex) { error = ex; f.Close(); }
						}
						else if (f.GetType().Name == "AboutForm")
						{
							f.Close();
						}
					}
				};
				timer.Start();
				try { open(); }
				finally { timer.Stop(); timer.Dispose(); }
			});
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
			Assert.True(seen, typeof(TForm).Name + " was not shown");
		}

		public static T Field<T>(object o, string name)
		{
			var t = o.GetType();
			FieldInfo fi = null;
			for (; fi == null && t != null; t = t.BaseType)
				fi = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			Assert.True(fi != null, name);
			return (T)fi.GetValue(o);
		}

		public static object Call(object o, string name, params object[] args)
		{
			var mi = o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			Assert.True(mi != null, name);
			return mi.Invoke(o, args);
		}

		/// <summary>The program's settings (Solveto.Properties.Settings is internal to the program).</summary>
		public static object Settings
		{
			get
			{
				var t = typeof(MainForm).Assembly.GetType("Solveto.Properties.Settings", true);
				return t.GetProperty("Default", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
			}
		}

		/// <summary>A fresh Settings object that reads what was saved to the user's file.</summary>
		public static object ReloadedSettings()
		{
			var t = typeof(MainForm).Assembly.GetType("Solveto.Properties.Settings", true);
			var s = (System.Configuration.ApplicationSettingsBase)Activator.CreateInstance(t, true);
			s.Reload();
			return s;
		}

		public static object Get(object o, string property)
		{
			return o.GetType().GetProperty(property).GetValue(o);
		}

		public static void Set(object o, string property, object value)
		{
			o.GetType().GetProperty(property).SetValue(o, value);
		}

		/// <summary>Replaces the main window's items with the given ones.</summary>
		public static void SetItems(params CaptureItem[] items)
		{
			var main = Main;
			Ui(() =>
			{
				var doc = main.Document;
				foreach (var old in doc.ToArray())
					old.Delete();
				foreach (var item in items)
					doc.Add(item);
				if (items.Length > 0)
					main.SelectedItem = items[items.Length - 1];
			});
		}
	}

	[Collection("MainForm")]
	public class FormsTests : IDisposable
	{
		// The tests change the user's settings through the dialog; each test puts them back afterwards.
		readonly Dictionary<string, object> _Settings;
		readonly Dictionary<string, object> _CaptureSettings;
		readonly bool _DrawMouseCursor, _HilightControl;

		public FormsTests()
		{
			_Settings = Snapshot((System.Configuration.ApplicationSettingsBase)FormsHost.Settings);
			_CaptureSettings = Snapshot(CaptureSettings.Default);
			var opt = FormsHost.Main.Recorder.Options;
			_DrawMouseCursor = FormsHost.Ui(() => opt.fDrawMouseCursor);
			_HilightControl = FormsHost.Ui(() => opt.fHilightControl);
		}

		public void Dispose()
		{
			var opt = FormsHost.Main.Recorder.Options;
			FormsHost.Ui(() =>
			{
				opt.fDrawMouseCursor = _DrawMouseCursor;
				opt.fHilightControl = _HilightControl;
				Restore((System.Configuration.ApplicationSettingsBase)FormsHost.Settings, _Settings);
				Restore(CaptureSettings.Default, _CaptureSettings);
			});
		}

		static Dictionary<string, object> Snapshot(System.Configuration.ApplicationSettingsBase s)
		{
			var values = new Dictionary<string, object>();
			foreach (System.Configuration.SettingsProperty p in s.Properties)
				if (p.Attributes[typeof(System.Configuration.UserScopedSettingAttribute)] != null)
					values[p.Name] = s[p.Name];
			return values;
		}

		static void Restore(System.Configuration.ApplicationSettingsBase s, Dictionary<string, object> values)
		{
			foreach (var pair in values)
				if (!Equals(s[pair.Key], pair.Value))
					s[pair.Key] = pair.Value;
			s.Save();
		}

		static CaptureMouseItem NewItem(string text, Color color, Rectangle bounds)
		{
			var item = new CaptureMouseItem(CaptureItemType.MouseClick, 0, Keys.None);
			item.UserText = text;
			item.Checked = true;
			item.DrawMouseCursor = false;
			item.HilightControl = false;
			item.Targets.Add(new ColorImageTarget(bounds, color));
			return item;
		}

		static void OpenOptions()
		{
			FormsHost.Call(FormsHost.Main, "DoOptions", null, EventArgs.Empty);
		}

		[Fact]
		public void OptionsOkChangesBehaviourAndPersists()
		{
			var main = FormsHost.Main;
			var s = FormsHost.Settings;
			var opt = main.Recorder.Options;
			bool cursorBefore = FormsHost.Ui(() => opt.fDrawMouseCursor);
			bool shadowBefore = CaptureSettings.Default.DisableDropShadow;
			string fileBefore = (string)FormsHost.Ui(() => FormsHost.Call(s, "GetImageFileName", 7, ".png"));

			FormsHost.RunModal<OptionsForm>(OpenOptions, f =>
			{
				FormsHost.Field<ComboBox>(f, "lstCaptureStartAction").SelectedIndex = 2;        // Hide
				FormsHost.Field<TextBox>(f, "txtImagePrefix").Text = "shot";
				FormsHost.Field<NumericUpDown>(f, "numImageDigits").Value = 5;
				FormsHost.Field<RadioButton>(f, "rdoImageNumAutoReset").Checked = true;
				FormsHost.Field<CheckBox>(f, "chkShowMouseCursor").Checked = !cursorBefore;
				FormsHost.Field<CheckedListBox>(f, "clbDisableFeatures").SetItemChecked(1, !shadowBefore);
				FormsHost.Field<RadioButton>(f, "chkImageDirUser").Checked = true;
				FormsHost.Field<TextBox>(f, "tImageDir").Text = "pictures";
				FormsHost.Field<Button>(f, "bOK").PerformClick();
			});

			// What the program does next: numbering of exported images, the image folder, the start action,
			// drawing of the cursor and the capture settings.
			string fileAfter = (string)FormsHost.Ui(() => FormsHost.Call(s, "GetImageFileName", 7, ".png"));
			Assert.NotEqual(fileBefore, fileAfter);
			Assert.StartsWith("shot00007", fileAfter);
			Assert.Equal("pictures", FormsHost.Get(s, "ImageSubDirFormat"));
			Assert.Equal(CaptureStartAction.Hide, FormsHost.Get(s, "CaptureStartAction"));
			Assert.Equal(!cursorBefore, FormsHost.Ui(() => opt.fDrawMouseCursor));
			Assert.Equal(!shadowBefore, CaptureSettings.Default.DisableDropShadow);

			// Saved: a new settings object reading the user's file has the same values.
			var saved = FormsHost.ReloadedSettings();
			Assert.Equal("shot", FormsHost.Get(saved, "ImagePrefix"));
			Assert.Equal(5, FormsHost.Get(saved, "ImageNumberDigits"));
			Assert.Equal(CaptureStartAction.Hide, FormsHost.Get(saved, "CaptureStartAction"));
			Assert.Equal(ImageDirectoryMethod.User, FormsHost.Get(saved, "ImageDirectory"));
			Assert.Equal(!cursorBefore, FormsHost.Get(saved, "DrawMouseCursor"));

			// The dialog opens again with the saved values.
			FormsHost.RunModal<OptionsForm>(OpenOptions, f =>
			{
				Assert.Equal("shot", FormsHost.Field<TextBox>(f, "txtImagePrefix").Text);
				Assert.Equal(5m, FormsHost.Field<NumericUpDown>(f, "numImageDigits").Value);
				Assert.True(FormsHost.Field<RadioButton>(f, "chkImageDirUser").Checked);
				Assert.Equal(!cursorBefore, FormsHost.Field<CheckBox>(f, "chkShowMouseCursor").Checked);
				f.Close();
			});
		}

		[Fact]
		public void OptionsCancelKeepsValues()
		{
			var s = FormsHost.Settings;
			var opt = FormsHost.Main.Recorder.Options;
			string prefix = (string)FormsHost.Get(s, "ImagePrefix");
			int start = (int)FormsHost.Get(s, "TextAutoNumberStart");
			bool cursor = FormsHost.Ui(() => opt.fDrawMouseCursor);
			bool dwm = CaptureSettings.Default.DisableDwm;

			FormsHost.RunModal<OptionsForm>(OpenOptions, f =>
			{
				FormsHost.Field<TextBox>(f, "txtImagePrefix").Text = prefix + "-changed";
				FormsHost.Field<NumericUpDown>(f, "numAutoNumberStart").Value = start == 9 ? 8 : 9;
				FormsHost.Field<CheckBox>(f, "chkShowMouseCursor").Checked = !cursor;
				FormsHost.Field<CheckedListBox>(f, "clbDisableFeatures").SetItemChecked(0, !dwm);
				FormsHost.Field<Button>(f, "bCancel").PerformClick();
			});

			Assert.Equal(prefix, FormsHost.Get(s, "ImagePrefix"));
			Assert.Equal(start, FormsHost.Get(s, "TextAutoNumberStart"));
			Assert.Equal(cursor, FormsHost.Ui(() => opt.fDrawMouseCursor));
			Assert.Equal(dwm, CaptureSettings.Default.DisableDwm);
		}

		[Fact]
		public void OptionsRefuseOutOfRangeEntries()
		{
			// The form's checks are the limits of its number boxes: a typed value beyond them is not taken.
			var s = FormsHost.Settings;
			FormsHost.RunModal<OptionsForm>(OpenOptions, f =>
			{
				var digits = FormsHost.Field<NumericUpDown>(f, "numImageDigits");
				digits.Focus();
				digits.Text = "42";
				Assert.Throws<ArgumentOutOfRangeException>(() => digits.Value = 42);
				var start = FormsHost.Field<NumericUpDown>(f, "numAutoNumberStart");
				start.Text = "0";
				FormsHost.Field<Button>(f, "bOK").PerformClick();
			});
			int d = (int)FormsHost.Get(s, "ImageNumberDigits");
			Assert.InRange(d, 1, 8);
			Assert.InRange((int)FormsHost.Get(s, "TextAutoNumberStart"), 1, 999);
		}

		[Fact]
		public void PreviewShowsCheckedItemsTexts()
		{
			var a = NewItem("Open the File menu", Color.Red, new Rectangle(0, 0, 40, 30));
			var b = NewItem("Skipped step", Color.Green, new Rectangle(0, 0, 40, 30));
			var c = NewItem("Press the OK button", Color.Blue, new Rectangle(0, 0, 40, 30));
			b.Checked = false;
			FormsHost.SetItems(a, b, c);

			string text = null;
			FormsHost.RunModal<PreviewForm>(
				() => FormsHost.Call(FormsHost.Main, "FilePreview", null, EventArgs.Empty),
				f =>
				{
					var rtf = FormsHost.Field<RichTextBox>(f, "rtf");
					text = rtf.Text;
					Assert.True(rtf.ReadOnly);
					f.Close();
				});

			Assert.Contains("Open the File menu", text);
			Assert.Contains("Press the OK button", text);
			Assert.DoesNotContain("Skipped step", text);
			Assert.True(text.IndexOf("Open the File menu") < text.IndexOf("Press the OK button"));
		}

		[Fact]
		public void CompositeImageDrawsEarlierItems()
		{
			var first = NewItem("first", Color.Red, new Rectangle(0, 0, 40, 40));
			var second = NewItem("second", Color.Blue, new Rectangle(20, 20, 40, 40));
			FormsHost.SetItems(first, second);

			Size before = FormsHost.Ui(() =>
			{
				using (var img = (Bitmap)second.CreateImage(Color.White, CaptureItem.RenderOptions.Default))
				{
					Assert.Equal(Color.Blue.ToArgb(), img.GetPixel(5, 5).ToArgb());
					return img.Size;
				}
			});
			Assert.Equal(new Size(40, 40), before);
			int iconBefore = FormsHost.Ui(() => second.TreeNode.ImageIndex);

			FormsHost.RunModal<CompositeForm>(
				() => FormsHost.Call(FormsHost.Main, "CompositeImage", null, EventArgs.Empty),
				f =>
				{
					FormsHost.Field<NumericUpDown>(f, "_NumItems").Value = 1;
					FormsHost.Field<Button>(f, "bOK").PerformClick();
				});

			Assert.Equal(1, second.GetCompositionItemsCount(CaptureItemCompositionFlags.Items));
			Assert.Equal(iconBefore + 1, FormsHost.Ui(() => second.TreeNode.ImageIndex));      // the composition icon
			FormsHost.Ui(() =>
			{
				using (var img = (Bitmap)second.CreateImage(Color.White, CaptureItem.RenderOptions.Default))
				{
					// The earlier item's picture is drawn under this one's: 60x60 from (0,0).
					Assert.Equal(new Size(60, 60), img.Size);
					Assert.Equal(Color.Red.ToArgb(), img.GetPixel(5, 5).ToArgb());
					Assert.Equal(Color.Blue.ToArgb(), img.GetPixel(30, 30).ToArgb());
				}
			});

			// Clear puts the image back as it was.
			FormsHost.RunModal<CompositeForm>(
				() => FormsHost.Call(FormsHost.Main, "CompositeImage", null, EventArgs.Empty),
				f =>
				{
					Assert.Equal(1m, FormsHost.Field<NumericUpDown>(f, "_NumItems").Value);
					FormsHost.Field<Button>(f, "bClear").PerformClick();
					FormsHost.Field<Button>(f, "bOK").PerformClick();
				});
			FormsHost.Ui(() =>
			{
				using (var img = (Bitmap)second.CreateImage(Color.White, CaptureItem.RenderOptions.Default))
				{
					Assert.Equal(new Size(40, 40), img.Size);
					Assert.Equal(Color.Blue.ToArgb(), img.GetPixel(5, 5).ToArgb());
				}
			});
		}

		[Fact]
		public void DeleteUnusedImagesKeepsImagesACompositionDraws()
		{
			var first = NewItem("first", Color.Red, new Rectangle(0, 0, 40, 40));
			var second = NewItem("second", Color.Blue, new Rectangle(20, 20, 40, 40));
			first.Checked = false;
			FormsHost.SetItems(first, second);
			Action composite = () => FormsHost.Call(FormsHost.Main, "CompositeImage", null, EventArgs.Empty);

			FormsHost.RunModal<CompositeForm>(composite, f =>
			{
				FormsHost.Field<NumericUpDown>(f, "_NumItems").Value = 1;
				FormsHost.Field<Button>(f, "bOK").PerformClick();
			});
			FormsHost.Ui(() => FormsHost.Main.Document.DeleteUnusedImages());
			Assert.True(first.ScreenImages.Any(), "the image the composition draws was deleted");
			FormsHost.Ui(() =>
			{
				using (var img = (Bitmap)second.CreateImage(Color.White, CaptureItem.RenderOptions.Default))
					Assert.Equal(Color.Red.ToArgb(), img.GetPixel(5, 5).ToArgb());
			});

			// Without the composition the unchecked item's image is unused and goes.
			FormsHost.RunModal<CompositeForm>(composite, f =>
			{
				FormsHost.Field<Button>(f, "bClear").PerformClick();
				FormsHost.Field<Button>(f, "bOK").PerformClick();
			});
			FormsHost.Ui(() => FormsHost.Main.Document.DeleteUnusedImages());
			Assert.False(first.ScreenImages.Any());
		}

		/// <summary>A clicked item whose text cannot be made while Fail is set, so an export of it throws.</summary>
		class FailingTextItem : CaptureMouseItem
		{
			public static bool Fail;
			public FailingTextItem() : base(CaptureItemType.MouseClick, 0, Keys.None) { }
			public override void WriteTextTo(System.IO.TextWriter output)
			{
				if (Fail) throw new InvalidOperationException("no text");
				base.WriteTextTo(output);
			}
		}

		[Fact]
		public void PreviewWhoseFirstTextFailsShowsTheErrorAndCloses()
		{
			// The first preview text is made in the form's constructor, before the form has a window.
			var item = new FailingTextItem { Checked = true };
			item.Targets.Add(new ColorImageTarget(new Rectangle(0, 0, 40, 30), Color.Red));
			FormsHost.SetItems(item);
			var messages = new List<string>();
			FormsHost.Ui(() =>
			{
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
					{
						if (!f.Visible || f is MainForm) continue;
						if (f.GetType().Name == "MessageBoxForm")
							messages.Add(FormsHost.Field<string>(f, "msgbox_text"));
						f.Close();
					}
				};
				timer.Start();
				FailingTextItem.Fail = true;
				try { FormsHost.Call(FormsHost.Main, "FilePreview", null, EventArgs.Empty); }
				finally { FailingTextItem.Fail = false; timer.Stop(); timer.Dispose(); }
			});
			Assert.Single(messages);
			Assert.StartsWith(Resources.PreviewError, messages[0]);
			Assert.DoesNotContain(FormsHost.Ui(() => Application.OpenForms.Cast<Form>().ToArray()), f => f is PreviewForm);
		}
	}
}
