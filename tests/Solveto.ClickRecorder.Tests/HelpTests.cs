// Tests of the Help menu, the About form with the registration state, the trial check and the error dialog,
// run from the main window through the program's own classes (ProductAssembly, AboutForm, ErrorDialog, ApplicationHelper).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Solveto.ClickRecorder;
using Solveto.Properties;
using Solveto.Windows.Forms;
using Solveto.Windows.Forms.Commands;
using Xunit;

namespace System.Runtime.CompilerServices
{
	/// <summary>Lets the compiler emit a module initializer (the attribute is not in net48).</summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace Solveto.ClickRecorder.Tests
{
	/// <summary>
	/// The product's web address in tests: the WebRedirUrl setting points at a small server on this machine.
	/// ProductAssembly reads the setting once, so it is set when the test assembly loads, before any program code runs.
	/// </summary>
	internal static class LocalWeb
	{
		static HttpListener _Listener;

		public static int Port { get; private set; }

		public static string RedirUrl { get { return "http://127.0.0.1:" + Port + "/Redir.aspx"; } }

		/// <summary>Requests the server got: method, URL (path and query) and body.</summary>
		public static readonly ConcurrentQueue<Tuple<string, string, string>> Requests = new ConcurrentQueue<Tuple<string, string, string>>();

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void PointWebRedirUrlHere()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Settings.Default["WebRedirUrl"] = RedirUrl;
		}

		public static void EnsureStarted()
		{
			lock (Requests)
			{
				if (_Listener != null)
					return;
				_Listener = new HttpListener();
				_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
				_Listener.Start();
				_Listener.BeginGetContext(OnRequest, null);
			}
		}

		static void OnRequest(IAsyncResult ar)
		{
			HttpListenerContext context;
			try { context = _Listener.EndGetContext(ar); }
			catch (Exception) { return; }
			_Listener.BeginGetContext(OnRequest, null);
			string body;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			Requests.Enqueue(Tuple.Create(context.Request.HttpMethod, context.Request.Url.PathAndQuery, body));
			var page = Encoding.UTF8.GetBytes("<html><body><input id=\"ReceiveSuccess\" value=\"1\"/></body></html>");
			context.Response.ContentType = "text/html";
			context.Response.OutputStream.Write(page, 0, page.Length);
			context.Response.Close();
		}
	}

	/// <summary>Collects what the program logs (System.Logging) while a test runs.</summary>
	internal sealed class LogRecorder : TraceListener
	{
		readonly StringBuilder _Text = new StringBuilder();

		public LogRecorder() { global::System.Logging.AddTraceListener(this); }

		public override void Write(string message) { lock (_Text) _Text.Append(message); }

		public override void WriteLine(string message) { lock (_Text) _Text.AppendLine(message); }

		public string Text { get { lock (_Text) return _Text.ToString(); } }

		protected override void Dispose(bool disposing)
		{
			global::System.Logging.RemoveTraceListener(this);
			base.Dispose(disposing);
		}
	}

	[Collection("MainForm")]
	public class HelpTests
	{
		static MainForm Main { get { return FormsHost.Main; } }

		static ProductAssembly Product { get { return ProductAssembly.Default; } }

		/// <summary>
		/// Runs open on the main window's thread; every dialog that shows meanwhile (AboutForm, ErrorDialog, message boxes)
		/// is handed once to drive, on the UI thread, which must close it as a user would.
		/// </summary>
		static void RunWithDialogs(Action open, Action<Form> drive)
		{
			Exception error = null;
			var seen = new HashSet<Form>();
			FormsHost.Ui(() =>
			{
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
					{
						if (!f.Visible || f is MainForm || seen.Contains(f))
							continue;
						seen.Add(f);
						var form = f;
						form.BeginInvoke((MethodInvoker)(() =>
						{
							try { drive(form); }
							catch (Exception ex)
							{
								if (error == null) error = ex;
								form.Close();
							}
						}));
					}
				};
				timer.Start();
				try { open(); }
				finally { timer.Stop(); timer.Dispose(); }
			});
			if (error != null)
				throw new Exception(error.Message, error);
		}

		/// <summary>The text a message box shows (Mono's MessageBoxForm keeps it apart from the caption).</summary>
		static string MessageText(Form box)
		{
			var field = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
			return field != null ? (string)field.GetValue(box) : box.Text;
		}

		static bool IsMessageBox(Form f) { return f.GetType().Name.StartsWith("MessageBox"); }

		static ToolStripMenuItem HelpMenu()
		{
			var menu = FormsHost.Field<MenuStrip>(Main, "_MainMenu");
			return FormsHost.Ui(() => menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == Solveto.Properties.Resources.HelpMenuText));
		}

		static ToolStripItem HelpItem(string text)
		{
			var help = HelpMenu();
			return FormsHost.Ui(() => help.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == text));
		}

		static T Field<T>(object o, string name) { return FormsHost.Field<T>(o, name); }

		#region Stored state (as ProductAssembly.Save writes it and Load reads it)

		static object CallProduct(string method)
		{
			var mi = typeof(ProductAssembly).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.True(mi != null, method);
			return mi.Invoke(Product, null);
		}

		static byte[] ReadStoredState()
		{
			using (var key = (RegistryKey)CallProduct("OpenRegistryKey"))
				return (byte[])key.GetValue((string)CallProduct("GetVersionValueName"));
		}

		/// <summary>Writes the stored state and lets the product load it again, as at the next start.</summary>
		static void WriteStoredStateAndLoad(byte[] buffer)
		{
			using (var key = (RegistryKey)CallProduct("OpenRegistryKey"))
				key.SetValue((string)CallProduct("GetVersionValueName"), buffer);
			CallProduct("Load");
		}

		/// <summary>The stored state of an unregistered install first run at the given time.</summary>
		static byte[] UnregisteredState(DateTime firstRunUtc)
		{
			var formatter = new BinaryFormatter();
			using (var mst = new MemoryStream())
			{
				formatter.Serialize(mst, firstRunUtc);
				formatter.Serialize(mst, String.Empty);
				formatter.Serialize(mst, String.Empty);
				formatter.Serialize(mst, String.Empty);
				formatter.Serialize(mst, new string[0]);
				return Scrambler.ScrambleByUser(mst.ToArray());
			}
		}

		/// <summary>Runs the action with the trial run out: the stored first-run date set back beyond the trial.</summary>
		static void WithTrialExpired(Action action)
		{
			Assert.False(Product.IsRegistered);
			var original = ReadStoredState();
			Assert.NotNull(original);
			try
			{
				WriteStoredStateAndLoad(UnregisteredState(DateTime.UtcNow.AddDays(-15)));
				Assert.True(Product.IsTrialExpired);
				action();
			}
			finally
			{
				WriteStoredStateAndLoad(original);
			}
			Assert.False(Product.IsTrialExpired);
		}

		#endregion

		/// <summary>The About form's texts as the user sees them.</summary>
		static string[] AboutTexts(Form about)
		{
			return new[]
			{
				about.Text,
				Field<Label>(about, "_ProductNameLabel").Text,
				Field<Label>(about, "_CopyrightLabel").Text,
				Field<Label>(about, "_RegisterStateLabel").Text,
			};
		}

		static void CloseAbout(Form about)
		{
			Assert.IsType<AboutForm>(about);
			// "Close" with no registration choice (the first radio button) closes the form
			var container = Field<WebBrowserDialogContainer>(about, "_DialogContainer");
			Assert.True(Field<RadioButton>(about, "_NopButton").Checked);
			container.OKButton.PerformClick();
			if (about.Visible)
				about.Close();
		}

		[Fact]
		public void HelpAboutShowsTitleVersionCopyrightAndTrialDaysLeft()
		{
			Assert.False(Product.IsRegistered);
			string[] texts = null;
			RunWithDialogs(() => HelpItem(Solveto.Properties.Resources.HelpMenuItemRegister).PerformClick(), f =>
			{
				texts = AboutTexts(f);
				CloseAbout(f);
			});

			Assert.NotNull(texts);
			Assert.Contains("Click Recorder", texts[0]);
			Assert.Equal(Product.TitleLong, texts[1]);
			Assert.StartsWith("Click Recorder 3.0", texts[1]);
			Assert.Equal("Copyright © Solveto", texts[2]);
			var trial = new Regex("^" + Regex.Escape(Solveto.Properties.Resources.RegisterStateTrial).Replace(@"\{0}", @"(\d+)").Replace(@"\{1}", "14") + "$");
			var m = trial.Match(texts[3]);
			Assert.True(m.Success, texts[3]);
			Assert.InRange(int.Parse(m.Groups[1].Value), 1, 14);
		}

		[Fact]
		public void HelpWebEntriesOpenTheProductPagesAtTheRedirectorTheSettingNames()
		{
			var main = Main;
			LocalWeb.EnsureStarted();
			var entries = new[]
			{
				Tuple.Create(Solveto.Properties.Resources.HelpMenuItemHelp, "Click Recorder/Help"),
				Tuple.Create(Solveto.Properties.Resources.HelpMenuItemWeb, "Click Recorder"),
				Tuple.Create(Solveto.Properties.Resources.HelpMenuitemSupport, "Click Recorder/Support"),
			};
			using (var log = new LogRecorder())
			{
				foreach (var entry in entries)
				{
					var item = HelpItem(entry.Item1);
					FormsHost.Ui(() => item.PerformClick());
					var page = LocalWeb.RedirUrl + "?p=" + entry.Item2 + "&appver=" + typeof(MainForm).Assembly.GetName().Version;
					var request = "/Redir.aspx?p=" + entry.Item2.Replace(" ", "%20") + "&appver=";
					// A machine with a web browser fetches the page from the local server; one without (Mono under
					// Xvfb) has the program log that it could not show it.
					Assert.True(SpinWait.SpinUntil(() =>
						log.Text.Contains("Failed to show " + page) || LocalWeb.Requests.Any(r => r.Item2.StartsWith(request)),
						TimeSpan.FromSeconds(10)), page + " not opened; log: " + log.Text);
				}
			}
		}

		[Fact]
		public void WrongOfflineKeyIsRefusedWithTheFormsMessage()
		{
			Assert.False(Product.IsRegistered);
			const string mail = "user@example.com", key = "WRONG-OFFLINE-KEY";
			string refusal = null, keyPage = null;
			RunWithDialogs(() => AboutForm.ShowAboutForm(Main), f =>
			{
				if (IsMessageBox(f))
				{
					refusal = MessageText(f);
					f.Close();
					return;
				}
				var container = Field<WebBrowserDialogContainer>(f, "_DialogContainer");
				// "Register offline" shows the offline key page of this computer
				Field<RadioButton>(f, "_OfflineButton").Checked = true;
				container.OKButton.PerformClick();
				var okc = Field<OfflineKeyControl>(f, "_OfflineKeyControl");
				Assert.True(okc.Visible);
				keyPage = Field<LinkLabel>(okc, "_OfflineKeyLink").Text;
				Field<TextBox>(okc, "_MailAddress").Text = mail;
				Field<TextBox>(okc, "_ProductKey").Text = key;
				container.OKButton.PerformClick();   // refused: the message box shows and is closed above
				Assert.False(Product.IsRegistered);
				f.Close();
			});

			Assert.StartsWith(LocalWeb.RedirUrl + "?p=Click Recorder/OfflineKey&mid=", keyPage);
			Assert.NotNull(refusal);
			var expected = String.Format(Solveto.Properties.Resources.RegisterBadMacAddress, mail, "", key, "\u0001");
			Assert.StartsWith(expected.Substring(0, expected.IndexOf('\u0001')), refusal);
			var mac = ProductAssembly.GetPhysicalAddress();
			if (mac != null)
				Assert.Contains(mac, refusal);
			Assert.False(Product.IsRegistered);
		}

		/// <summary>A document saved to a file and opened in the main window; its file time is set far back.</summary>
		static string OpenSavedDocument()
		{
			var path = ModelFactory.TempPath("licence.crec");
			using (var doc = new UICaptureDocument())
			{
				doc.Add(ModelFactory.Click("Button", System.Drawing.Color.Red));
				doc.Save(path, null);
			}
			FormsHost.Ui(() => FormsHost.Call(Main, "Open", path));
			File.SetLastWriteTimeUtc(path, new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc));
			return path;
		}

		static string SaveShowingAbout()
		{
			string state = null;
			RunWithDialogs(() => CommandManager.Default.Execute("FileSave"), f =>
			{
				state = AboutTexts(f)[3];
				CloseAbout(f);
			});
			Assert.True(SpinWait.SpinUntil(() => FormsHost.Ui(() => Main.Enabled), TimeSpan.FromSeconds(60)));
			FormsHost.Ui(() => { });
			return state;
		}

		[Fact]
		public void SaveWithinTheTrialSavesAfterTheAboutForm()
		{
			var path = OpenSavedDocument();

			var state = SaveShowingAbout();

			Assert.Equal(Product.RegistrationStateText, state);
			Assert.Contains("trial days are left", state);
			Assert.True(SpinWait.SpinUntil(() => File.GetLastWriteTimeUtc(path).Year > 2001, TimeSpan.FromSeconds(30)), "not saved");
		}

		[Fact]
		public void SaveAfterTheTrialHasRunOutIsRefused()
		{
			var path = OpenSavedDocument();
			string state = null;

			WithTrialExpired(() =>
			{
				state = SaveShowingAbout();
				Thread.Sleep(1000);
				Assert.Equal(2001, File.GetLastWriteTimeUtc(path).Year);
			});

			Assert.Equal(Solveto.Properties.Resources.RegisterStateTrialExpired, state);
		}

		[Fact]
		public void ThrownErrorShowsTheErrorDialogWhichSendsTheReportToTheSettingsAddress()
		{
			var main = Main;
			LocalWeb.EnsureStarted();
			FormsHost.Ui(() => ApplicationHelper.InitializeErrorHandlers());
			const string message = "An unexpected failure for the error dialog test";
			string detail = null;
			bool sendEnabled = false;
			var boxes = new List<string>();
			bool shown = false;
			RunWithDialogs(() =>
			{
				// an error thrown in the main window's message loop
				var thrower = new Panel { Bounds = new System.Drawing.Rectangle(0, 0, 20, 20) };
				bool thrown = false;
				thrower.Paint += (s, e) =>
				{
					if (thrown) return;
					thrown = true;
					throw new InvalidOperationException(message);
				};
				Main.Controls.Add(thrower);
				thrower.BringToFront();
				thrower.Invalidate();
				var end = DateTime.UtcNow.AddSeconds(30);
				while (!shown && DateTime.UtcNow < end)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				Main.Controls.Remove(thrower);
				thrower.Dispose();
			}, f =>
			{
				if (IsMessageBox(f))
				{
					boxes.Add(MessageText(f));
					f.Close();
					return;
				}
				Assert.IsType<ErrorDialog>(f);
				shown = true;
				detail = Field<TextBox>(f, "_DetailTextBox").Text;
				var container = Field<WebBrowserDialogContainer>(f, "_DialogContainer");
				sendEnabled = container.OKButton.Enabled;
				container.OKButton.PerformClick();     // Send
				var end = DateTime.UtcNow.AddSeconds(5);
				while (LocalWeb.Requests.IsEmpty && DateTime.UtcNow < end)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				container.CancelButton.PerformClick();
				if (f.Visible)
					f.Close();
			});

			Assert.True(shown, "ErrorDialog not shown");
			Assert.Equal(message, detail);
			Assert.True(sendEnabled);
			Assert.Empty(boxes);   // no "send failed" message
			var uri = ProductAssembly.SendErrorUri;
			Assert.Equal(new Uri(LocalWeb.RedirUrl).Authority, uri.Authority);
			Assert.Equal("/Help/Error.aspx", uri.AbsolutePath);
			// A WebBrowser that renders (Windows) posts the report there; Mono's WebBrowser has no engine here.
			Tuple<string, string, string> post;
			if (LocalWeb.Requests.TryPeek(out post))
			{
				Assert.Equal("POST", post.Item1);
				Assert.StartsWith("/Help/Error.aspx", post.Item2);
				Assert.Contains(message, WebUtility.UrlDecode(post.Item3));
			}
		}
	}
}
