/*
 * Hosts the recorder's main window: a tree of captured items on the left, the selected item's
 * picture and hint text on the right, and menus, toolbar and hotkeys that drive recording and
 * editing. The constructor loads or creates a UICaptureDocument, and SetDocument binds it to the
 * tree view and to a single Recorder that lives as long as the form. Recorder state changes and
 * errors can come in from other threads or hook callbacks, so the form re-posts them to its own
 * thread with BeginInvoke. Commands are registered by name with the shared CommandManager, and
 * their update handlers recompute enabled and checked state from the current selection. Saving
 * runs on the thread pool while the form is disabled as busy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections.Specialized;
using Word = Microsoft.Office.Interop.Word;
using System.Threading;
using System.IO;
using Solveto;
using Solveto.Drawing;
using Solveto.Win32;
using Solveto.Windows.Forms;
using Solveto.Windows.Forms.Commands;
using Solveto.Properties;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// Only one instance is expected: the constructor asserts that Current is still unset before it
    /// stores itself there.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Set once by the constructor so other forms can reach the running main window.
        /// </summary>
        public static MainForm Current;
        private CaptureItemPictureBox ItemImage;
        private CaptureItemTreeView TreeView;
        private System.Windows.Forms.Panel ImagePanel;
        private ImageList _ToolBarImageList;
        private ImageList _TreeViewImageList;
        private TipControl Tip;
        private System.Windows.Forms.ToolStripContainer _ToolStripContainer;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.MenuStrip _MainMenu;
        private System.Windows.Forms.StatusStrip _StatusStrip;
        private System.Windows.Forms.ToolStripStatusLabel StatusBarSize;
        private System.Windows.Forms.ToolStripStatusLabel StatusBarHelpText;
        private System.Windows.Forms.ToolStripMenuItem _FileMenu;
        private System.Windows.Forms.ToolStripMenuItem _EditMenu;
        private System.Windows.Forms.ToolStripMenuItem _ViewMenu;
        private System.Windows.Forms.ToolStrip _ToolStrip;
        private System.Windows.Forms.ToolStripProgressBar _ProgressBar;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The order of steps matters here. The recorder and document must exist before
        /// LoadSettings reads Recorder.Options. The picture box must exist before LoadSettings and
        /// OnSelectedItemChanged touch ItemImage. SetDocument, reached through InitializeRecorder,
        /// tolerates ItemImage still being null for that reason.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            this.Icon = Resources.AppIcon;
            this.CreateCommands();

            // The assertion fails if a second MainForm is built while the first is still
            // registered in Current.
            Logging.Assert(Current == null, "Current");
            Current = this;

            Type t = typeof(Resources);

            this._ToolBarImageList.Images.AddStrip(Drawing.ImageHelper.LoadResourceAsBitmap(t, "Icons/Toolbar.bmp"));
            this._TreeViewImageList.Images.AddStrip(Drawing.ImageHelper.LoadResourceAsBitmap(t, "Icons/TreeView.bmp"));
            this._ToolStrip.ImageList = this._ToolBarImageList;

            // Loads a document named on the command line, or starts an empty one, and creates the
            // Recorder through SetDocument.
            this.InitializeRecorder();

            // The picture box is created in code, not in InitializeComponent, and is hosted inside
            // ImagePanel.
            this.ItemImage = new CaptureItemPictureBox();
            this.ImagePanel.Controls.Add(this.ItemImage);

            // Adds the help menu and runs the registration handler once right away, so the image
            // view reflects the current state before any StateChanged event arrives.
            this.InitializeGlueWLib();

            // Pushes the saved view and capture options into the picture box and recorder, then
            // shows whatever item SetDocument selected.
            this.LoadSettings();
            this.OnSelectedItemChanged();

            // Registering the hotkeys can show a retry dialog, so it happens after the window
            // state is otherwise complete.
            this.CreateHotKey();

            this.Tip.AddTipText(Resources.TipStart);

            // The callback writes the new window placement back into the settings object; it is
            // persisted to disk by the Save call in SaveSettings.
            WinFormsHelper.PersistStartupLocation(
                this,
                Settings.Default.MainFormWindowPlacement,
                value =>
                {
                    Settings s = Settings.Default;
                    s.MainFormWindowPlacement = value;
                });
        }

        /// <summary>
        /// Settings are saved on close rather than in Dispose, while Recorder and ItemImage are
        /// still alive for SaveSettings to read.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            this.SaveSettings();

            base.OnClosed(e);
        }

        /// <summary>
        /// Recorder is cleared before Document is set to null. Because of that, SetDocument(null)
        /// neither rebinds nor recreates a recorder, and only disposes the old document and the
        /// temporary image caches.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.Recorder != null)
                {
                    // Capture settings changed by SetupCaptureSettings in SetDocument are put back
                    // before the recorder is released.
                    Recorder.RestoreCaptureSettings();

                    this.Recorder.Dispose();
                    this.Recorder = null;
                }
                // Going through the property disposes the current document in SetDocument and
                // clears the picture box.
                this.Document = null;

                if (components != null) components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this._ToolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this._StatusStrip = new System.Windows.Forms.StatusStrip();
            this._ProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.StatusBarSize = new System.Windows.Forms.ToolStripStatusLabel();
            this.StatusBarHelpText = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.TreeView = new CaptureItemTreeView();
            this._TreeViewImageList = new System.Windows.Forms.ImageList(this.components);
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.ImagePanel = new ImagePanel();
            this.Tip = new TipControl();
            this._ToolStrip = new System.Windows.Forms.ToolStrip();
            this._MainMenu = new System.Windows.Forms.MenuStrip();
            this._FileMenu = new System.Windows.Forms.ToolStripMenuItem();
            this._EditMenu = new System.Windows.Forms.ToolStripMenuItem();
            this._ViewMenu = new System.Windows.Forms.ToolStripMenuItem();
            this._ToolBarImageList = new System.Windows.Forms.ImageList(this.components);
            this._ToolStripContainer.BottomToolStripPanel.SuspendLayout();
            this._ToolStripContainer.ContentPanel.SuspendLayout();
            this._ToolStripContainer.TopToolStripPanel.SuspendLayout();
            this._ToolStripContainer.SuspendLayout();
            this._StatusStrip.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this._MainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // _ToolStripContainer
            // 
            // 
            // _ToolStripContainer.BottomToolStripPanel
            // 
            this._ToolStripContainer.BottomToolStripPanel.Controls.Add(this._StatusStrip);
            // 
            // _ToolStripContainer.ContentPanel
            // 
            this._ToolStripContainer.ContentPanel.Controls.Add(this.splitContainer1);
            resources.ApplyResources(this._ToolStripContainer.ContentPanel, "_ToolStripContainer.ContentPanel");
            resources.ApplyResources(this._ToolStripContainer, "_ToolStripContainer");
            this._ToolStripContainer.Name = "_ToolStripContainer";
            // 
            // _ToolStripContainer.TopToolStripPanel
            // 
            this._ToolStripContainer.TopToolStripPanel.Controls.Add(this._MainMenu);
            this._ToolStripContainer.TopToolStripPanel.Controls.Add(this._ToolStrip);
            // 
            // _StatusStrip
            // 
            resources.ApplyResources(this._StatusStrip, "_StatusStrip");
            this._StatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._ProgressBar,
            this.StatusBarSize,
            this.StatusBarHelpText});
            this._StatusStrip.Name = "_StatusStrip";
            // 
            // _ProgressBar
            // 
            this._ProgressBar.Name = "_ProgressBar";
            this._ProgressBar.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            resources.ApplyResources(this._ProgressBar, "_ProgressBar");
            // 
            // StatusBarSize
            // 
            this.StatusBarSize.Name = "StatusBarSize";
            resources.ApplyResources(this.StatusBarSize, "StatusBarSize");
            // 
            // StatusBarHelpText
            // 
            this.StatusBarHelpText.Name = "StatusBarHelpText";
            resources.ApplyResources(this.StatusBarHelpText, "StatusBarHelpText");
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.TreeView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanel1);
            // 
            // TreeView
            // 
            this.TreeView.CheckBoxes = true;
            resources.ApplyResources(this.TreeView, "TreeView");
            this.TreeView.HideSelection = false;
            this.TreeView.ImageList = this._TreeViewImageList;
            this.TreeView.ItemHeight = 16;
            this.TreeView.LabelEdit = true;
            this.TreeView.Name = "TreeView";
            this.TreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.OnUpdateEditCommands);
            this.TreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
            this.TreeView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.OnUpdateEditCommands);
            // 
            // _TreeViewImageList
            // 
            this._TreeViewImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            resources.ApplyResources(this._TreeViewImageList, "_TreeViewImageList");
            this._TreeViewImageList.TransparentColor = System.Drawing.Color.Magenta;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.ImagePanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.Tip, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // ImagePanel
            // 
            resources.ApplyResources(this.ImagePanel, "ImagePanel");
            this.ImagePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ImagePanel.Name = "ImagePanel";
            // 
            // Tip
            // 
            resources.ApplyResources(this.Tip, "Tip");
            this.Tip.Name = "Tip";
            // 
            // _ToolStrip
            // 
            resources.ApplyResources(this._ToolStrip, "_ToolStrip");
            this._ToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._ToolStrip.Name = "_ToolStrip";
            // 
            // _MainMenu
            // 
            resources.ApplyResources(this._MainMenu, "_MainMenu");
            this._MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._FileMenu,
            this._EditMenu,
            this._ViewMenu});
            this._MainMenu.Name = "_MainMenu";
            // 
            // _FileMenu
            // 
            this._FileMenu.Name = "_FileMenu";
            resources.ApplyResources(this._FileMenu, "_FileMenu");
            // 
            // _EditMenu
            // 
            this._EditMenu.Name = "_EditMenu";
            resources.ApplyResources(this._EditMenu, "_EditMenu");
            // 
            // _ViewMenu
            // 
            this._ViewMenu.Name = "_ViewMenu";
            resources.ApplyResources(this._ViewMenu, "_ViewMenu");
            // 
            // _ToolBarImageList
            // 
            this._ToolBarImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            resources.ApplyResources(this._ToolBarImageList, "_ToolBarImageList");
            this._ToolBarImageList.TransparentColor = System.Drawing.Color.Magenta;
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._ToolStripContainer);
            this.MainMenuStrip = this._MainMenu;
            this.Name = "MainForm";
            this.Activated += new System.EventHandler(this.StopRecord);
            this._ToolStripContainer.BottomToolStripPanel.ResumeLayout(false);
            this._ToolStripContainer.BottomToolStripPanel.PerformLayout();
            this._ToolStripContainer.ContentPanel.ResumeLayout(false);
            this._ToolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this._ToolStripContainer.TopToolStripPanel.PerformLayout();
            this._ToolStripContainer.ResumeLayout(false);
            this._ToolStripContainer.PerformLayout();
            this._StatusStrip.ResumeLayout(false);
            this._StatusStrip.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this._MainMenu.ResumeLayout(false);
            this._MainMenu.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Assigning a document replaces and disposes the previous one, then refreshes the picture,
        /// hint text and edit commands for the new selection.
        /// </summary>
        public UICaptureDocument Document
        {
            get { return this._Document; }

            private set
            {
                this.SetDocument(value);
                this.OnSelectedItemChanged();
            }

        }

        /// <summary>
        /// Returns null until SetDocument has created the recorder.
        /// </summary>
        public CaptureOptions CaptureOptions
        {
            get
            {
                Recorder rec = this.Recorder;
                if (rec == null)
                    return null;

                return rec.Options;
            }
        }


        private UICaptureDocument _Document;

        /// <summary>
        /// Created on the first SetDocument call with a non-null document, and reused for every
        /// later document until Dispose.
        /// </summary>
        public Recorder Recorder;

        /// <summary>
        /// Attaches the product's help menu and listens for registration state changes, which
        /// re-render the current image.
        /// </summary>
        private void InitializeGlueWLib()
        {
            ProductAssembly assembly = ProductAssembly.Default;
            assembly.AddHelpMenu(this._MainMenu);

            ProductAssembly.StateChanged += this.OnRegisterationChanged;
            this.OnRegisterationChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Environment.GetCommandLineArgs puts the program path at index 0, so args[1] is the first
        /// real argument and only that one is treated as a file to open. For example, running the
        /// program with a single document path opens that document; running it with no arguments
        /// starts an empty one.
        /// </summary>
        private void InitializeRecorder()
        {
            var doc = default(UICaptureDocument);

            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                try
                {
                    // If loading fails, the error is shown and the process exits with code 1
                    // instead of falling back to an empty document.
                    doc = (UICaptureDocument)CaptureDocument.Load(args[1]);
                }
                catch (Exception e)
                {
                    this.ShowErrorText(Resources.CannotOpenFile, e);

                    Environment.Exit(1);
                }
            }

            // Reached with no arguments, and also when Load returned null.
            if (doc == null)
            {
                doc = new UICaptureDocument();
            }

            this.SetDocument(doc);

            // The accessibility library version is recorded for error reports and compared with
            // MsaaMin. An older version only produces a warning; startup continues.
            Version msaaVersion = Accessible.GetFileVersion();
            Solveto.Diagnostics.ErrorInfo.SetVersion("MSAA", msaaVersion.ToString());
            if (msaaVersion < MsaaMin)
            {
                ApplicationHelper.ShowMessage(this,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    string.Format(
                        Resources.MsaaTooOld,
                        msaaVersion.ToString(),
                        ProductAssembly.Default.Title));
            }
        }

        /// <summary>
        /// The lowest accessibility library version accepted without a warning at startup.
        /// </summary>
        public static Version MsaaMin = new Version(4, 2, 3100, 0);

        /// <summary>
        /// Every window message goes to the recorder first. An exception it throws is shown to the
        /// user and not rethrown, so base.WndProc still runs for that message.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            Recorder rec = this.Recorder;
            if (rec != null)
            {
                try
                {
                    rec.WndProc(ref m);
                }
                catch (Exception e)
                {
                    this.ShowErrorText(null, e);
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Rebinding follows a fixed order. The view is detached from the old items, the recorder
        /// is pointed at the new document (or created for it), the old document is disposed, and
        /// shared image caches are cleared. Only then is the new document bound to the tree view.
        /// Passing the same instance again does nothing, so it is not disposed by mistake.
        /// </summary>
        private void SetDocument(UICaptureDocument value)
        {
            var oldDoc = this._Document;
            if (object.ReferenceEquals(value, oldDoc))
                return;

            // The picture box and the tree selection are cleared first so neither still refers to
            // an item of the document about to be disposed.
            var image = this.ItemImage;
            if (image != null)
                image.CaptureItem = null;

            var tv = this.TreeView;
            tv.SelectedNode = null;

            this._Document = value;

            // When a recorder already exists it is only rebound. A new recorder is created only
            // when none exists and value is not null, so Dispose's SetDocument(null) creates
            // nothing.
            var rec = this.Recorder;
            if (rec != null)
            {
                rec.SetDocument(value);
            }
            else if (value != null)
            {
                rec = new Recorder(value);
                this.Recorder = rec;
                // The main window's own handle is excluded from capture, and the same handle is
                // given as SynchronizeHwnd.
                rec.AddIgnoreWindow(this.Handle);

                rec.SynchronizeHwnd = this.Handle;

                rec.PropertyChanged += this.OnRecorderPropertyChanged;

                // These capture settings are undone by RestoreCaptureSettings in Dispose.
                Recorder.SetupCaptureSettings();
            }

            // The old document is disposed only after the recorder has been moved off it.
            if (oldDoc != null)
            {
                oldDoc.Dispose();
            }

            // Temporary image storage and cached cursor images are dropped on every document
            // switch, including a switch to null.
            TempImageStorage.CloseDefaultTempImageStorage();
            CursorImage.DisposeAndClearCache();

            // Binding the tree view comes before selecting the first item so that first.TreeNode
            // belongs to this tree. An empty document leaves the selection cleared.
            if (value != null)
            {
                value.TreeView = tv;

                CaptureItem first = value.FirstOrDefault();
                if (first != null)
                    tv.SelectedNode = first.TreeNode;

                value.CollectionChanged += this.OnDocumentCollectionChanged;
            }
            this.UpdateWindowTitle();
        }

        /// <summary>
        /// Only additions that happen while recording matter here: each new capture is selected
        /// once the UI goes idle. Other collection changes are ignored.
        /// </summary>
        void OnDocumentCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    if (Recorder.IsRunning)
                    {
                        this.SelectLastItemOnIdle();
                    }
                    break;
            }
        }

        /// <summary>
        /// Exposes the shared application settings object. Every access returns Settings.Default.
        /// </summary>
        internal Settings Settings
        {
            get { return Settings.Default; }
        }

        /// <summary>
        /// Mirrors SaveSettings field for field. It asserts that the picture box and the recorder's
        /// options already exist, which is why the constructor calls it after both are created.
        /// </summary>
        public void LoadSettings()
        {
            Settings s = this.Settings;

            var image = this.ItemImage;
            Logging.Assert(image != null, "image");

            image.ShrinkToFit = s.ShrinkToFit;
            image.ShowControls = s.ShowControls;

            // The recorder's Options object is written directly, so the loaded flags take effect
            // for the next capture.
            CaptureOptions opt = this.Recorder.Options;
            Logging.Assert(opt != null, "opt");

            opt.fDrawMouseCursor = s.DrawMouseCursor;
            opt.fHilightControl = s.HilightControl;
        }

        /// <summary>
        /// Copies the live view and capture flags back into Settings and saves it, then saves the
        /// separate CaptureSettings store as well.
        /// </summary>
        public void SaveSettings()
        {
            Settings s = this.Settings;

            var image = this.ItemImage;
            Logging.Assert(image != null, "image");

            s.ShrinkToFit = image.ShrinkToFit;
            s.ShowControls = image.ShowControls;

            CaptureOptions opt = this.Recorder.Options;
            Logging.Assert(opt != null, "opt");

            s.DrawMouseCursor = opt.fDrawMouseCursor;
            s.HilightControl = opt.fHilightControl;

            s.Save();

            var captureSettings = CaptureSettings.Default;
            captureSettings.Save();
        }

        /// <summary>
        /// Gates save, preview and image copy on the registration state. GetIsRegistered receives
        /// this form as its owner window.
        /// </summary>
        public bool CheckFeature()
        {
            return ProductAssembly.Default.GetIsRegistered(this);
        }

        void OnRegisterationChanged(object sender, EventArgs e)
        {
            this.RefreshItemImage();
        }

        /// <summary>
        /// Runs right before every capture, from TryStartRecord and from the snapshot hotkey, so a
        /// changed sound setting applies without restarting.
        /// </summary>
        private void OnBeforeCapture()
        {
            var rec = this.Recorder;
            var opt = rec.Options;
            opt.CaptureSound = this.Settings.CaptureSound;
        }

        #region Items

        /// <summary>
        /// The document itself serves as the top-level item collection; this is null while no
        /// document is set.
        /// </summary>
        public CaptureItemCollection Items
        {
            get { return this.Document; }
        }

        TreeNode SelectedNode
        {
            get
            {
                var tv = this.TreeView;
                return tv.SelectedNode;
            }
        }

        /// <summary>
        /// Reads and writes the selection through the tree view, so setting it also moves the
        /// highlighted tree node.
        /// </summary>
        public CaptureItem SelectedItem
        {
            get
            {
                var tv = this.TreeView;
                return tv.SelectedCaptureItem;
            }

            set
            {
                var tv = this.TreeView;
                tv.SelectedCaptureItem = value;
            }
        }

        /// <summary>
        /// Resolves to the selected item's PrimaryChild when it has one, otherwise to the selected
        /// item; null when nothing is selected. ClearUserArea acts on this item.
        /// </summary>
        CaptureItem SelectedPrimaryChild
        {
            get
            {
                CaptureItem item = this.SelectedItem;
                if (item == null)
                    return null;

                CaptureItem p = item.PrimaryChild;
                return (p != null) ? p : item;
            }
        }

        /// <summary>
        /// Returns null for both an unset document and an empty one. The file and edit update
        /// handlers use this to decide whether the document has any items.
        /// </summary>
        CaptureItem FirstItem
        {
            get
            {
                CaptureItemCollection items = this.Items;
                if (items == null)
                    return null;

                return items.FirstOrDefault();
            }
        }

        #endregion

        /// <summary>
        /// Reached after an out-of-memory error. It disposes the item behind the last top-level
        /// tree node, not the last nested item; an empty tree is a no-op.
        /// </summary>
        private void DeleteLastItem()
        {
            int count = this.TreeView.Nodes.Count;
            if (count == 0)
                return;

            CaptureItem item = CaptureItem.ItemFromNode(this.TreeView.Nodes[count - 1]);
            item.Dispose();
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription, so several captures in a row
        /// still queue a single idle handler.
        /// </summary>
        private void SelectLastItemOnIdle()
        {
            Application.Idle -= this.OnSelectLastItemOnIdle;
            Application.Idle += this.OnSelectLastItemOnIdle;
        }

        /// <summary>
        /// Each idle pass does one unit of work and then returns. The first pass selects the last
        /// item if it is not already selected. Later passes swap out the images of the first item,
        /// in recursive order, that reports something to swap. Only when no item swaps anything
        /// does the handler unsubscribe itself. For example, with three items holding images it
        /// takes one pass to select, three to swap, and a final pass to unsubscribe.
        /// </summary>
        private void OnSelectLastItemOnIdle(object sender, EventArgs e)
        {
            var lastItem = this.Items.LastOrDefault();

            // Selecting the item raises AfterSelect, which loads its picture and hint text.
            if (!object.ReferenceEquals(lastItem, this.SelectedItem))
            {
                this.SelectedItem = lastItem;
            }
            else
            {
                // Returning after the first successful swap spreads the image release over several
                // idle events.
                foreach (var item in this.Items.ItemsRecursive())
                {
                    if (item.SwapOutImages())
                    {
                        Logging.Verbose("OnSelectLastItemOnIdle: FreeImages {0}", item);
                        return;
                    }
                }

                // Nothing was left to swap, so the loop over idle events stops here until
                // SelectLastItemOnIdle subscribes the handler again.
                Application.Idle -= this.OnSelectLastItemOnIdle;
            }
        }

        /// <summary>
        /// A null or empty resource name gives a null message, and ShowErrorText still shows the
        /// exception.
        /// </summary>
        public void ShowErrorRes(string messageResourceName, Exception e)
        {
            string msg = !string.IsNullOrEmpty(messageResourceName)
                ? Resources.ResourceManager.GetString(messageResourceName)
                : null;

            this.ShowErrorText(msg, e);
        }

        delegate void ShowErrorDelegate(string messageResourceName, Exception e);

        /// <summary>
        /// Can be called from any thread and from inside the recorder's hook callback. In both
        /// cases the call is re-posted with BeginInvoke and returns at once, so the dialog always
        /// opens later on the UI thread.
        /// </summary>
        public void ShowErrorText(string msg, Exception e)
        {
            // ShowError can be called from WndHook. Handle invoke reuqest.
            if (this.InvokeRequired || Recorder.IsInHookCallback)
            {
                Logging.Verbose("ShowError: BeginInvoke: InvokeRequired={0}, IsInHookCallback={1}", this.InvokeRequired, Recorder.IsInHookCallback);
                this.BeginInvoke(new ShowErrorDelegate(this.ShowErrorText), msg, e);
                return;
            }

            // For out-of-memory errors the message is wrapped in the OutOfMemory text and the last
            // top-level item is deleted. A failure during that deletion is only logged.
            if (e is OutOfMemoryException)
            {
                ApplicationHelper.ShowError(
                    this,
                    e,
                    string.Format(Resources.OutOfMemory, msg, e.Message));

                Logging.Fail("Deleting last item...");
                try
                {
                    this.DeleteLastItem();
                }
                catch (Exception delException)
                {
                    Logging.Fail(delException, "Error while deletion");
                }
            }
            else
            {
                ApplicationHelper.ShowError(this, e, msg);
            }
        }

        /// <summary>
        /// Like ShowErrorText, re-posts itself to the UI thread when called off-thread or from
        /// within a hook callback. Only the IsRunning property triggers any UI work.
        /// </summary>
        void OnRecorderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Logging.Verbose("OnRecorderPropertyChanged({0})", e.PropertyName);
            if (this.InvokeRequired || Recorder.IsInHookCallback)
            {
                Logging.Verbose("OnRecorderPropertyChanged: BeginInvoke: InvokeRequired={0}, IsInHookCallback={1}", this.InvokeRequired, Recorder.IsInHookCallback);
                this.BeginInvoke(new PropertyChangedEventHandler(this.OnRecorderPropertyChanged), sender, e);
                Logging.Verbose("OnRecorderPropertyChanged({0}): BeginInvoke", e.PropertyName);
                return;
            }

            switch (e.PropertyName)
            {
                case "IsRunning":
                    this.OnRecorderIsRunningChanged();
                    break;
            }
        }

        /// <summary>
        /// Looks up the message text by resource name and shows it with a single OK button.
        /// </summary>
        void ShowMessageRes(string resourceName, MessageBoxIcon icon)
        {
            string msg = Resources.ResourceManager.GetString(resourceName);
            this.ShowMessageText(msg, icon);
        }

        void ShowMessageText(string msg, MessageBoxIcon icon)
        {
            ApplicationHelper.ShowMessage(this, MessageBoxButtons.OK, icon, msg);
        }

        /// <summary>
        /// Shows the selected item in the picture box and its hint lines, joined with newlines, in
        /// the tip area; a null item or no hints clears the tip. The previously shown item has its
        /// images swapped out, but only if it is still attached and is not the same item, so
        /// re-showing the current item keeps its images. Finally the edit command states are
        /// recomputed.
        /// </summary>
        public void OnSelectedItemChanged()
        {
            CaptureItem oldImageItem = this.ItemImage.CaptureItem;

            CaptureItem item = this.SelectedItem;

            this.ItemImage.CaptureItem = item;

            if (item == null)
            {
                this.Tip.AddTipText(null);
            }
            else
            {
                List<string> a = new List<string>();
                item.GetHintText(a);
                if (a.Count > 0)
                {
                    string s = StringHelper.ToString(a, Environment.NewLine);
                    this.Tip.AddTipText(s);
                }
                else
                {
                    this.Tip.AddTipText(null);
                }
            }

            if (oldImageItem != null && oldImageItem.IsAttached && !object.ReferenceEquals(oldImageItem, item))
            {
                oldImageItem.SwapOutImages();
            }

            // Called last so the enabled and checked states reflect the new selection.
            this.OnUpdateEditCommands(this, EventArgs.Empty);
        }

        /// <summary>
        /// Assigning the current item to itself makes the picture box take the item again, for
        /// example after an options change or a registration change.
        /// </summary>
        private void RefreshItemImage()
        {
            this.ItemImage.CaptureItem = this.ItemImage.CaptureItem;
        }

        /// <summary>
        /// Setter-only. A resource name is resolved to its text, and null clears the help label.
        /// </summary>
        public string StatusHelpTextResName
        {
            set
            {
                string text = value != null
                    ? Resources.ResourceManager.GetString(value)
                    : null;
                this.StatusBarHelpText.Text = text;
            }
        }

        public string StatusHelpText
        {
            set
            {
                this.StatusBarHelpText.Text = value;
            }
        }

        /// <summary>
        /// Example: a Rectangle at (10, 20) with size 300 by 200 shows as "(10, 20) 300 x 200".
        /// </summary>
        public Rectangle StatusRectangle
        {
            set
            {
                this.StatusBarSize.Text = string.Format(
                    "({0}, {1}) {2} x {3}",
                    value.Left, value.Top, value.Width, value.Height);
            }
        }

        #region Progress / Busy

        /// <summary>
        /// Disables the whole form and shows a marquee bar plus the wait cursor while a save runs
        /// in the background. EndBusy undoes all three.
        /// </summary>
        private void BeginBusy()
        {
            this.BeginProgress();
            this.Enabled = false;
            this.UseWaitCursor = true;
        }

        /// <summary>
        /// Called from the save worker thread, so it re-posts EndBusy to the UI thread when needed.
        /// </summary>
        private void EndBusySafe()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((Action)this.EndBusy);
                return;
            }
            this.EndBusy();
        }

        /// <summary>
        /// Also refreshes the title, since a save can give the document a new Uri.
        /// </summary>
        void EndBusy()
        {
            this.Enabled = true;
            this.UseWaitCursor = false;
            this.EndProgress();
            this.UpdateWindowTitle();
        }

        void BeginProgress()
        {
            var progress = this._ProgressBar;
            progress.Style = ProgressBarStyle.Marquee;
            progress.Visible = true;
        }

        /// <summary>
        /// Progress reports come from the save worker, and each percentage is forwarded to
        /// UpdateProgress on the UI thread.
        /// </summary>
        void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<int>(this.UpdateProgress), e.ProgressPercentage);
                return;
            }

            this.UpdateProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// The first real percentage turns the marquee into a block bar. Visible controls are
        /// repainted right away, since the form is disabled while saving.
        /// </summary>
        private void UpdateProgress(int progressPercentage)
        {
            var progress = this._ProgressBar;
            progress.Value = progressPercentage;
            progress.Style = ProgressBarStyle.Blocks;

            // A hidden bar needs the whole status strip repainted to appear; a visible one only
            // needs its own control updated.
            if (!progress.Visible)
            {
                progress.Visible = true;
                this._StatusStrip.Update();
            }
            else
            {
                progress.ProgressBar.Update();
            }
        }

        void EndProgress()
        {
            var progress = this._ProgressBar;
            progress.Visible = false;
        }

        #endregion

        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            this.OnSelectedItemChanged();
        }


        private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
        }

        #region Hotkey

        /// <summary>
        /// Holds the registered global hotkeys; it is created once by CreateHotKey.
        /// </summary>
        private Solveto.Windows.Forms.HotKey HotKey;

        /// <summary>
        /// Registers each key with its array index as the id. A key that registers is set to
        /// Keys.None, so a retry only attempts the keys that failed. For example, if Snapshot
        /// fails, a retry tries only index 2, and the dialog lists only that key. The loop stops on
        /// full success or when the user picks anything other than Retry.
        /// </summary>
        private void CreateHotKey()
        {
            Logging.Assert(this.HotKey == null, "HotKey");

            this.HotKey = new Solveto.Windows.Forms.HotKey();
            this.HotKey.KeyPress += this.OnHotKey;

            // Index order is the hotkey id order: Pause, Cancel, Snapshot, then Alt+Snapshot.
            Keys[] keysRequest = new[]
            { 
                Keys.Pause,             
                Keys.Cancel,            
                Keys.Snapshot,          
                Keys.Alt | Keys.Snapshot
            };

            while (true)
            {
                Exception error = null;

                for (int i = 0; i < keysRequest.Length; i++)
                {
                    Keys k = keysRequest[i];
                    if (k != Keys.None)
                    {
                        try
                        {
                            this.HotKey.Add(i, k);
                        }
                        catch (Exception e)
                        {
                            error = e;
                            continue;
                        }

                        // Registered keys are cleared so they are neither added twice nor listed
                        // in the error message.
                        keysRequest[i] = Keys.None;
                    }
                }

                // Only the exception from the last failing key is kept and passed to the dialog.
                if (error == null)
                    break;

                // Display names of the keys that are still unregistered, separated by commas.
                string keys = StringHelper.ToString(
                    from k in keysRequest
                    where k != Keys.None
                    select TextSettings.GetKeyDisplayName(k),
                    ", ");

                string msg = string.Format(Resources.HotKeyError, keys);
                DialogResult r = ApplicationHelper.ShowMessage(
                    this,
                    MessageBoxButtons.RetryCancel,
                    MessageBoxIcon.Warning,
                    error,
                    msg);

                if (r != DialogResult.Retry)
                    break;
            }
        }

        /// <summary>
        /// Pause and Cancel toggle recording. Snapshot takes a single capture, and only while not
        /// recording, then selects it on idle. Other key values are logged and ignored.
        /// </summary>
        void OnHotKey(object sender, HotKeyEventArgs e)
        {
            Logging.Verbose(e.Keys + "/" + e.Modifiers, "MainForm.OnHotKey");
            switch (e.Keys)
            {
                case Keys.Pause:
                case Keys.Cancel:
                    Logging.Verbose((Form.ActiveForm != null) ? "ActiveForm != null" : "ActiveForm == null");
                    if (!Recorder.IsRunning)
                    {
                        // The argument is true when this form was active as the key was pressed,
                        // which sets the recorder's IgnoreNextStopKey for the session.
                        this.TryStartRecord(Form.ActiveForm == this);
                    }
                    else
                    {
                        this.StopRecord(sender, e);
                    }
                    break;
                case Keys.Snapshot:
                    if (!Recorder.IsRunning)
                    {
                        this.OnBeforeCapture();
                        this.Recorder.CaptureKeyEvent();
                        this.SelectLastItemOnIdle();
                    }
                    break;
            }
        }

        #endregion

        #region Command

        /// <summary>
        /// These names are the keys used to register commands with the CommandManager, to place
        /// them in menus and the toolbar, and to look them up in the update handlers.
        /// </summary>
        private enum CommandName
        {
            FileNew,
            FileOpen,
            FileSave,
            FileSaveAs,
            FileExport,
            FilePreview,
            Options,
            SetupWordAddin,
            Exit,
            RecordStart,
            RecordStop,
            CopyCurrentImage,
            CopyText,
            Delete,
            DeleteImage,
            DeleteAllUnusedItems,
            DeleteAllUnusedImages,
            EditText,
            RevertText,
            ClearUserArea,
            CheckAllItems,
            UncheckAllItems,
            CheckAllFirstLevelItems,
            ShowAllCursors,
            HideAllCursors,
            ToggleCursor,
            ShowAllHilights,
            HideAllHilights,
            ToggleHilight,
            MaximizeAllImages,
            HideAllImages,
            ExtendTarget,
            ShrinkTarget,
            ExtendWindow,
            ShrinkWindow,
            CompositeImage,

            View100,
            View200,
            View400,
            ToggleViewShrinkToFit,
            ToggleViewControls,
        }

        /// <summary>
        /// Every form here shares the same command registry, CommandManager.Default.
        /// </summary>
        CommandManager CommandManager
        {
            get { return CommandManager.Default; }
        }

        /// <summary>
        /// The command groups must be registered before the AddTo calls below, which look commands
        /// up by name. A "-" entry inserts a separator.
        /// </summary>
        private void CreateCommands()
        {
            CommandManager cm = this.CommandManager;
            cm.ResourceManager = Resources.ResourceManager;

            this.CreateFileCommands(cm);
            this.CreateRecordCommands(cm);
            this.CreateEditCommands(cm);
            this.CreateViewCommands(cm);

            // RecordStart and RecordStop appear both here and on the toolbar, and share one
            // command state.
            cm.AddTo(this._FileMenu,
                CommandName.FileNew,
                CommandName.FileOpen,
                CommandName.FileSave,
                CommandName.FileSaveAs,
                "-",
                CommandName.FileExport,
                "-",
                CommandName.RecordStart,
                CommandName.RecordStop,
                "-",
                CommandName.Options,
                CommandName.SetupWordAddin,
                "-",
                CommandName.Exit);

            // The batch operations go into a submenu that is then added to the Edit menu as an
            // ordinary entry.
            ToolStripMenuItem editBatchMenu = new ToolStripMenuItem(Resources.EditBatch);

            cm.AddTo(editBatchMenu,
                CommandName.CheckAllItems,
                CommandName.UncheckAllItems,
                CommandName.CheckAllFirstLevelItems,
                CommandName.ShowAllCursors,
                CommandName.HideAllCursors,
                CommandName.ShowAllHilights,
                CommandName.HideAllHilights,
                CommandName.MaximizeAllImages,
                CommandName.HideAllImages);

            cm.AddTo(this._EditMenu,
                CommandName.CopyCurrentImage,
                CommandName.CopyText,
                "-",
                CommandName.Delete,
                CommandName.DeleteImage,
                CommandName.DeleteAllUnusedItems,
                CommandName.DeleteAllUnusedImages,
                "-",
                CommandName.EditText,
                CommandName.RevertText,
                "-",
                CommandName.ToggleCursor,
                CommandName.ToggleHilight,
                CommandName.ClearUserArea,
                "-",
                editBatchMenu
                );

            cm.AddTo(this._ViewMenu,
                CommandName.ToggleViewShrinkToFit,
                CommandName.View100,
                CommandName.View200,
                CommandName.View400,
                "-",
                CommandName.ToggleViewControls
                );

            cm.AddTo(this._ToolStrip,
                CommandName.RecordStart,
                CommandName.RecordStop,
                CommandName.Options,
                "-",
                CommandName.ToggleCursor,
                CommandName.ToggleHilight,
                "-",
                CommandName.ExtendTarget,
                CommandName.ShrinkTarget,
                CommandName.ExtendWindow,
                CommandName.ShrinkWindow,
                "-",
                CommandName.CompositeImage
                );
        }

        #region File Commands

        /// <summary>
        /// Replacing the document disposes the old one without asking about unsaved changes.
        /// </summary>
        void FileNew(object sender, EventArgs e)
        {
            var doc = new UICaptureDocument();
            this.Document = doc;
        }

        /// <summary>
        /// Only an OK result opens a file. Because Document is assigned only after Load succeeds, a
        /// failed open keeps the current document.
        /// </summary>
        void FileOpen(object sender, EventArgs e)
        {
            using (var fd = new OpenFileDialog())
            {
                fd.Filter = Resources.FileDialogFilter;

                DialogResult r = fd.ShowDialog(this);
                switch (r)
                {
                    default:
                        return;
                    case DialogResult.OK:
                        try
                        {
                            this.Open(fd.FileName);
                        }
                        catch (Exception ex)
                        {
                            this.ShowErrorText(Resources.CannotOpenFile, ex);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A document that came from a local file is saved back to its path. Anything else goes to
        /// Save As, which runs its own registration check.
        /// </summary>
        void FileSave(object sender, EventArgs e)
        {
            UICaptureDocument doc = this.Document;
            Uri uri = doc.Uri;

            // 通常のファイルならば単純に上書き
            if (uri != null && uri.IsFile)
            {
                if (!this.CheckFeature())
                    return;

                this.Save(uri.LocalPath);
            }
            else
            {
                // Web ファイルか無題文書の場合は [名前を付けて保存]
                this.FileSaveAs(sender, e);
            }
        }

        /// <summary>
        /// Returns early when not registered, before any dialog is shown.
        /// </summary>
        void FileSaveAs(object sender, EventArgs e)
        {
            if (!this.CheckFeature())
                return;

            using (var fd = new SaveFileDialog())
            {
                fd.Filter = Resources.FileDialogFilter;

                DialogResult r = fd.ShowDialog(this);
                switch (r)
                {
                    default:
                        return;
                    case DialogResult.OK:
                        this.Save(fd.FileName);
                        break;
                }
            }
        }

        /// <summary>
        /// Exceptions from Load reach the caller; FileOpen catches them and reports them.
        /// </summary>
        void Open(string path)
        {
            var doc = (UICaptureDocument)CaptureDocument.Load(path);
            this.Document = doc;
        }

        /// <summary>
        /// Runs the save on a thread pool thread while the form is busy. The worker reports
        /// progress through OnProgressChanged, shows its own errors, and always ends the busy state
        /// in finally. If queueing itself throws, the busy state is ended here instead.
        /// </summary>
        void Save(string path)
        {
            this.BeginBusy();
            try
            {
                var doc = this.Document;
                // The document is captured before queueing, so the worker saves the instance that
                // was current when the command ran.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        doc.Save(path, this.OnProgressChanged);
                    }
                    catch (Exception E0)
                    {
                        this.ShowErrorText(Resources.FileSaveError, E0);
                    }
                    finally
                    {
                        // EndBusySafe is used because finally runs on the worker thread, and
                        // EndBusy touches controls.
                        this.EndBusySafe();
                    }
                });
            }
            catch (Exception E1)
            {
                this.ShowErrorText(Resources.FileSaveError, E1);
                this.EndBusy();
            }
        }

        /// <summary>
        /// The second argument is false here and true in CopyText, which opens the same form.
        /// </summary>
        void FileExport(object sender, EventArgs e)
        {
            ExportForm.ShowExportForm(this, false);
        }

        /// <summary>
        /// Preview is gated on registration, as saving is.
        /// </summary>
        void FilePreview(object sender, EventArgs e)
        {
            if (!this.CheckFeature())
                return;

            PreviewForm.ShowPreviewForm(this);
        }

        /// <summary>
        /// Only an OK result re-renders the current image with the possibly changed options.
        /// </summary>
        void DoOptions(object sender, EventArgs e)
        {
            DialogResult r = OptionsForm.ShowOptionsForm(this);
            if (r == System.Windows.Forms.DialogResult.OK)
            {
                this.RefreshItemImage();
            }
        }

        void FileExit(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// All five commands are enabled only when the document has at least one item. Open,
        /// Options, the add-in setup and Exit are not changed here.
        /// </summary>
        void OnUpdateFileCommands(object sender, EventArgs e)
        {
            bool fEnableSave = (this.FirstItem != null);
            CommandManager cm = this.CommandManager;
            cm[CommandName.FileNew].Enabled = 
            cm[CommandName.FileSave].Enabled = 
            cm[CommandName.FileSaveAs].Enabled = 
            cm[CommandName.FileExport].Enabled = 
            cm[CommandName.FilePreview].Enabled = fEnableSave;
        }

        /// <summary>
        /// OnUpdateFileCommands is this group's update handler. Commands without a shortcut
        /// argument get none.
        /// </summary>
        void CreateFileCommands(CommandManager cm)
        {
            CommandGroup group = cm.Add(updateHandler: this.OnUpdateFileCommands);
            group.Add(CommandName.FileNew, handler: this.FileNew, shortcut: Shortcut.CtrlN);
            group.Add(CommandName.FileOpen, handler: this.FileOpen, shortcut: Shortcut.CtrlO);
            group.Add(CommandName.FileSave, handler: this.FileSave, shortcut: Shortcut.CtrlS);
            group.Add(CommandName.FileSaveAs, handler: this.FileSaveAs);
            group.Add(CommandName.FileExport, handler: this.FileExport, shortcut: Shortcut.CtrlShiftS);
            group.Add(CommandName.FilePreview, handler: this.FilePreview);
            group.Add(CommandName.Options, 2, this.DoOptions);
            group.Add(CommandName.SetupWordAddin, handler: this.SetupWordAddin);
            group.Add(CommandName.Exit, handler: this.FileExit);
        }

        /// <summary>
        /// Caches the base title the first time it is needed, because this.Text is later
        /// overwritten with document titles and can no longer be read back as the plain application
        /// name.
        /// </summary>
        private string _AppTitle;
        void UpdateWindowTitle()
        {
            string appTitle = this._AppTitle;
            // The first non-empty source wins: the form's designer-set Text, then the product
            // title.
            if (string.IsNullOrEmpty(appTitle))
            {
                appTitle = this.Text;
                if (string.IsNullOrEmpty(appTitle))
                {
                    appTitle = ProductAssembly.Default.Title;
                }
                this._AppTitle = appTitle;
            }

            var doc = this.Document;
            if (doc != null)
            {
                var uri = doc.Uri;
                // A document with a Uri shows a title built from the Uri and the base title. An
                // unsaved document shows the base title alone.
                if (uri != null)
                {
                    string entityName = UriHelper.ToWindowTitle(uri, appTitle);
                    this.Text = entityName;
                    return;
                }
            }

            this.Text = appTitle;
        }

        #endregion

        #region Record Commands

        void StartRecord(object sender, EventArgs e)
        {
            TryStartRecord(false);
        }

        /// <summary>
        /// Does nothing while already recording. The window is minimized or hidden first, depending
        /// on CaptureStartAction. If setup or Start throws, the window is restored and the error is
        /// shown.
        /// </summary>
        void TryStartRecord(bool fIgnoreNextStopKey)
        {
            if (Recorder.IsRunning)
                return;

            try
            {
                var s = this.Settings;
                switch (s.CaptureStartAction)
                {
                    case CaptureStartAction.Minimize:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                    case CaptureStartAction.Hide:
                        this.Visible = false;
                        break;
                }
                var rec = this.Recorder;
                // Set before Start so the value is in place for the new session.
                rec.IgnoreNextStopKey = fIgnoreNextStopKey;
                this.OnBeforeCapture();
                rec.Start();
            }
            catch (Exception E)
            {
                if (this.WindowState == FormWindowState.Minimized)
                    this.WindowState = FormWindowState.Normal;
                if (!this.Visible)
                    this.Visible = true;
                this.ShowErrorText(Resources.StartRecordFailed, E);
            }
        }

        /// <summary>
        /// Also wired to the form's Activated event, so bringing this window to the front while
        /// recording stops the recording.
        /// </summary>
        void StopRecord(object sender, EventArgs e)
        {
            if (!Recorder.IsRunning)
                return;

            this.Recorder.Stop();
        }

        /// <summary>
        /// Runs on the UI thread after IsRunning changes. When recording has stopped, the window is
        /// brought back and any errors gathered during the session are shown. Starting a recording
        /// needs no work here.
        /// </summary>
        void OnRecorderIsRunningChanged()
        {
            var rec = this.Recorder;
            bool fRunning = Recorder.IsRunning;
            if (!fRunning)
            {
                if (this.WindowState == FormWindowState.Minimized)
                    this.WindowState = FormWindowState.Normal;

                if (!this.Visible)
                    this.Visible = true;

                Recorder.ShowQueuedErrors();

                Exception ex = rec.LastException;
                if (ex != null)
                {
                    // Cleared before it is shown so the same exception is not reported twice.
                    rec.LastException = null;

                    this.ShowErrorText(Resources.AbortRecordByError, ex);
                }
            }
        }

        /// <summary>
        /// Start is checked and disabled while recording, and Stop is enabled only while recording.
        /// </summary>
        void OnUpdateRecordStatus(object sender, EventArgs e)
        {
            bool fRunning = Recorder.IsRunning;
            var cm = this.CommandManager;
            cm[CommandName.RecordStart].Checked = fRunning;
            cm[CommandName.RecordStart].Enabled = !fRunning;
            cm[CommandName.RecordStop].Enabled = fRunning;
        }

        /// <summary>
        /// OnUpdateRecordStatus is this group's update handler.
        /// </summary>
        void CreateRecordCommands(CommandManager cm)
        {
            CommandGroup group = cm.Add(updateHandler: this.OnUpdateRecordStatus);
            group.Add(CommandName.RecordStart, 0, this.StartRecord);
            group.Add(CommandName.RecordStop, 1, this.StopRecord);
        }

        #endregion
        #region Edit Commands

        /// <summary>
        /// Renders the selected item with the background color from Settings. Nothing is copied
        /// without registration or a selection, or when no image is produced. Errors are reported
        /// instead of thrown.
        /// </summary>
        void CopyCurrentImage(object sender, EventArgs e)
        {
            try
            {
                if (!this.CheckFeature())
                    return;

                var item = this.SelectedItem;
                if (item == null)
                    return;

                Settings s = Settings.Default;
                using (var image = item.CreateImage(s.ImageBackgroundColor, CaptureItem.RenderOptions.None))
                {
                    if (image == null)
                        return;

                    Clipboard.SetImage((Image)image.Clone());    // a clipboard that keeps the object (Mono) gets its own copy
                }
            }
            catch (Exception E)
            {
                this.ShowErrorText(Resources.ClipboardCopyError, E);
            }
        }

        void CopyText(object sender, EventArgs e)
        {
            ExportForm.ShowExportForm(this, true);
        }

        /// <summary>
        /// A nested item asks for confirmation first, and only Yes or OK goes on; a top-level item
        /// is deleted at once. The neighbor is picked before Remove so the selection moves to the
        /// next sibling, or to the previous one when the item was last.
        /// </summary>
        void Delete(object sender, EventArgs e)
        {
            try
            {
                CaptureItem item = this.SelectedItem;
                if (item == null)
                    return;

                if (item.Parent != null)
                {
                    switch (MessageBox.Show(this,
                        Resources.ConfirmDeleteChildren, this.Text,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                    {
                        case DialogResult.OK:
                        case DialogResult.Yes:
                            break;
                        default:
                            return;
                    }
                }

                CaptureItem next = item.Next ?? item.Previous;
                item.Remove();                  // Select next selection
                this.SelectedItem = next;       // ここで UserText を確定

                item.Delete();                  // このタイミングで UserText の破棄
            }
            catch (Exception E)
            {
                this.ShowErrorText(Resources.ClipboardCopyError, E);
            }
        }

        /// <summary>
        /// Deletes the selected item's images, then refreshes its tree node and the picture shown.
        /// </summary>
        void DeleteImage(object sender, EventArgs e)
        {
            CaptureItem item = this.SelectedItem;
            if (item == null)
                return;

            item.DeleteImages();
            item.RefreshTreeNode();

            this.OnSelectedItemChanged();
        }

        /// <summary>
        /// Both bulk deletions act on the whole document. The selection and picture are not
        /// refreshed here.
        /// </summary>
        void DeleteAllUnusedItems(object sender, EventArgs e)
        {
            this.Document.DeleteUnusedItems();
        }

        void DeleteAllUnusedImages(object sender, EventArgs e)
        {
            this.Document.DeleteUnusedImages();
        }

        /// <summary>
        /// Starts in-place label editing. BeforeLabelEdit then updates the edit commands so
        /// EditText is disabled during the edit.
        /// </summary>
        void EditText(object sender, EventArgs e)
        {
            TreeNode node = this.TreeView.SelectedNode;
            if (node != null)
                node.BeginEdit();
        }

        /// <summary>
        /// Setting UserText to null drops the user's text for this item. The node is refreshed, and
        /// the commands are recomputed so RevertText becomes disabled.
        /// </summary>
        void RevertText(object sender, EventArgs e)
        {
            var node = this.TreeView.SelectedNode;
            CaptureItem item = CaptureItem.ItemFromNode(node);
            if (item == null)
                return;

            item.UserText = null;
            item.RefreshTreeNode();

            this.OnUpdateEditCommands(sender, e);
        }

        /// <summary>
        /// Acts on the selected item's primary child, or the item itself, and only when it has a
        /// clip.
        /// </summary>
        void ClearUserArea(object sender, EventArgs e)
        {
            CaptureItem item = this.SelectedPrimaryChild;
            if (item == null || !item.HasClip)
                return;

            item.ClearClip();
            this.OnSelectedItemChanged();
        }

        /// <summary>
        /// NextItemRecursive walks every item in the tree, including nested ones, in order.
        /// </summary>
        void CheckAllItems(object sender, EventArgs e)
        {
            for (var item = this.FirstItem; item != null; item = item.NextItemRecursive)
            {
                item.Checked = true;
            }
        }

        void UncheckAllItems(object sender, EventArgs e)
        {
            for (var item = this.FirstItem; item != null; item = item.NextItemRecursive)
            {
                item.Checked = false;
            }
        }

        /// <summary>
        /// Follows Next only, so just the top-level items are checked and their children are left
        /// as they were.
        /// </summary>
        void CheckAllLevel1Items(object sender, EventArgs e)
        {
            for (var item = this.FirstItem; item != null; item = item.Next)
            {
                item.Checked = true;
            }
        }

        /// <summary>
        /// Each bulk visual change ends with OnSelectedItemChanged, so the picture and command
        /// states update once after the loop rather than once per item.
        /// </summary>
        private void ShowAllCursors(object sender, EventArgs e)
        {
            for (var item = this.FirstItem; item != null; item = item.NextItemRecursive)
            {
                item.DrawMouseCursor = true;
            }
            this.OnSelectedItemChanged();
        }

        private void HideAllCursors(object sender, EventArgs e)
        {
            for (var item = this.FirstItem; item != null; item = item.NextItemRecursive)
            {
                item.DrawMouseCursor = false;
            }
            this.OnSelectedItemChanged();
        }

        void ShowAllHilights(object sender, EventArgs e)
        {
            for (var item = this.FirstItem; item != null; item = item.NextItemRecursive)
            {
                item.HilightControl = true;
            }
            this.OnSelectedItemChanged();
        }

        void HideAllHilights(object sender, EventArgs e)
        {
            for (var item = this.FirstItem; item != null; item = item.NextItemRecursive)
            {
                item.HilightControl = false;
            }
            this.OnSelectedItemChanged();
        }

        /// <summary>
        /// Each item first loses its clip, then ExtendControl is called over and over until it
        /// returns false, so every item is extended as far as it can go.
        /// </summary>
        void MaximizeAllImages(object sender, EventArgs e)
        {
            for (var item = this.FirstItem; item != null; item = item.NextItemRecursive)
            {
                item.ClearClip();
                while (item.ExtendControl(true, true, false)) ;
            }
            this.OnSelectedItemChanged();
        }

        /// <summary>
        /// Calls ExtendControl with its second argument false until it returns false, so every item
        /// is taken as far as it can go in that direction.
        /// </summary>
        void HideAllImages(object sender, EventArgs e)
        {
            for (var item = this.FirstItem; item != null; item = item.NextItemRecursive)
            {
                while (item.ExtendControl(true, false, false)) ;
            }
            this.OnSelectedItemChanged();
        }

        /// <summary>
        /// Flips the selected item's cursor flag; the refresh afterwards redraws the picture and
        /// updates the command's checked state.
        /// </summary>
        void ToggleCursor(object sender, EventArgs e)
        {
            CaptureItem item = this.SelectedItem;
            if (item == null)
                return;

            item.DrawMouseCursor = !item.DrawMouseCursor;
            this.OnSelectedItemChanged();
        }

        void ToggleHilight(object sender, EventArgs e)
        {
            CaptureItem item = this.SelectedItem;
            if (item == null)
                return;

            item.HilightControl = !item.HilightControl;
            this.OnSelectedItemChanged();
        }

        /// <summary>
        /// fWindow picks between the window (true) and the target (false), and fExtend between
        /// extending and shrinking. The view is refreshed only when the item reports that something
        /// changed. The third argument is false here, while OnUpdateEditCommands passes true when
        /// computing command states.
        /// </summary>
        void ExtendControl(bool fWindow, bool fExtend)
        {
            CaptureItem item = this.SelectedItem;
            if (item == null)
                return;

            if (item.ExtendControl(fWindow, fExtend, false))
            {
                this.OnSelectedItemChanged();
            }
        }

        void ExtendTarget(object sender, EventArgs e)
        {
            this.ExtendControl(false, true);
        }

        void ShrinkTarget(object sender, EventArgs e)
        {
            this.ExtendControl(false, false);
        }

        void ExtendWindow(object sender, EventArgs e)
        {
            this.ExtendControl(true, true);
        }

        void ShrinkWindow(object sender, EventArgs e)
        {
            this.ExtendControl(true, false);
        }

        void CompositeImage(object sender, EventArgs e)
        {
            CompositeForm.ShowCompositeForm(this);
        }

        /// <summary>
        /// Recomputes the edit and toolbar command states from the selection. It is called on
        /// selection changes, before and after label edits, and after RevertText. Item-specific
        /// commands need a selection; bulk commands only need the document to have any items.
        /// </summary>
        void OnUpdateEditCommands(object sender, EventArgs e)
        {
            bool fEnableValid = (this.FirstItem != null);
            var item = this.SelectedItem;
            bool fSelected = (item != null);
            bool fClipSelected = item != null && item.HasClip;
            // While a label is being edited, the copy, delete and edit commands are disabled.
            bool fLabelEditing = this.TreeView.IsLabelEditing;

            var cm = this.CommandManager;
            // Chained assignments give all four commands the same value.
            cm[CommandName.CopyCurrentImage].Enabled = 
            cm[CommandName.Delete].Enabled = 
            cm[CommandName.DeleteImage].Enabled = 
            cm[CommandName.EditText].Enabled = fSelected && !fLabelEditing;
            cm[CommandName.RevertText].Enabled = item != null && item.UserText != null;
            cm[CommandName.ClearUserArea].Enabled = fClipSelected;

            cm[CommandName.CopyText].Enabled = 
            cm[CommandName.DeleteAllUnusedItems].Enabled = 
            cm[CommandName.DeleteAllUnusedImages].Enabled = 
            cm[CommandName.CheckAllItems].Enabled = 
            cm[CommandName.UncheckAllItems].Enabled = 
            cm[CommandName.CheckAllFirstLevelItems].Enabled = 
            cm[CommandName.ShowAllCursors].Enabled = 
            cm[CommandName.HideAllCursors].Enabled = 
            cm[CommandName.ShowAllHilights].Enabled = 
            cm[CommandName.HideAllHilights].Enabled = 
            cm[CommandName.MaximizeAllImages].Enabled = 
            cm[CommandName.HideAllImages].Enabled = fEnableValid;

            cm[CommandName.ToggleCursor].Enabled = fSelected;
            cm[CommandName.ToggleCursor].Checked = (item != null && item.DrawMouseCursor);
            cm[CommandName.ToggleHilight].Enabled = fSelected;
            bool fHilight = (item != null && item.HilightControl);
            cm[CommandName.ToggleHilight].Checked = (item == null) ? false : fHilight;
            // fHilight is false when item is null, so the && keeps ExtendControl from being called
            // on a null item. Target resizing is offered only while the control highlight is on.
            cm[CommandName.ExtendTarget].Enabled = fHilight && item.ExtendControl(false, true, true);
            cm[CommandName.ShrinkTarget].Enabled = fHilight && item.ExtendControl(false, false, true);
            // Extending the window is also enabled whenever the item has a clip, even if
            // ExtendControl would report that no extension is possible.
            cm[CommandName.ExtendWindow].Enabled = item != null && (fClipSelected || item.ExtendControl(true, true, true));
            cm[CommandName.ShrinkWindow].Enabled = item != null && item.ExtendControl(true, false, true);
            cm[CommandName.CompositeImage].Enabled = fSelected;
        }

        /// <summary>
        /// This group has no update handler of its own; OnUpdateEditCommands is called directly
        /// from the selection and label-edit events instead.
        /// </summary>
        void CreateEditCommands(CommandManager cm)
        {
            CommandGroup group = cm.Add();
            group.Add(CommandName.CopyCurrentImage, handler: this.CopyCurrentImage, shortcut: Shortcut.CtrlC);
            group.Add(CommandName.CopyText, handler: this.CopyText, shortcut: Shortcut.CtrlShiftC);
            group.Add(CommandName.Delete, handler: this.Delete, shortcut: Shortcut.Del);
            group.Add(CommandName.DeleteImage, handler: this.DeleteImage);
            group.Add(CommandName.DeleteAllUnusedItems, handler: this.DeleteAllUnusedItems);
            group.Add(CommandName.DeleteAllUnusedImages, handler: this.DeleteAllUnusedImages);
            group.Add(CommandName.EditText, handler: this.EditText, shortcut: Shortcut.F2);
            group.Add(CommandName.RevertText, handler: this.RevertText);
            group.Add(CommandName.ClearUserArea, handler: this.ClearUserArea, shortcut: Shortcut.CtrlR);
            group.Add(CommandName.CheckAllItems, handler: this.CheckAllItems);
            group.Add(CommandName.UncheckAllItems, handler: this.UncheckAllItems);
            group.Add(CommandName.CheckAllFirstLevelItems, handler: this.CheckAllLevel1Items);
            group.Add(CommandName.ShowAllCursors, handler: this.ShowAllCursors);
            group.Add(CommandName.HideAllCursors, handler: this.HideAllCursors);
            group.Add(CommandName.ToggleCursor, 3, this.ToggleCursor, shortcut: Shortcut.CtrlM);
            group.Add(CommandName.ShowAllHilights, handler: this.ShowAllHilights);
            group.Add(CommandName.HideAllHilights, handler: this.HideAllHilights);
            group.Add(CommandName.ToggleHilight, 4, this.ToggleHilight, shortcut: Shortcut.CtrlH);
            group.Add(CommandName.MaximizeAllImages, handler: this.MaximizeAllImages);
            group.Add(CommandName.HideAllImages, handler: this.HideAllImages);
            group.Add(CommandName.ExtendTarget, 5, this.ExtendTarget);
            group.Add(CommandName.ShrinkTarget, 6, this.ShrinkTarget);
            group.Add(CommandName.ExtendWindow, 7, this.ExtendWindow);
            group.Add(CommandName.ShrinkWindow, 8, this.ShrinkWindow);
            group.Add(CommandName.CompositeImage, 10, this.CompositeImage);
        }
        #endregion

        #region View Commands

        /// <summary>
        /// The three view commands set a fixed scale of 1, 2 or 4 on the picture box.
        /// </summary>
        void View100(object sender, EventArgs e)
        {
            this.ItemImage.ScaleImage = 1;
        }

        void View200(object sender, EventArgs e)
        {
            this.ItemImage.ScaleImage = 2;
        }

        void View400(object sender, EventArgs e)
        {
            this.ItemImage.ScaleImage = 4;
        }

        /// <summary>
        /// Both view toggles flip a picture box flag; SaveSettings persists the flag on close.
        /// </summary>
        void ToggleViewShrinkToFit(object sender, EventArgs e)
        {
            var image = this.ItemImage;
            image.ShrinkToFit = !image.ShrinkToFit;
        }
        void ToggleViewControls(object sender, EventArgs e)
        {
            var image = this.ItemImage;
            image.ShowControls = !image.ShowControls;
        }

        /// <summary>
        /// The radio marks are set by range, so a scale other than 1, 2 or 4 still marks exactly
        /// one entry. Example: a scale of 3 satisfies neither scale &lt; 2 nor scale &gt;= 4, so
        /// only View200 is checked.
        /// </summary>
        void OnUpdateViewMenus(object sender, EventArgs e)
        {
            var cm = this.CommandManager;
            Logging.Assert(cm != null, "CommandManager");

            var image = this.ItemImage;
            Logging.Assert(image != null, "ItemImage");

            double scale = image.ScaleImage;

            cm[CommandName.View100].RadioChecked = scale < 2;
            cm[CommandName.View200].RadioChecked = scale < 4 && scale >= 2;
            cm[CommandName.View400].RadioChecked = scale >= 4;

            cm[CommandName.ToggleViewShrinkToFit].Checked = image.ShrinkToFit;
            cm[CommandName.ToggleViewControls].Checked = image.ShowControls;
        }

        /// <summary>
        /// OnUpdateViewMenus is this group's update handler.
        /// </summary>
        void CreateViewCommands(CommandManager cm)
        {
            CommandGroup group = cm.Add(updateHandler: this.OnUpdateViewMenus);
            group.Add(CommandName.View100, handler: this.View100);
            group.Add(CommandName.View200, handler: this.View200);
            group.Add(CommandName.View400, handler: this.View400);
            group.Add(CommandName.ToggleViewShrinkToFit, handler: this.ToggleViewShrinkToFit);
            group.Add(CommandName.ToggleViewControls, handler: this.ToggleViewControls);
        }
        #endregion
        #endregion

        /// <summary>
        /// Passes the template file name to WordUtil.InstallStartup, with this form as owner.
        /// </summary>
        public void SetupWordAddin(object sender, EventArgs e)
        {
            WordUtil.InstallStartup(this, "ClickRecMacros.dot");
        }

    }
}
