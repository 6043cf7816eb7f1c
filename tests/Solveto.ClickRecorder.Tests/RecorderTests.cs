using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Solveto.ClickRecorder;
using Xunit;

namespace Solveto.ClickRecorder.Tests
{
    /// <summary>
    /// The recording pipeline end to end: Recorder hooks, window chain, accessibility chain, screen images,
    /// cursor, text, the PrintScreen capture and the delayed (WM_USER) processing. Runs on a real window shown by
    /// the test; input is sent with SendInput (XTEST) and reaches the hooks through the stand-in's input listener,
    /// which runs them on the thread that installed them while it pumps messages.
    /// </summary>
    [Collection("UI")]
    public class RecorderTests
    {
        private const int RPC_E_CANTCALLOUT_ININPUTSYNCCALL = unchecked((int)0x8001010D);
        private static readonly Color FormColor = Color.FromArgb(0, 255, 0);
        private static readonly Color ButtonColor = Color.FromArgb(255, 0, 0);

        private class TargetForm : Form
        {
            public readonly Button Button;
            public Recorder Recorder;
            public int ClickCount;

            public TargetForm()
            {
                Text = "Recorder target";
                BackColor = FormColor;
                StartPosition = FormStartPosition.Manual;
                Location = new Point(120, 100);
                ClientSize = new Size(320, 200);
                Button = new Button
                {
                    Text = "Click me",
                    BackColor = ButtonColor,
                    FlatStyle = FlatStyle.Flat,
                    Location = new Point(60, 60),
                    Size = new Size(140, 50),
                };
                Button.FlatAppearance.BorderSize = 0;
                Button.Click += (s, e) => ClickCount++;
                Controls.Add(Button);
            }

            protected override void WndProc(ref Message m)
            {
                var rec = Recorder;
                if (rec != null)
                    rec.WndProc(ref m);
                base.WndProc(ref m);
            }
        }

        /// <summary>Runs the body on its own STA thread (the UI and hook thread), rethrowing its failure.</summary>
        private static void RunOnUiThread(Action body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception ex) { error = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(90)), "UI thread timed out");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static void Pump(int milliseconds)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static bool PumpUntil(Func<bool> condition, int timeoutMilliseconds = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (DateTime.UtcNow < end)
            {
                Application.DoEvents();
                if (condition())
                    return true;
                Thread.Sleep(10);
            }
            return condition();
        }

        private static void SendMouse(Point ptScreen, params uint[] flags)
        {
            var screen = Screen.PrimaryScreen.Bounds;
            var inputs = new NativeMethods.INPUT[flags.Length];
            for (int i = 0; i < flags.Length; i++)
            {
                inputs[i].type = 0; // INPUT_MOUSE
                inputs[i].mi.dx = (int)Math.Round(ptScreen.X * 65535.0 / (screen.Width - 1));
                inputs[i].mi.dy = (int)Math.Round(ptScreen.Y * 65535.0 / (screen.Height - 1));
                inputs[i].mi.dwFlags = flags[i] | 0x8000 /* MOUSEEVENTF_ABSOLUTE */;
            }
            uint sent = NativeMethods.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(NativeMethods.INPUT)));
            Assert.Equal((uint)inputs.Length, sent);
        }

        private static void MoveTo(Point ptScreen)
        {
            SendMouse(ptScreen, 0x0001 /* MOUSEEVENTF_MOVE */);
        }

        private static void Click(Point ptScreen)
        {
            SendMouse(ptScreen, 0x0001 /* MOVE */, 0x0002 /* LEFTDOWN */, 0x0004 /* LEFTUP */);
        }

        /// <summary>Presses and releases a key with SendInput: KEYBDINPUT's wVk and dwFlags lie where the program's
        /// INPUT (declared with the mouse member only) holds dx and dy.</summary>
        private static void Key(Keys key)
        {
            var inputs = new NativeMethods.INPUT[2];
            for (int i = 0; i < 2; i++)
            {
                inputs[i].type = 1; // INPUT_KEYBOARD
                inputs[i].mi.dx = (int)key;
                inputs[i].mi.dy = i * 2; // KEYEVENTF_KEYUP for the second
            }
            Assert.Equal(2u, NativeMethods.SendInput(2, inputs, Marshal.SizeOf(typeof(NativeMethods.INPUT))));
        }

        /// <summary>Waits off the UI thread until the condition holds (at most 5 seconds).</summary>
        private static bool WaitUntil(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            while (DateTime.UtcNow < end && !condition())
                Thread.Sleep(20);
            return condition();
        }

        private static TargetForm ShowForm(Recorder rec)
        {
            var form = new TargetForm();
            form.Show();
            form.Activate();
            Pump(500);
            form.Recorder = rec;
            rec.SynchronizeHwnd = form.Handle;
            return form;
        }

        private static bool IsColor(Color expected, Color actual)
        {
            // a button under the mouse is drawn a little darker (hot-tracking)
            return Math.Abs(expected.R - actual.R) < 48 && Math.Abs(expected.G - actual.G) < 48 && Math.Abs(expected.B - actual.B) < 48;
        }

        /// <summary>An image of the item covers pt and shows the expected colour there.</summary>
        private static void AssertImageShows(CaptureTargetItem item, Point ptScreen, Color expected)
        {
            var images = item.ScreenImages.ToList();
            Assert.NotEmpty(images);
            var hits = images.Where(si => new Rectangle(si.Location, si.Bitmap.Size).Contains(ptScreen)).ToList();
            Assert.NotEmpty(hits);
            foreach (var si in hits)
            {
                var c = si.Bitmap.GetPixel(ptScreen.X - si.Location.X, ptScreen.Y - si.Location.Y);
                Assert.True(IsColor(expected, c), string.Format("pixel at {0} is {1}, expected {2}", ptScreen, c, expected));
            }
        }

        private static string TextOf(CaptureItem item)
        {
            var sw = new StringWriter();
            item.WriteTextTo(sw);
            return sw.ToString();
        }

        [Fact]
        public void ClickOnWindowIsRecordedWithImageChainAndText()
        {
            RunOnUiThread(() =>
            {
                using (var doc = new UICaptureDocument())
                using (var rec = new Recorder(doc))
                using (var form = ShowForm(rec))
                {
                    bool runningRaised = false;
                    rec.PropertyChanged += (s, e) => { if (e.PropertyName == "IsRunning") runningRaised = true; };
                    rec.Start();
                    Assert.True(rec.IsRunning);
                    Assert.True(runningRaised);

                    var ptButton = form.Button.PointToScreen(new Point(30, 25));
                    var ptForm = form.PointToScreen(new Point(15, 15));
                    Click(ptButton);
                    Assert.True(PumpUntil(() => doc.OfType<CaptureMouseItem>().Any() && form.ClickCount > 0),
                        "no item recorded or the click did not reach the button");
                    // let a delayed accessibility query (if the host asked for one) finish.
                    Pump(300);
                    rec.Stop();
                    Assert.False(rec.IsRunning);
                    Assert.Null(rec.LastException);

                    var item = doc.OfType<CaptureMouseItem>().Single();
                    Assert.Equal(CaptureItemType.MouseClick, item.CaptureType);
                    Assert.Equal(0, item.ButtonId);
                    Assert.Equal(ptButton, item.MouseLocation);

                    // window chain: button -> form -> screen -> desktop
                    var hwnds = item.Targets.OfType<HwndTargetInfo>().ToList();
                    Assert.Contains(hwnds, t => t.Hwnd == form.Button.Handle);
                    Assert.Contains(hwnds, t => t.Hwnd == form.Handle);
                    Assert.Contains(item.Targets, t => t is ScreenTargetInfo);
                    Assert.IsType<DesktopTargetInfo>(item.Targets.Last());
                    Assert.Contains(item.Targets, t => t.Name == form.Text);
                    Assert.Contains(item.Targets, t => t.Name == form.Button.Text);
                    // accessibility chain
                    Assert.Contains(item.Targets, t => t.AccessibleInfo != null && t.AccessibleInfo.Hwnd == form.Button.Handle);
                    Assert.All(item.Targets.OfType<MsaaDelayedTargetInfo>(), t => Assert.NotNull(t.AccessibleInfo));

                    // images show the window, cursor was taken
                    AssertImageShows(item, ptButton, ButtonColor);
                    AssertImageShows(item, ptForm, FormColor);
                    Assert.NotNull(item.Cursor);
                    Assert.Equal(new Point(ptButton.X - item.Cursor.Hotspot.X, ptButton.Y - item.Cursor.Hotspot.Y), item.CursorBounds.Location);
                    Assert.False(item.CursorBounds.Size.IsEmpty);

                    // text names the control
                    Assert.Contains(form.Button.Text, TextOf(item));
                }
            });
        }

        [Fact]
        public void ClickOnIgnoredWindowIsNotRecorded()
        {
            RunOnUiThread(() =>
            {
                using (var doc = new UICaptureDocument())
                using (var rec = new Recorder(doc))
                using (var form = ShowForm(rec))
                {
                    rec.AddIgnoreWindow(form.Handle);
                    rec.Start();
                    Click(form.Button.PointToScreen(new Point(30, 25)));
                    Assert.True(PumpUntil(() => form.ClickCount > 0), "the click did not reach the button");
                    Pump(300); // the hooks see the click while the thread pumps
                    rec.Stop();
                    Assert.Empty(doc);
                }
            });
        }

        [Fact]
        public void PrintScreenCapturesTheCurrentState()
        {
            RunOnUiThread(() =>
            {
                using (var doc = new UICaptureDocument())
                using (var rec = new Recorder(doc))
                using (var form = ShowForm(rec))
                {
                    var ptButton = form.Button.PointToScreen(new Point(30, 25));
                    MoveTo(ptButton);
                    Pump(200);
                    Assert.False(rec.IsRunning);

                    rec.CaptureKeyEvent();
                    Pump(200);

                    var item = doc.OfType<CaptureKeyItem>().Single();
                    Assert.Equal(Keys.Snapshot, item.Key);
                    Assert.Equal(ptButton, item.MouseLocation);
                    Assert.Contains(item.Targets, t => t.Hwnd == form.Handle);
                    Assert.Contains(item.Targets, t => t.Hwnd == form.Button.Handle);
                    Assert.IsType<DesktopTargetInfo>(item.Targets.Last());
                    AssertImageShows(item, ptButton, ButtonColor);
                    Assert.False(string.IsNullOrEmpty(TextOf(item)));
                }
            });
        }

        [Fact]
        public void DelayedAccessibilityQueryIsFinishedThroughSynchronizeHwnd()
        {
            RunOnUiThread(() =>
            {
                using (var doc = new UICaptureDocument())
                using (var rec = new Recorder(doc))
                using (var form = ShowForm(rec))
                {
                    var ptButton = form.Button.PointToScreen(new Point(30, 25));
                    MoveTo(ptButton);
                    Pump(200);
                    // the object asked for its parents up to the desktop stays the caller's
                    using (var acc = Accessible.FromPoint(ptButton))
                    {
                        unsafe { Assert.NotEmpty(acc.GetAccessibleInfoUntilHwndLim(NativeMethods.GetDesktopWindow())); }
                        Assert.False(acc.IsDisposed);
                    }
                    rec.CaptureKeyEvent();
                    var item = doc.OfType<CaptureKeyItem>().Single();

                    // what MsaaTargetInfo.InsertAccessiblesFromPoint leaves when an accessibility call made inside
                    // an input-synchronous hook answers RPC_E_CANTCALLOUT_ININPUTSYNCCALL:
                    MsaaTargetInfo.InsertDelayedFromPoint(item.Targets, ptButton);
                    var delayed = (MsaaDelayedTargetInfoFromPoint)item.Targets.First();
                    Assert.Null(delayed.AccessibleInfo);
                    Assert.True(Accessible.IsPostProcessRequired(new RequestPostProcessException("test", RPC_E_CANTCALLOUT_ININPUTSYNCCALL)));

                    rec.AddToDelayedProcess(item, new RequestPostProcessException("test", RPC_E_CANTCALLOUT_ININPUTSYNCCALL));
                    Assert.True(rec.IsDelayedProcessPending);
                    // finished from the window procedure of SynchronizeHwnd (WM_USER posted by the recorder)
                    Assert.True(PumpUntil(() => !rec.IsDelayedProcessPending && delayed.AccessibleInfo != null),
                        "delayed task was not processed");
                    Assert.Equal(form.Button.Handle, delayed.AccessibleInfo.Hwnd);
                    Assert.Equal(form.Button.Text, delayed.AccessibleInfo.Name);
                }
            });
        }

        /// <summary>
        /// Runs the body with the main window, its document and a target window shown on the main window's thread, with
        /// no capture start action and no capture sound; stops recording and restores the settings after.
        /// </summary>
        private static void WithMainWindowAndTarget(Action<MainForm, UICaptureDocument, TargetForm> body)
        {
            var main = FormsHost.Main;
            var settings = Solveto.Properties.Settings.Default;
            var startAction = settings.CaptureStartAction;
            var playSound = settings.PlaySoundOnCapture;
            TargetForm form = null;
            try
            {
                settings.CaptureStartAction = CaptureStartAction.None;
                // Xvfb has no sound card; with the capture sound on, the host then ran at full CPU and the main
                // window's later background saves (ThreadPool) never ended, so the sound is off here.
                settings.PlaySoundOnCapture = false;
                FormsHost.Ui(() => { form = new TargetForm(); form.Show(); form.Activate(); });
                Thread.Sleep(500);
                body(main, FormsHost.Ui(() => main.Document), form);
            }
            finally
            {
                FormsHost.Ui(() =>
                {
                    main.Recorder.Stop();
                    if (form != null)
                        form.Dispose();
                });
                settings.CaptureStartAction = startAction;
                settings.PlaySoundOnCapture = playSound;
            }
        }

        /// <summary>
        /// Record > Start / Stop through the main window's own recorder and commands: a click sent with SendInput (from
        /// the main window's thread, which owns the hooks) on another window becomes a new item of the main window's
        /// document; the Pause hotkey toggles recording and activating the main window stops it.
        /// </summary>
        [Fact]
        public void MainWindowRecordsAClickAndStopsByCommandHotkeyAndActivation()
        {
            var cm = Solveto.Windows.Forms.Commands.CommandManager.Default;
            WithMainWindowAndTarget((main, doc, form) =>
            {
                Func<bool> running = () => FormsHost.Ui(() => main.Recorder.IsRunning);
                Action hotKey = () => FormsHost.Ui(() => FormsHost.Call(main, "OnHotKey", main,
                    new Solveto.Windows.Forms.HotKeyEventArgs((int)Keys.Pause << 16)));
                var before = FormsHost.Ui(() => doc.ItemsRecursive().ToList());

                FormsHost.Ui(() => cm.Execute("RecordStart"));
                Assert.True(running(), "RecordStart did not start recording");
                FormsHost.Ui(() => cm["RecordStop"].OnUpdate(EventArgs.Empty));
                Assert.True(FormsHost.Ui(() => cm["RecordStop"].Enabled), "RecordStop is not enabled while recording");
                var ptButton = FormsHost.Ui(() => form.Button.PointToScreen(new Point(30, 25)));
                FormsHost.Ui(() => Click(ptButton));
                var end = DateTime.UtcNow.AddSeconds(5);
                while (DateTime.UtcNow < end && FormsHost.Ui(() => form.ClickCount == 0 || doc.ItemsRecursive().Count() == before.Count))
                    Thread.Sleep(20);
                Thread.Sleep(300);
                FormsHost.Ui(() => cm.Execute("RecordStop"));
                Assert.False(running(), "RecordStop did not stop recording");
                Assert.Null(main.Recorder.LastException);
                var item = Assert.IsType<CaptureMouseItem>(Assert.Single(FormsHost.Ui(() => doc.ItemsRecursive().Except(before).ToList())));
                Assert.Equal(ptButton, item.MouseLocation);
                Assert.Contains(form.Button.Text, FormsHost.Ui(() => TextOf(item)));

                // the Pause / Cancel hotkey toggles
                hotKey();
                Assert.True(running(), "the hotkey did not start recording");
                hotKey();
                Assert.False(running(), "the hotkey did not stop recording");

                // activating the main window stops recording. Xvfb runs no window manager, so Form.Activate never
                // makes a window active under Mono (Form.ActiveForm stays null): raise Activated as WM_ACTIVATE does.
                FormsHost.Ui(() => cm.Execute("RecordStart"));
                Assert.True(running(), "RecordStart did not start recording again");
                FormsHost.Ui(() => FormsHost.Call(main, "OnActivated", EventArgs.Empty));
                Assert.False(running(), "activating the main window did not stop recording");
            });
        }

        /// <summary>
        /// Input that the X server gets from another client than the main window's thread (XTEST sent from the test's
        /// thread): recording through the main window takes a click and Enter; Pause stops it and is not handed on as
        /// the hot key that would start it again; while stopped a click is not recorded and PrintScreen still captures
        /// through its hot key.
        /// </summary>
        [Fact]
        public void InputOfAnotherClientIsRecordedUntilPause()
        {
            WithMainWindowAndTarget((main, doc, form) =>
            {
                var before = FormsHost.Ui(() => doc.ItemsRecursive().ToList());
                Func<CaptureItem[]> added = () => FormsHost.Ui(() => doc.ItemsRecursive().Except(before).ToArray());
                var ptButton = FormsHost.Ui(() => form.Button.PointToScreen(new Point(30, 25)));
                FormsHost.Ui(() => Solveto.Windows.Forms.Commands.CommandManager.Default.Execute("RecordStart"));

                Click(ptButton);
                Key(Keys.Enter);
                Assert.True(WaitUntil(() => added().Length == 2), "the click and Enter were not recorded");
                Key(Keys.Pause);
                Assert.True(WaitUntil(() => !FormsHost.Ui(() => main.Recorder.IsRunning)), "Pause did not stop recording");
                Click(ptButton);
                Key(Keys.PrintScreen);
                Assert.True(WaitUntil(() => added().Length == 3), "PrintScreen did not capture");
                Thread.Sleep(500);
                Assert.False(FormsHost.Ui(() => main.Recorder.IsRunning), "the Pause hot key started recording again");

                var items = added();
                Assert.Equal(3, items.Length);
                Assert.Equal(ptButton, Assert.IsType<CaptureMouseItem>(items[0]).MouseLocation);
                Assert.Equal(Keys.Enter, Assert.IsType<CaptureKeyItem>(items[1]).Key);
                Assert.Equal(Keys.Snapshot, Assert.IsType<CaptureKeyItem>(items[2]).Key);
            });
        }
    }
}
