using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Solveto.ClickRecorder;
using Solveto.Windows.Forms;
using Solveto.Windows.Forms.Commands;
using Xunit;

namespace Solveto.ClickRecorder.Tests
{
    /// <summary>
    /// File > Export, Edit > Copy text and File > Setup Word add-in, run from the main window's own commands.
    /// The modal dialogs they open (export dialog, file and folder dialogs, message boxes, the About form of
    /// the trial check) are answered by a timer on the UI thread, as a user would answer them.
    /// </summary>
    [Collection("UI")]
    public class ExportTests
    {
        #region UI thread and main window

        /// <summary>Runs body on the UI thread while the dialog driver answers what it opens.</summary>
        static void Ui(Action body, DialogDriver driver = null, int timeoutSeconds = 60)
        {
            var main = FormsHost.Main;
            Exception error = null;
            var done = new ManualResetEvent(false);
            main.BeginInvoke(new Action(() =>
            {
                System.Windows.Forms.Timer timer = null;
                try
                {
                    if (driver != null)
                    {
                        timer = new System.Windows.Forms.Timer { Interval = 100 };
                        timer.Tick += (s, e) => driver.Tick();
                        timer.Start();
                    }
                    body();
                }
                catch (Exception ex) { error = ex; }
                finally
                {
                    if (timer != null) { timer.Stop(); timer.Dispose(); }
                    done.Set();
                }
            }));
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(timeoutSeconds)), "UI call timed out; open forms: " + OpenFormsText());
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        static string OpenFormsText()
        {
            try
            {
                return (string)FormsHost.Main.Invoke(new Func<string>(() =>
                    string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " '" + f.Text + "'"))));
            }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>The main window the tests share (FormsHost, FormsTests.cs).</summary>
        static MainForm Main
        {
            get { return FormsHost.Main; }
        }

        #endregion

        #region Document of several items

        static readonly Color[] ItemColors = { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 160, 0), Color.FromArgb(0, 0, 255) };
        static readonly Keys[] ItemKeys = { Keys.A, Keys.B, Keys.C };

        /// <summary>A new document of three checked items, each with a plain coloured image.</summary>
        static string[] _htmls;

        static string[] NewDocument()
        {
            var main = Main;
            string[] texts = null;
            Ui(() =>
            {
                CommandManager.Default.Execute("FileNew");
                for (int i = 0; i < ItemColors.Length; i++)
                {
                    var item = new CaptureKeyItem(ItemKeys[i]);
                    item.Targets.Add(new ColorImageTarget(new Rectangle(100 + 100 * i, 100, 80, 50), ItemColors[i]));
                    main.CaptureOptions.AddNewCaptureItem(item);
                    item.DrawMouseCursor = false;
                    item.HilightControl = false;
                    item.Checked = true;
                }
                texts = main.Items.ItemsRecursive().Select(i => i.Text).ToArray();
                _htmls = main.Items.ItemsRecursive().Select(i => i.TextHtml).ToArray();
            }, new DialogDriver());
            Assert.Equal(ItemColors.Length, texts.Length);
            return texts;
        }

        static void SetSettings(Action<Solveto.Properties.Settings> change)
        {
            var s = Solveto.Properties.Settings.Default;
            s.TextAutoNumber = true;
            s.TextAutoNumberStart = 1;
            s.ResizeImage = 0;
            s.ExportImageCodecName = "PNG";
            s.ImageDirectory = ImageDirectoryMethod.Windows;
            s.ImageNumberingRule = ImageNumberingRule.AutoReset;
            s.OpenAfterSave = false;
            // the templates beside the program (the test host is the process here, so they are named by path,
            // as the Options dialog's template boxes do)
            s.HtmlTemplate = Path.Combine(OutputDir, "Templates", "Normal.htm");
            s.WordTemplate = Path.Combine(OutputDir, "Templates", "Normal.doc");
            s.WordDocTemplate = "";
            s.IsImageResizeByPropertyWord = false;
            s.IsImageResizeByPropertyHtml = false;
            if (change != null)
                change(s);
        }

        static string OutputDir
        {
            get { return Path.GetDirectoryName(typeof(ExportTests).Assembly.Location); }
        }

        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "export-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static void AssertColor(Color expected, Color actual)
        {
            Assert.True(Math.Abs(expected.R - actual.R) < 8 && Math.Abs(expected.G - actual.G) < 8 && Math.Abs(expected.B - actual.B) < 8,
                "expected " + expected + " got " + actual);
        }

        static void AssertImageFile(string path, Color expected)
        {
            Assert.True(File.Exists(path), path);
            using (var bmp = new Bitmap(path))
            {
                Assert.True(bmp.Width >= 40 && bmp.Height >= 25, "size " + bmp.Size);
                AssertColor(expected, bmp.GetPixel(bmp.Width / 2, bmp.Height / 2));
            }
        }

        #endregion

        #region Dialog driver

        /// <summary>Answers the modal dialogs that open on the UI thread.</summary>
        class DialogDriver
        {
            public readonly List<string> Messages = new List<string>();
            public readonly List<string> Seen = new List<string>();
            /// <summary>What to do with the export dialog; null = Cancel.</summary>
            public Action<ExportForm> OnExportForm;
            /// <summary>Paths typed into the save dialogs, in order.</summary>
            public readonly Queue<string> SavePaths = new Queue<string>();
            /// <summary>Paths chosen in folder dialogs, in order.</summary>
            public readonly Queue<string> Folders = new Queue<string>();
            /// <summary>Answers to message boxes, in order (default OK).</summary>
            public readonly Queue<DialogResult> Answers = new Queue<DialogResult>();
            readonly HashSet<Form> _handled = new HashSet<Form>();

            public void Tick()
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (_handled.Contains(f) || !f.Visible || !f.IsHandleCreated)
                        continue;
                    string typeName = f.GetType().Name;
                    if (typeName == "MessageBoxForm")
                    {
                        _handled.Add(f);
                        string text = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                        Messages.Add(text);
                        Seen.Add("MessageBox: " + text);
                        var answer = Answers.Count > 0 ? Answers.Dequeue() : DialogResult.OK;
                        f.BeginInvoke(new Action(() => f.DialogResult = answer));
                    }
                    else if (typeName == "DialogForm")
                    {
                        var owner = f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                        if (owner is FileDialog)
                        {
                            _handled.Add(f);
                            var fd = (FileDialog)owner;
                            Seen.Add("FileDialog: " + fd.Filter);
                            if (SavePaths.Count == 0)
                            {
                                f.BeginInvoke(new Action(() => f.DialogResult = DialogResult.Cancel));
                                continue;
                            }
                            string path = SavePaths.Dequeue();
                            var combo = (ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fd);
                            var button = (Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fd);
                            f.BeginInvoke(new Action(() =>
                            {
                                combo.Text = path;
                                button.PerformClick();
                            }));
                        }
                        else if (owner is FolderBrowserDialog)
                        {
                            _handled.Add(f);
                            var fbd = (FolderBrowserDialog)owner;
                            Seen.Add("FolderBrowserDialog: " + fbd.Description);
                            if (Folders.Count == 0)
                            {
                                f.BeginInvoke(new Action(() => f.DialogResult = DialogResult.Cancel));
                                continue;
                            }
                            string path = Folders.Dequeue();
                            f.BeginInvoke(new Action(() =>
                            {
                                typeof(FolderBrowserDialog).GetField("selectedPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fbd, path);
                                f.DialogResult = DialogResult.OK;
                            }));
                        }
                    }
                    else if (f is ExportForm)
                    {
                        _handled.Add(f);
                        Seen.Add("ExportForm");
                        var ef = (ExportForm)f;
                        f.BeginInvoke(new Action(() =>
                        {
                            if (OnExportForm != null)
                                OnExportForm(ef);
                            else
                                ef.DialogResult = DialogResult.Cancel;
                        }));
                    }
                    else if (typeName == "OptionsForm")
                    {
                        // opened by the writers when their template cannot be read
                        _handled.Add(f);
                        Seen.Add("OptionsForm");
                        f.BeginInvoke(new Action(() => f.DialogResult = DialogResult.Cancel));
                    }
                    else if (typeName == "AboutForm")
                    {
                        // the trial check of CheckFeature: a fresh install is within its trial
                        _handled.Add(f);
                        Seen.Add("AboutForm");
                        f.BeginInvoke(new Action(() => f.Close()));
                    }
                }
            }
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Picks the writer by Id, the items scope ("checked" unless named), and presses Save (or Copy).</summary>
        static Action<ExportForm> Choose(string writerId, bool copy = false, string items = "chkCheckedItems")
        {
            return ef =>
            {
                var list = Field<ListBox>(ef, "lstWriters");
                var writers = Field<DocWriter.DocWriter[]>(ef, "DocWriters");
                int index = Array.FindIndex(writers, w => w.Id == writerId);
                Assert.True(index >= 0, writerId);
                list.SelectedIndex = index;
                Field<RadioButton>(ef, items).Checked = true;
                Field<CheckBox>(ef, "chkOpenAfterSave").Checked = false;
                var button = Field<Button>(ef, copy ? "bCopy" : "bOK");
                Assert.True(button.Enabled, (copy ? "Copy" : "Save") + " enabled for " + writerId);
                button.PerformClick();
                // a refused target leaves the dialog open (as for the user); the test then cancels it
                if (ef.Visible && ef.DialogResult == DialogResult.None)
                    ef.DialogResult = DialogResult.Cancel;
            };
        }

        static void RunCommand(string command, DialogDriver driver)
        {
            Ui(() => CommandManager.Default.Execute(command), driver);
        }

        #endregion

        [Fact]
        public void ExportTextWritesOneLinePerItem()
        {
            var texts = NewDocument();
            SetSettings(null);
            string dir = NewDir();
            string path = Path.Combine(dir, "steps.txt");
            var driver = new DialogDriver { OnExportForm = Choose("TextOnly") };
            driver.SavePaths.Enqueue(path);
            RunCommand("FileExport", driver);

            Assert.True(File.Exists(path), string.Join(" | ", driver.Seen));
            var lines = File.ReadAllLines(path, System.Text.Encoding.Default).Where(l => l.Length > 0).ToArray();
            Assert.Equal(texts.Length, lines.Length);
            for (int i = 0; i < texts.Length; i++)
                Assert.Equal((i + 1) + ". " + texts[i], lines[i]);
        }

        [Fact]
        public void CopyTextPutsTheItemsOnTheClipboard()
        {
            var texts = NewDocument();
            SetSettings(null);
            var driver = new DialogDriver { OnExportForm = Choose("TextOnly", copy: true) };
            RunCommand("CopyText", driver);

            string clip = null;
            Ui(() => clip = Clipboard.GetText());
            Assert.NotNull(clip);
            var lines = clip.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(texts.Select((t, i) => (i + 1) + ". " + t).ToArray(), lines);
        }

        [Fact]
        public void CopyImageOfTheSelectedItemLeavesAWholeImageOnTheClipboard()
        {
            NewDocument();
            SetSettings(null);
            Ui(() => Main.SelectedItem = Main.Items.First());
            var driver = new DialogDriver { OnExportForm = Choose("ImageOnly", copy: true, items: "chkSelectedItem") };
            RunCommand("FileExport", driver);

            // Asked for the image, Mono's clipboard serializes the object it keeps, as for another program: a disposed
            // image throws there (and ends the running program). Mono gives the program itself no image back.
            Ui(() => { Assert.True(Clipboard.ContainsImage(), string.Join(" | ", driver.Seen)); Clipboard.GetImage(); });
        }

        [Fact]
        public void ExportImagesWritesNumberedFilesWithTheItemsPixels()
        {
            NewDocument();
            SetSettings(s => { s.ImagePrefix = "shot"; s.ImageNumberDigits = 3; s.ImageExtLowerCase = true; });
            string dir = NewDir();
            var driver = new DialogDriver { OnExportForm = Choose("ImageOnly") };
            driver.Folders.Enqueue(dir);
            RunCommand("FileExport", driver);

            var files = Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            Assert.True(files.Length == ItemColors.Length, string.Join(", ", files) + " / " + string.Join(" | ", driver.Seen));
            for (int i = 0; i < files.Length; i++)
            {
                Assert.Equal("shot" + (i + 1).ToString("000") + ".png", Path.GetFileName(files[i]));
                AssertImageFile(files[i], ItemColors[i]);
            }
        }

        [Fact]
        public void ExportHtmlWritesPageWhoseImagesExist()
        {
            var texts = NewDocument();
            SetSettings(null);
            string dir = NewDir();
            string path = Path.Combine(dir, "page.htm");
            var driver = new DialogDriver { OnExportForm = Choose("Html") };
            driver.SavePaths.Enqueue(path);
            RunCommand("FileExport", driver);

            Assert.True(File.Exists(path), string.Join(" | ", driver.Seen));
            string html = File.ReadAllText(path);
            var srcs = Regex.Matches(html, "<img src=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(ItemColors.Length, srcs.Length);
            for (int i = 0; i < srcs.Length; i++)
                AssertImageFile(Path.Combine(dir, srcs[i].Replace('/', Path.DirectorySeparatorChar)), ItemColors[i]);
            foreach (var t in _htmls)
                Assert.Contains(t, html);
            Assert.DoesNotContain("{1}", html);
        }

        [Fact]
        public void ExportWordWritesDocumentThroughTheStandIn()
        {
            var texts = NewDocument();
            SetSettings(null);
            string dir = NewDir();
            string path = Path.Combine(dir, "steps.docx");
            var driver = new DialogDriver { OnExportForm = Choose("Word") };
            driver.SavePaths.Enqueue(path);
            RunCommand("FileExport", driver);

            Assert.True(File.Exists(path), string.Join(" | ", driver.Seen));
            var lines = File.ReadAllLines(path).Where(l => l.Length > 0).ToArray();
            Assert.Equal(texts.Length, lines.Length);
            for (int i = 0; i < texts.Length; i++)
            {
                Assert.StartsWith((i + 1) + ". " + texts[i] + " [picture ", lines[i]);
                var data = Regex.Match(lines[i], "data=\"([^\"]+)\"").Groups[1].Value;
                using (var bmp = new Bitmap(new MemoryStream(Convert.FromBase64String(data))))
                    AssertColor(ItemColors[i], bmp.GetPixel(bmp.Width / 2, bmp.Height / 2));
            }
        }

        [Fact]
        public void ExportWordLinkWritesLinksToImageFiles()
        {
            NewDocument();
            SetSettings(null);
            string dir = NewDir();
            string path = Path.Combine(dir, "linked.doc");
            var driver = new DialogDriver { OnExportForm = Choose("Word.Link") };
            driver.SavePaths.Enqueue(path);
            RunCommand("FileExport", driver);

            Assert.True(File.Exists(path), string.Join(" | ", driver.Seen));
            var srcs = Regex.Matches(File.ReadAllText(path), "\\[picture src=\"([^\"]+)\" link=\"true\" embedded=\"false\"")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(ItemColors.Length, srcs.Length);
            for (int i = 0; i < srcs.Length; i++)
                AssertImageFile(srcs[i], ItemColors[i]);
        }

        [Fact]
        public void ExportRefusesAnImageFolderItCannotCreateWithItsMessage()
        {
            NewDocument();
            SetSettings(null);
            string dir = NewDir();
            string path = Path.Combine(dir, "page.htm");
            // a file already holds the image folder's name ("page.files")
            File.WriteAllText(Path.Combine(dir, "page.files"), "not a folder");
            var driver = new DialogDriver { OnExportForm = Choose("Html") };
            driver.SavePaths.Enqueue(path);
            RunCommand("FileExport", driver);

            Assert.True(driver.Messages.Count == 1, string.Join(" | ", driver.Seen));
            Assert.StartsWith(Resources.CannotCreateImageFolder, driver.Messages[0]);
            Assert.False(Directory.Exists(Path.Combine(dir, "page.files")));
        }

        [Fact]
        public void SetupWordAddinInstallsThenSaysAlreadySetUp()
        {
            string startup = NewDir();
            Environment.SetEnvironmentVariable("WORD_STANDIN_STARTUP", startup);
            // the add-in is copied from beside the program: under the test host that is the host's folder
            string source = Path.Combine(Application.StartupPath, "ClickRecMacros.dot");
            bool copied = false;
            if (!File.Exists(source))
            {
                File.Copy(Path.Combine(OutputDir, "ClickRecMacros.dot"), source);
                copied = true;
            }
            try
            {
                var main = Main;
                var driver = new DialogDriver();
                driver.Answers.Enqueue(DialogResult.OK);
                RunCommand("SetupWordAddin", driver);
                string installed = Path.Combine(startup, "ClickRecMacros.dot");
                Assert.True(File.Exists(installed), string.Join(" | ", driver.Seen));
                Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(installed));
                Assert.Equal(new[] { string.Format(Resources.WordAddinSetupConfirm, "ClickRecMacros.dot"), Resources.WordAddinSetupDone }, driver.Messages);

                // the second run: already set up (Cancel keeps it)
                driver = new DialogDriver();
                driver.Answers.Enqueue(DialogResult.Cancel);
                RunCommand("SetupWordAddin", driver);
                Assert.Equal(new[] { string.Format(Resources.WordAddinAlreadySetup, "ClickRecMacros.dot") }, driver.Messages);
                Assert.True(File.Exists(installed));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WORD_STANDIN_STARTUP", null);
                if (copied)
                    File.Delete(source);
            }
        }

        [Fact]
        public void SetupWordAddinWithoutWordShowsWordNotFound()
        {
            var main = Main;
            Environment.SetEnvironmentVariable("WORD_STANDIN_VERSION", "none");
            try
            {
                var driver = new DialogDriver();
                RunCommand("SetupWordAddin", driver);
                Assert.Single(driver.Messages);
                string expectedStart = Resources.WordAddinSetupFail;
                Assert.StartsWith(expectedStart, driver.Messages[0]);
                string notFound = Resources.WordNotFound;
                Assert.Contains(notFound.Substring(0, Math.Max(1, notFound.IndexOf('{'))).Trim(), driver.Messages[0]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WORD_STANDIN_VERSION", null);
            }
        }

        [Fact]
        public void SetupWordAddinWithOldWordShowsBadVersion()
        {
            var main = Main;
            Environment.SetEnvironmentVariable("WORD_STANDIN_VERSION", "8.0");
            try
            {
                var driver = new DialogDriver();
                RunCommand("SetupWordAddin", driver);
                Assert.Single(driver.Messages);
                Assert.Contains(string.Format(Resources.WordBadVersion, "8.0"), driver.Messages[0]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WORD_STANDIN_VERSION", null);
            }
        }
    }
}
