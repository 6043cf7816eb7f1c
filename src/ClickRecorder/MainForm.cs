/*
 * Main window of the click recorder. It builds the layout, creates a Recorder over the tree view,
 * and routes menu, toolbar and global hot-key actions to recording, capture and per-item edits.
 * Construction order matters: InitializeComponent, then CreateCommands, then InitializeRecorder,
 * and only then the picture box, the registration hook and LoadSettings, because those last three
 * read Recorder.Options. Recorder events and errors can arrive off the UI thread or inside a hook
 * callback, so they are re-posted with BeginInvoke. Command enabled and checked states are pushed
 * through CommandManager.Default by the OnUpdate* handlers.
 */
using Solveto;
using Solveto.Diagnostics;
using Solveto.Properties;
using Solveto.Win32;
using Solveto.Windows.Forms;
using Solveto.Windows.Forms.Commands;
using System;
using System.Drawing;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ClickRecorder
{
	#region MainForm
	/// <summary>
	/// Only one instance may exist. The constructor asserts that the static Current is still null
	/// and then stores itself there.
	/// </summary>
	public class MainForm : Form
	{
		/// <summary>
		/// Builds the control tree while layout is suspended and applies localized resources to
		/// each control. It also wires two events: TreeView.AfterSelect goes to OnAfterSelect, and
		/// Activated goes to StopRecord, so bringing this form to the front ends a running
		/// recording.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this._StatusStrip = new System.Windows.Forms.StatusStrip();
			this.StatusBarSize = new System.Windows.Forms.ToolStripStatusLabel();
			this.StatusBarHelpText = new System.Windows.Forms.ToolStripStatusLabel();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.TreeView = new System.Windows.Forms.TreeView();
			this._TreeViewImageList = new System.Windows.Forms.ImageList(this.components);
			this.ImagePanel = new System.Windows.Forms.Panel();
			this.Tip = new ClickRecorder.TipControl();
			this._ToolStrip = new System.Windows.Forms.ToolStrip();
			this._MainMenu = new System.Windows.Forms.MenuStrip();
			this._FileMenu = new System.Windows.Forms.ToolStripMenuItem();
			this._EditMenu = new System.Windows.Forms.ToolStripMenuItem();
			this._ViewMenu = new System.Windows.Forms.ToolStripMenuItem();
			this._ToolBarImageList = new System.Windows.Forms.ImageList(this.components);
			this._ToolStripContainer = new System.Windows.Forms.ToolStripContainer();
			this._StatusStrip.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.ImagePanel.SuspendLayout();
			this._MainMenu.SuspendLayout();
			this._ToolStripContainer.BottomToolStripPanel.SuspendLayout();
			this._ToolStripContainer.ContentPanel.SuspendLayout();
			this._ToolStripContainer.TopToolStripPanel.SuspendLayout();
			this._ToolStripContainer.SuspendLayout();
			this.SuspendLayout();
			//
			// _StatusStrip
			//
			resources.ApplyResources(this._StatusStrip, "_StatusStrip");
			this._StatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusBarSize,
            this.StatusBarHelpText});
			this._StatusStrip.Name = "_StatusStrip";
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
			this.splitContainer1.Panel2.Controls.Add(this.ImagePanel);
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
			this.TreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
			//
			// _TreeViewImageList
			//
			this._TreeViewImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			resources.ApplyResources(this._TreeViewImageList, "_TreeViewImageList");
			this._TreeViewImageList.TransparentColor = System.Drawing.Color.Magenta;
			//
			// ImagePanel
			//
			resources.ApplyResources(this.ImagePanel, "ImagePanel");
			this.ImagePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.ImagePanel.Controls.Add(this.Tip);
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
			// MainForm
			//
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._ToolStripContainer);
			this.MainMenuStrip = this._MainMenu;
			this.Name = "MainForm";
			this.Activated += new System.EventHandler(this.StopRecord);
			this._StatusStrip.ResumeLayout(false);
			this._StatusStrip.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.ImagePanel.ResumeLayout(false);
			this._MainMenu.ResumeLayout(false);
			this._MainMenu.PerformLayout();
			this._ToolStripContainer.BottomToolStripPanel.ResumeLayout(false);
			this._ToolStripContainer.BottomToolStripPanel.PerformLayout();
			this._ToolStripContainer.ContentPanel.ResumeLayout(false);
			this._ToolStripContainer.TopToolStripPanel.ResumeLayout(false);
			this._ToolStripContainer.TopToolStripPanel.PerformLayout();
			this._ToolStripContainer.ResumeLayout(false);
			this._ToolStripContainer.PerformLayout();
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Owns both image lists, which are created with it, and is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.StatusStrip _StatusStrip;
		private System.Windows.Forms.ToolStripStatusLabel StatusBarSize;
		private System.Windows.Forms.ToolStripStatusLabel StatusBarHelpText;
		private System.Windows.Forms.SplitContainer splitContainer1;
		/// <summary>
		/// Shows one node per capture item. The Recorder is built on this tree, and
		/// CaptureItem.ItemFromNode maps its nodes back to items.
		/// </summary>
		private System.Windows.Forms.TreeView TreeView;
		private System.Windows.Forms.ImageList _TreeViewImageList;
		/// <summary>
		/// Hosts Tip from the designer and, once the constructor has run, the ItemImage picture
		/// box.
		/// </summary>
		private System.Windows.Forms.Panel ImagePanel;
		private System.Windows.Forms.ToolStrip _ToolStrip;
		private System.Windows.Forms.MenuStrip _MainMenu;
		private System.Windows.Forms.ToolStripMenuItem _FileMenu;
		private System.Windows.Forms.ToolStripMenuItem _EditMenu;
		private System.Windows.Forms.ToolStripMenuItem _ViewMenu;
		private System.Windows.Forms.ImageList _ToolBarImageList;
		private System.Windows.Forms.ToolStripContainer _ToolStripContainer;
		private TipControl Tip;

		#region Properties

		/// <summary>
		/// Yields null while Recorder is null, that is, before InitializeRecorder or after Dispose.
		/// WndProc relies on this to skip forwarding messages.
		/// </summary>
		public CaptureOptions CaptureOptions {
			get { return Recorder?.Options; }
		}

		#endregion

		#region Construction

		public MainForm() {
			#region Apply Resource

			// Must come before CreateCommands, because the commands are attached to the menus and
			// tool strip created here.
			InitializeComponent();
			CreateCommands();

			#endregion

			#region Image Lists

			Logging.Assert(Current == null, "Current");
			Current = this;

			// Each strip bitmap is split into the individual images of its list. The toolbar list
			// is then assigned to the tool strip.
			_ToolBarImageList.Images.AddStrip(ResourceLoader.GetImage(typeof(MainForm), "Icons/Toolbar.bmp", true));
			_TreeViewImageList.Images.AddStrip(ResourceLoader.GetImage(typeof(MainForm), "Icons/TreeView.bmp", true));
			_ToolStrip.ImageList = _ToolBarImageList;

			// Must run before ItemImage is created, because the picture box takes
			// Recorder.Options.
			InitializeRecorder();

			ItemImage = new CaptureItemPictureBox(Recorder.Options);
			ImagePanel.Controls.Add(ItemImage);

			#endregion

			// OnRegisterationChanged, called from here, dereferences Recorder.Options, and
			// LoadSettings needs ItemImage. Both therefore have to follow the two steps above.
			InitializeGlueWLib();
			LoadSettings();
			// Brings the picture box and the edit-command states in line with the still-empty
			// tree.
			OnSelectedItemChanged();

			// Hot keys are registered last. A registration failure can show a retry dialog, and by
			// then the window is otherwise complete.
			CreateHotKey();
			Tip.AddTip("TipStart");
		}

		/// <summary>
		/// Recorder is set to null after disposal, so CaptureOptions returns null and WndProc stops
		/// forwarding messages to it.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if(Recorder!=null) {
					Recorder.Dispose();
					Recorder=null;
				}
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		// Handling WndProc ////////////////////////////////////////////////////////

		protected override void WndProc(ref Message m) {
			// Every window message is offered to the capture options first. An exception from that
			// handler is shown to the user, but the message still reaches base.WndProc.
			var opt = CaptureOptions;
			if(opt!=null)
				try {
					opt.WndProc(ref m);
				} catch(Exception exc) {
					ShowError(null, exc);
				}

			base.WndProc (ref m);
		}

		// GlueWLib ////////////////////////////////////////////////////////////////

		private void InitializeGlueWLib() {
			// The handler is called once right away, so the watermark matches the current
			// registration state before any StateChanged event fires.
			var product=ProductAssembly.Default;
			product.AddHelpMenu(_MainMenu);
			ProductAssembly.StateChanged+=OnRegisterationChanged;
			OnRegisterationChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Creates the Recorder on the tree view and points its options at this form for message
		/// handling. It subscribes to property changes and records the MSAA file version for error
		/// reports.
		/// </summary>
		private void InitializeRecorder() {
			Recorder=new Recorder(TreeView);
			Recorder.Options.WndProcForm=this;
			Recorder.PropertyChanged+=OnRecorderPropertyChanged;

			var gen=TextGenerator.Current;			// make sure instance for operation system language is created

			Version fileVer=Accessible.GetFileVersion();
			ErrorInfo.SetVersion("MSAA", fileVer.ToString());

			// An older MSAA version only produces a warning naming the found version and the
			// product title; startup continues.
			if(fileVer<MsaaMin) {
				ApplicationHelper.ShowMessage(this, MessageBoxButtons.OK, MessageBoxIcon.Warning, String.Format(
					Resources.GetString("MsaaTooOld"),
					fileVer.ToString(),
					ProductAssembly.Default.Title));
			}
		}

		#endregion

		#region Settings

		/// <summary>
		/// Shortcut to the application's persisted settings object.
		/// </summary>
		internal ClickRecorder.Properties.Settings Settings {
			get { return ClickRecorder.Properties.Settings.Default; }
		}

		/// <summary>
		/// Copies persisted values into the picture box and capture options. SaveSettings mirrors
		/// these five assignments exactly, so a new setting must be added to both methods.
		/// </summary>
		public void LoadSettings() {
			ClickRecorder.Properties.Settings s=Settings;
			CaptureItemPictureBox im=ItemImage;
			Logging.Assert(im!=null, "image");

			im.ShrinkToFit				=s.ShrinkToFit;
			im.ShowControls				=s.ShowControls;

			CaptureOptions opt = this.Recorder.Options;
			Logging.Assert(opt!=null, "opt");
			
			opt.ScreenCaptureMode		=s.ScreenCaptureMode;
			opt.fDrawMouseCursor		=s.DrawMouseCursor;
			opt.fHilightControl			=s.HilightControl;
		}

		public void SaveSettings() {
			ClickRecorder.Properties.Settings s=Settings;
			CaptureItemPictureBox im=ItemImage;
			Logging.Assert(im!=null, "image");

			s.ShrinkToFit			=im.ShrinkToFit;
			s.ShowControls			=im.ShowControls;

			CaptureOptions opt = this.Recorder.Options;
			Logging.Assert(opt!=null, "opt");

			s.ScreenCaptureMode		=opt.ScreenCaptureMode;
			s.DrawMouseCursor		=opt.fDrawMouseCursor;
			s.HilightControl		=opt.fHilightControl;
			// Without Save the assigned values would not be persisted.
			s.Save();
		}

		/// <summary>
		/// Runs before Dispose, so Recorder and ItemImage still exist when SaveSettings reads them.
		/// </summary>
		protected override void OnClosed(EventArgs e) {
			SaveSettings();
			base.OnClosed (e);
		}

		#endregion

		#region Misc. //////////////////////////////////////////////////////

		/// <summary>
		/// Set once in the constructor. The constructor asserts it was null.
		/// </summary>
		public static MainForm Current;

		public Recorder Recorder;

		/// <summary>
		/// Created in the constructor after the Recorder, because it takes Recorder.Options.
		/// </summary>
		private CaptureItemPictureBox ItemImage;

		#region GlueWLib

		/// <summary>
		/// Gate used by FilePreview and CopyCurrentImage. A false result makes those commands
		/// return without acting.
		/// </summary>
		public bool CheckFeature() {
			return ProductAssembly.Default.GetIsRegistered(this);
		}

		/// <summary>
		/// Sets the watermark to null when the product is registered and to the trial watermark
		/// text otherwise. It needs Recorder to exist.
		/// </summary>
		private void OnRegisterationChanged(object sender, EventArgs e) {
			ProductAssembly prod	=ProductAssembly.Default;
			Recorder rec			=Recorder;
			CaptureOptions opt		=rec.Options;
			opt.WaterMarkText		=prod.IsRegistered? null: Resources.GetString("TrialWaterMark");
		}

		#endregion
		#region Input //////////////////////////////////////////////////////////

		// OnBeforeCapture
		// called before the capture operation if it originated from the main window
		// note: the capture operation may also originate from the hook itself
		// if the global hotkey is used

		private void OnBeforeCapture() {
			// The sound setting is copied on every capture, so a change in the options takes
			// effect at the next capture. When DWM disabling is requested and
			// EnableComposition(false) returns true, DoEvents processes pending messages before
			// the capture starts.
			Recorder rec=Recorder;
			CaptureOptions opt=rec.Options;

			ClickRecorder.Properties.Settings s=Settings;
			opt.CaptureSound		=s.CaptureSound;

			if(s.CaptureDisableDwm && Dwm.EnableComposition(false))
				Application.DoEvents();
		}
		#endregion
		#region Capture Items ///////////////////////////////////////////////

		/// <summary>
		/// Null when the tree has no selection.
		/// </summary>
		private TreeNode SelectedNode {
			get { return TreeView.SelectedNode; }
		}

		/// <summary>
		/// Callers treat a null result as "nothing selected".
		/// </summary>
		public CaptureItem SelectedItem {
			get { return CaptureItem.ItemFromNode(SelectedNode); }
		}

		// get the selected first primary children, e.g. the first
		// top level sibling of the selected item or the item itself if it has
		// no siblings on the same level

		CaptureItem SelectedPrimaryChild {
			// Example: with no selection the result is null. If the selected item has a
			// PrimaryChild, that child is returned; otherwise the selected item itself is
			// returned.
			get {
				var selected=SelectedItem;
				if(selected==null)
					return selected;
				var first=selected.PrimaryChild;
				if(first!=null)
					return first;
				return selected;
			}
		}

		/// <summary>
		/// Null on an empty tree. Otherwise it is the first root item, which is the start of every
		/// NextItem and NextItemRecursive walk below and the "have items" test in the update
		/// handlers.
		/// </summary>
		private CaptureItem FirstItem {
			get {
				if(TreeView.Nodes.Count==0)
					return null;
				return CaptureItem.ItemFromNode(TreeView.Nodes[0]);
			}
		}

		/// <summary>
		/// Returns the first root item if it is checked; otherwise it continues with that item's
		/// NextCheckedItemRecursive. On an empty tree it returns null.
		/// </summary>
		CaptureItem FirstCheckedItem {
			get {
				if(TreeView.Nodes.Count==0)
					return null;

				var item=CaptureItem.ItemFromNode(TreeView.Nodes[0]);
				if(!item.Checked)
					item=item.NextCheckedItemRecursive;

				return item;
			}
		}

		/// <summary>
		/// Disposes the last root-level item. Used as the last resort after an out-of-memory error,
		/// when no unused image could be freed.
		/// </summary>
		private void DeleteLastItem() {
			int count=TreeView.Nodes.Count;
			if(count==0)
				return;
			var item=CaptureItem.ItemFromNode(TreeView.Nodes[count-1]);
			item.Dispose();
		}

		/// <summary>
		/// When called off the UI thread or inside a recorder hook callback, the call is queued
		/// with BeginInvoke and returns at once; the dialog appears later on the UI thread. A null
		/// or empty resource name leaves the extra text null.
		/// </summary>
		public void ShowError(string messageResourceName, Exception e) {
			if(InvokeRequired || Recorder.IsInHookCallback) {
				Logging.Verbose("ShowError: BeginInvoke: InvokeRequired={0}, IsInHookCallback={1}", InvokeRequired, Recorder.IsInHookCallback);
				BeginInvoke(new ShowErrorDelegate(ShowError), messageResourceName, e);
				return;
			}

			string text=null;
			if(!String.IsNullOrEmpty(messageResourceName))
				text=Resources.GetString(messageResourceName);

			// After reporting the error, tries to free memory: first one unused image, and if none
			// was freed (result 0) the last item. Failures during this cleanup are only logged.
			if(e is OutOfMemoryException) {
				ApplicationHelper.ShowError(this, e, String.Format(Resources.GetString("OutOfMemory"), text, e.Message));

				Logging.Fail("Deleting last item...");
				try {
					int deleted=Recorder.Options.DisposeUnusedImages(1);
					if(deleted==0)
						DeleteLastItem();
				} catch(Exception exc) {
					Logging.Fail(exc, "Error while deletion");
				}
			} else {
				ApplicationHelper.ShowError(this, e, text);
			}
		}

		/// <summary>
		/// Lets ShowError re-post itself through BeginInvoke.
		/// </summary>
		delegate void ShowErrorDelegate(string messageResourceName, Exception e);

		/////////////////////////////////////////////////////////////////////////

		private void OnRecorderPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Same re-posting rule as ShowError, because the Recorder can raise this event from
			// its hook callback.
			if(InvokeRequired || Recorder.IsInHookCallback) {
				Logging.Verbose("OnRecorderPropertyChanged: BeginInvoke: InvokeRequired={0}, IsInHookCallback={1}", InvokeRequired, Recorder.IsInHookCallback);
				BeginInvoke(new System.ComponentModel.PropertyChangedEventHandler(OnRecorderPropertyChanged), sender, e);
				return;
			}

			// Only IsRunning is handled; other property names are ignored.
			switch(e.PropertyName) {
				case "IsRunning":
					bool run=Recorder.IsRunning;
					// When recording stops, the window is restored from any minimize or hide
					// applied by TryStartRecord. Queued errors are then shown. LastException is
					// cleared before it is displayed, so a later stop does not report it again.
					if(!run) {
						if(WindowState==FormWindowState.Minimized)
							WindowState=FormWindowState.Normal;
						if(!Visible)
							Visible=true;

						RecorderBase.ShowQueuedErrors();

						var rec=Recorder;
						var ex=rec.LastException;
						if(ex!=null) {
							rec.LastException=null;
							ShowError("AbortRecordByError", ex);
						}
						// NeedClickMenu wins over NeedSlowerClick. Both flags are cleared, so each
						// tip appears once per recording.
						if(rec.NeedClickMenu) {
							Tip.AddTip("TipNeedClickMenu");		// don't need to clear NeedSlowerClick here since TipNeedClickMenu will override TipNeedSlowerClick
							rec.NeedClickMenu=false;
							rec.NeedSlowerClick=false;
						} else if(rec.NeedSlowerClick) {
							Tip.AddTip("TipNeedSlowerClick");
							rec.NeedSlowerClick=false;
						}
					}
					break;
			}
		}

		private void ShowMessage(string resourceName, MessageBoxIcon icon) {
			ApplicationHelper.ShowMessage(this, MessageBoxButtons.OK, icon, Resources.GetString(resourceName));
		}
		#endregion
		#region SelectedItemProperties

		/// <summary>
		/// Call this after any change that alters how the selected item renders. It rebinds the
		/// picture box, clears the tip and recomputes every edit-command state.
		/// </summary>
		public void OnSelectedItemChanged() {
			ItemImage.CaptureItem=SelectedItem;
			Tip.AddTip(null);
			OnUpdateEditCommands(this, EventArgs.Empty);
		}

		public string StatusHelpTextName {
			// Takes a resource name, not display text. Null clears the status text.
			set { StatusBarHelpText.Text = value != null ? Resources.GetString(value) : null; }
		}

		public Rectangle StatusRectangle {
			// Example: Rectangle(10, 20, 300, 200) is shown as "(10, 20) 300 x 200".
			set { StatusBarSize.Text = string.Format("({0}, {1}) {2} x {3}", value.Left, value.Top, value.Width, value.Height); }
		}

		#endregion

		#region Event Handlers //////////////////////////////////////////

		private void OnAfterSelect(object sender, TreeViewEventArgs e) {
			OnSelectedItemChanged();
		}

		private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {

		}

		#endregion
		#region Hot key //////////////////////////////////////////////////

		private HotKey HotKey;

		/// <summary>
		/// Registers ids 0 to 3 on a single HotKey instance whose KeyPress goes to OnHotKey. The
		/// assert guards against registering twice.
		/// </summary>
		void CreateHotKey() {
			Logging.Assert(HotKey==null, "HotKey");

			HotKey=new HotKey();
			HotKey.KeyPress+=OnHotKey;

			AddHotKey(0, Keys.Pause);
			AddHotKey(1, Keys.Cancel);		// break, CTRL+Pause

			AddHotKey(2, Keys.Snapshot);
			AddHotKey(3, Keys.Snapshot|Keys.Alt);
		}

		/// <summary>
		/// Retries until Add succeeds or the user picks anything but Retry. In that case the key
		/// stays unregistered and startup continues.
		/// </summary>
		private void AddHotKey(int id, Keys key) {
			while(true) {
				try {
					HotKey.Add(id, key);
				} catch(Exception e) {
					if(ApplicationHelper.ShowMessage(this, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, e, Resources.Format("HotKeyError", key.ToString()))!=DialogResult.Retry)
						break;
					continue;
				}
				break;
			}
		}

		#endregion

		/// <summary>
		/// Pause and Cancel toggle recording. When starting, whether this form is active is passed
		/// as fIgnoreNextStopKey. Snapshot takes a single capture, and only while no recording
		/// runs.
		/// </summary>
		private void OnHotKey(object sender, HotKeyEventArgs e) {
			switch(e.Keys) {
				case Keys.Pause:
				case Keys.Cancel:
					if(!Recorder.IsRunning)
						TryStartRecord(ActiveForm==this);
					else
						StopRecord(sender, e);
					break;

				case Keys.Snapshot:
					if(!Recorder.IsRunning) {
						OnBeforeCapture();
						CaptureOptions.Capture();
					}
					break;
			}
		}
		
		#endregion
		#region Commands ///////////////////////////////////////////////////

		/// <summary>
		/// Keys for CommandManager entries. Each member is registered once in a Create*Commands
		/// method, and its state is set by the matching update handler.
		/// </summary>
		private enum CommandName {
			FileNew,
			FileExport,
			FilePreview,
			Options,
			SetupWordAddin,
			Exit,

			RecordStart,
			RecordStop,

			CopyCurrentImage,
			CopyText,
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

		// Command helpers /////////////////////////////////////////////////////

		private CommandManager CommandManager { 
			// One shared manager. Groups, menus and the toolbar all refer to the same entries.
			get { return CommandManager.Default; }
		}

		// File Menu ///////////////////////////////////////////////////////////

		void FileNew(object sender, EventArgs e) {
			// The picture box is detached before Recorder.Clear removes the items it may be
			// showing. The refresh afterwards updates the command states.
			ItemImage.CaptureItem=null;
			Recorder.Clear();
			OnSelectedItemChanged();
		}

		void FileExport(object sender, EventArgs e) {
			// Opens the same export form as CopyText, with false instead of true.
			ExportForm.ShowExportForm(this, false);
		}

		void FilePreview(object sender, EventArgs e) {
			if(!CheckFeature())
				return;

			PreviewForm.ShowPreviewForm(this);
		}

		void DoOptions(object sender, EventArgs e) {
			OptionsForm.ShowOptionsForm(this);
		}

		public void SetupWordAddin(object sender, EventArgs e) {
			// Passes the macro template name to WordUtil.InstallStartup with this form as owner.
			WordUtil.InstallStartup(this, "ClickRecMacros.dot");
		}


		void FileExit(object sender, EventArgs e) {
			Close();
		}

		void OnUpdateFileCommands(object sender, EventArgs e) {
			// New, Export and Preview are enabled only when the tree holds at least one item.
			bool have=FirstItem!=null;
			CommandManager mgr=CommandManager;
			mgr[CommandName.FileNew].Enabled = 
				mgr[CommandName.FileExport].Enabled = 
				mgr[CommandName.FilePreview].Enabled = have;
		}

		void CreateFileCommands(CommandManager cm) {
			// The second argument is -1 for every command kept off the toolbar and a distinct
			// non-negative number for each toolbar command.
			var g=cm.Add(null, OnUpdateFileCommands);
			g.Add(CommandName.FileNew,				-1,	FileNew,				null, Shortcut.CtrlN);
			g.Add(CommandName.FileExport,			-1,	FileExport,				null, Shortcut.CtrlS);
			g.Add(CommandName.FilePreview,			-1,	FilePreview,			null, Shortcut.None);
			g.Add(CommandName.Options,				 2,	DoOptions,				null, Shortcut.None);
			g.Add(CommandName.SetupWordAddin,		-1, SetupWordAddin,			null, Shortcut.None);
			g.Add(CommandName.Exit,					-1,	FileExit,				null, Shortcut.None);
		}

		// Record Menu ///////////////////////////////////////////////////////////

		void StartRecord(object sender, EventArgs e) {
			TryStartRecord(false);
		}

		/// <summary>
		/// Returns at once if a recording already runs. On any failure from the start action
		/// through Start, the window is made visible and normal again and the error is shown.
		/// </summary>
		private void TryStartRecord(bool fIgnoreNextStopKey) {
			if(Recorder.IsRunning)
				return;
			try {
				var s=Settings;
				switch(s.CaptureStartAction) {
					case CaptureStartAction.Minimize:
						WindowState=FormWindowState.Minimized;
						break;
					case CaptureStartAction.Hide:
						Visible=false;
						break;
				}

				var rec=Recorder;
				rec.IgnoreNextStopKey=fIgnoreNextStopKey;
				OnBeforeCapture();
				rec.Start();
			} catch(Exception e) {
				if(WindowState==FormWindowState.Minimized)
					WindowState=FormWindowState.Normal;
				if(!Visible)
					Visible=true;
				ShowError("StartRecordFailed", e);
			}
		}

		/// <summary>
		/// Also handles the form's Activated event and the Pause hot key. It does nothing when no
		/// recording runs.
		/// </summary>
		void StopRecord(object sender, EventArgs e) {
			if(!Recorder.IsRunning)
				return;
			Recorder.Stop();
		}

		void OnUpdateRecordStatus(object sender, EventArgs e) {
			bool running=Recorder.IsRunning;
			CommandManager mgr=CommandManager;
			// Start shows as checked while recording, and only the opposite command is enabled.
			mgr[CommandName.RecordStart].Checked = running;
			mgr[CommandName.RecordStart].Enabled = !running;
			mgr[CommandName.RecordStop].Enabled = running;
		}

		void CreateRecordCommands(CommandManager cm) {
			var g=cm.Add(null, OnUpdateRecordStatus);
			g.Add(CommandName.RecordStart,				0,	StartRecord,			null, Shortcut.None);
			g.Add(CommandName.RecordStop,				1,	StopRecord,				null, Shortcut.None);
		}

		// Edit Menu ////////////////////////////////////////////////////////

		void CopyCurrentImage(object sender, EventArgs e) {
			try {
				if(!CheckFeature())
					return;

				CaptureItem item=SelectedItem;
				if(item==null)
					return;

				// The created image is disposed after SetImage. A null image means nothing to
				// copy, and any failure is reported as a clipboard error.
				using(var image=item.CreateImage(Recorder.Options)) {
					if(image==null)
						return;

					Clipboard.SetImage(image);
				}
			} catch(Exception exc) {
				ShowError("ClipboardCopyError", exc);
			}
		}

		void CopyText(object sender, EventArgs e) {
			ExportForm.ShowExportForm(this, true);
		}

		void DeleteAllUnusedImages(object sender, EventArgs e) {
			// Unlike the out-of-memory path in ShowError, this is called without a count argument.
			Recorder.Options.DisposeUnusedImages();
		}

		void EditText(object sender, EventArgs e) {
			TreeNode node=TreeView.SelectedNode;
			// In-place label editing works because the tree has LabelEdit enabled.
			if(node!=null)
				node.BeginEdit();
		}

		void RevertText(object sender, EventArgs e) {
			TreeNode node=TreeView.SelectedNode;
			var item=CaptureItem.ItemFromNode(node);
			if(item==null)
				return;
			// Clearing UserText alone would not change the visible label; RefreshTreeNode redraws
			// it.
			item.UserText=null;
			item.RefreshTreeNode();
		}

		void ClearUserArea(object sender, EventArgs e) {
			// Acts on the primary child of the selection, not the selected item itself.
			var item=SelectedPrimaryChild;
			if(item==null || !item.HasUserArea)
				return;

			item.ClearUserArea();
			OnSelectedItemChanged();
		}

		void CheckAllItems(object sender, EventArgs e) {
			// NextItemRecursive visits items at all levels.
			for(var item=FirstItem; item!=null; item=item.NextItemRecursive)
				item.Checked=true;
		}

		void UncheckAllItems(object sender, EventArgs e) {
			for(var item=FirstItem; item!=null; item=item.NextItemRecursive)
				item.Checked=false;
		}

		void CheckAllLevel1Items(object sender, EventArgs e) {
			// NextItem stays on the top level, so child items keep their checked state.
			for(var item=FirstItem; item!=null; item=item.NextItem)
				item.Checked=true;
		}

		void ShowAllCursors(object sender, EventArgs e) {
			for(var item=FirstItem; item!=null; item=item.NextItemRecursive)
				item.DrawMouseCursor=true;
			OnSelectedItemChanged();
		}

		void HideAllCursors(object sender, EventArgs e) {
			for(var item=FirstItem; item!=null; item=item.NextItemRecursive)
				item.DrawMouseCursor=false;
			OnSelectedItemChanged();
		}

		void ShowAllHilights(object sender, EventArgs e) {
			for(var item=FirstItem; item!=null; item=item.NextItemRecursive)
				item.HilightControl=true;
			OnSelectedItemChanged();
		}

		void HideAllHilights(object sender, EventArgs e) {
			for(var item=FirstItem; item!=null; item=item.NextItemRecursive)
				item.HilightControl=false;
			OnSelectedItemChanged();
		}

		void MaximizeAllImages(object sender, EventArgs e) {
			// Clears the user area, then extends the window step by step until ExtendControl
			// returns false because no further step is possible.
			for(var item=FirstItem; item!=null; item=item.NextItemRecursive) {
				item.ClearUserArea();
				while(item.ExtendControl(true, true, false))
					{}
			}
			OnSelectedItemChanged();
		}

		void HideAllImages(object sender, EventArgs e) {
			// Shrinks each item's window until no further step is possible. User areas are left as
			// they are.
			for(var item=FirstItem; item!=null; item=item.NextItemRecursive)
				while(item.ExtendControl(true, false, false))
					{}
			OnSelectedItemChanged();
		}

		void ToggleCursor(object sender, EventArgs e) {
			CaptureItem item=SelectedItem;
			if(item==null)
				return;
			item.DrawMouseCursor=!item.DrawMouseCursor;
			OnSelectedItemChanged();
		}

		void ToggleHilight(object sender, EventArgs e) {
			CaptureItem item=SelectedItem;
			if(item==null)
				return;
			item.HilightControl=!item.HilightControl;
			OnSelectedItemChanged();
		}

		/// <summary>
		/// fWindow selects the window or the target control, and fExtend selects growing or
		/// shrinking. The view is refreshed only when ExtendControl reports a change.
		/// </summary>
		void ExtendControl(bool fWindow, bool fExtend) {
			CaptureItem item=SelectedItem;
			if(item==null)
				return;
			if(item.ExtendControl(fWindow, fExtend, false))
				OnSelectedItemChanged();
		}

		void ExtendTarget(object sender, EventArgs e) {
			ExtendControl(false, true);
		}

		void ShrinkTarget(object sender, EventArgs e) {
			ExtendControl(false, false);
		}

		/// <summary>
		/// Returns true when there is no user area to clear. Otherwise it asks; Cancel returns
		/// false, and OK clears the area, refreshes and returns true.
		/// </summary>
		private bool PromptClearUserArea() {
			CaptureItem item=SelectedItem;
			if(item==null || !item.HasUserArea)
				return true;

			var res = ApplicationHelper.ShowMessage(
				this, 
				MessageBoxButtons.OKCancel, 
				MessageBoxIcon.Question, 
				null,
				Resources.GetString("PromptClearUserArea"));

			if(res!=DialogResult.OK)
				return false;

			item.ClearUserArea();
			OnSelectedItemChanged();
			return true;
		}

		void ExtendWindow(object sender, EventArgs e) {
			if(PromptClearUserArea())
				ExtendControl(true, true);
		}

		/// <summary>
		/// If the item is drawn over the previous item, Yes turns that off instead of shrinking, No
		/// falls through to a normal shrink, and Cancel aborts.
		/// </summary>
		void ShrinkWindow(object sender, EventArgs e) {
			if(!PromptClearUserArea())
				return;

			var item=SelectedPrimaryChild;

			// if the control is drawn over the previous item, shrinking automatically 
			// has the effect of returning to the control's space or simply shrinking
			// to one pixel size

			if(item.DrawOverPrevItem) {
				var res = ApplicationHelper.ShowMessage(
					this, 
					MessageBoxButtons.YesNoCancel, 
					MessageBoxIcon.Question, 
					Resources.GetString("PromptShrinkWindow"));

				switch(res) {
					case DialogResult.Cancel:
						return;
					case DialogResult.Yes:
						item.DrawOverPrevItem=false;
						OnSelectedItemChanged();
						return;
				}
			}
			ExtendControl(true, false);
		}

		void CompositeImage(object sender, EventArgs e) {
			CompositeForm.ShowCompositeForm(this);
		}

		/// <summary>
		/// The edit group is created without an update handler, so these states change only when
		/// this runs, which happens through OnSelectedItemChanged. Here ExtendControl is called
		/// with true as its third argument, and only its returned bool is used.
		/// </summary>
		void OnUpdateEditCommands(object sender, EventArgs e) {
			bool have=FirstItem!=null;

			CaptureItem item=SelectedItem;
			bool selected=item!=null;
			bool user=item!=null && item.HasUserArea;

			CommandManager mgr=CommandManager;
			mgr[CommandName.CopyCurrentImage].Enabled =
				mgr[CommandName.EditText].Enabled =
				selected;

			mgr[CommandName.RevertText].Enabled = item!=null && item.UserText!=null;
			mgr[CommandName.ClearUserArea].Enabled = user;

			mgr[CommandName.CopyText].Enabled = 
				mgr[CommandName.DeleteAllUnusedImages].Enabled = 
				mgr[CommandName.CheckAllItems].Enabled = 
				mgr[CommandName.UncheckAllItems].Enabled = 
				mgr[CommandName.CheckAllFirstLevelItems].Enabled = 
				mgr[CommandName.ShowAllCursors].Enabled = 
				mgr[CommandName.HideAllCursors].Enabled = 
				mgr[CommandName.ShowAllHilights].Enabled = 
				mgr[CommandName.HideAllHilights].Enabled = 
				mgr[CommandName.MaximizeAllImages].Enabled = 
				mgr[CommandName.HideAllImages].Enabled = 
				have;

			mgr[CommandName.ToggleCursor].Enabled = selected;
			mgr[CommandName.ToggleCursor].Checked = item!=null && item.DrawMouseCursor;

			mgr[CommandName.ToggleHilight].Enabled = selected;
			bool hilight=item!=null && item.HilightControl;
			mgr[CommandName.ToggleHilight].Checked = item!=null && hilight;

			// Target resizing requires highlighting to be on and the item to report that a step is
			// possible.
			mgr[CommandName.ExtendTarget].Enabled = hilight && item.ExtendControl(false, true, true);
			mgr[CommandName.ShrinkTarget].Enabled = hilight && item.ExtendControl(false, false, true);

			// Extend Window is also enabled when a user area exists, because ExtendWindow first
			// offers to clear that area.
			mgr[CommandName.ExtendWindow].Enabled = item!=null && (user || item.ExtendControl(true, true, true));
			mgr[CommandName.ShrinkWindow].Enabled = item!=null && item.ExtendControl(true, false, true);

			mgr[CommandName.CompositeImage].Enabled = selected;
		}

		void CreateEditCommands(CommandManager cm) {
			var g=cm.Add(null, null);
			g.Add(CommandName.CopyCurrentImage,			-1,	CopyCurrentImage,		null, Shortcut.CtrlC);
			g.Add(CommandName.CopyText,					-1, CopyText,				null, Shortcut.CtrlShiftC);
			g.Add(CommandName.DeleteAllUnusedImages,	-1, DeleteAllUnusedImages,	null, Shortcut.None);

			g.Add(CommandName.EditText,					-1,	EditText,				null, Shortcut.F2);
			g.Add(CommandName.RevertText,				-1,	RevertText,				null, Shortcut.None);
			g.Add(CommandName.ClearUserArea,			-1,	ClearUserArea,			null, Shortcut.CtrlR);

			g.Add(CommandName.CheckAllItems,			-1, CheckAllItems,			null, Shortcut.None);
			g.Add(CommandName.UncheckAllItems,			-1, UncheckAllItems,		null, Shortcut.None);
			g.Add(CommandName.CheckAllFirstLevelItems,	-1, CheckAllLevel1Items,	null, Shortcut.None);

			g.Add(CommandName.ShowAllCursors,			-1,	ShowAllCursors,			null, Shortcut.None);
			g.Add(CommandName.HideAllCursors,			-1,	HideAllCursors,			null, Shortcut.None);
			g.Add(CommandName.ToggleCursor,				 3,	ToggleCursor,			null, Shortcut.CtrlM);

			g.Add(CommandName.ShowAllHilights,			-1,	ShowAllHilights,		null, Shortcut.None);
			g.Add(CommandName.HideAllHilights,			-1,	HideAllHilights,		null, Shortcut.None);
			g.Add(CommandName.ToggleHilight,			4,	ToggleHilight,			null, Shortcut.CtrlH);

			g.Add(CommandName.MaximizeAllImages,		-1,	MaximizeAllImages,		null, Shortcut.None);
			g.Add(CommandName.HideAllImages,			-1,	HideAllImages,			null, Shortcut.None);

			g.Add(CommandName.ExtendTarget,				5,	ExtendTarget,			null, Shortcut.None);
			g.Add(CommandName.ShrinkTarget,				6,	ShrinkTarget,			null, Shortcut.None);
			g.Add(CommandName.ExtendWindow,				7,	ExtendWindow,			null, Shortcut.None);
			g.Add(CommandName.ShrinkWindow,				8,	ShrinkWindow,			null, Shortcut.None);

			g.Add(CommandName.CompositeImage,			10,	CompositeImage,			null, Shortcut.None);
		}


		//////// View Menu ///////////////////////////////////////////////////

		void View100(object sender, EventArgs e) {
			// The three zoom commands set the scale to 1.0, 2.0 or 4.0.
			ItemImage.ScaleImage=1.0;
		}

		void View200(object sender, EventArgs e) {
			ItemImage.ScaleImage=2.0;
		}

		void View400(object sender, EventArgs e) {
			ItemImage.ScaleImage=4.0;
		}

		void ToggleViewShrinkToFit(object sender, EventArgs e) {
			ItemImage.ShrinkToFit=!ItemImage.ShrinkToFit;
		}

		void ToggleViewControls(object sender, EventArgs e) {
			ItemImage.ShowControls=!ItemImage.ShowControls;
		}

		void OnUpdateViewMenus(object sender, EventArgs e) {
			CommandManager mgr=CommandManager;
			Logging.Assert(mgr!=null, "CommandManager");
			CaptureItemPictureBox it=ItemImage;
			Logging.Assert(it!=null, "ItemImage");

			double scale=it.ScaleImage;
			// Radio state is set by range rather than exact value. For example, a scale of 3.0
			// checks View200 and 0.5 checks View100.
			mgr[CommandName.View100].RadioChecked=scale<2.0;
			mgr[CommandName.View200].RadioChecked=scale<4.0 && scale>=2.0;
			mgr[CommandName.View400].RadioChecked=scale>=4.0;

			mgr[CommandName.ToggleViewShrinkToFit].Checked=it.ShrinkToFit;
			mgr[CommandName.ToggleViewControls].Checked=it.ShowControls;
		}

		void CreateViewCommands(CommandManager cm) {
			var g=cm.Add(null, OnUpdateViewMenus);
			g.Add(CommandName.View100,					-1,	View100,				null, Shortcut.None);
			g.Add(CommandName.View200,					-1,	View200,				null, Shortcut.None);
			g.Add(CommandName.View400,					-1,	View400,				null, Shortcut.None);
			g.Add(CommandName.ToggleViewShrinkToFit,	-1,	ToggleViewShrinkToFit,	null, Shortcut.None);
			g.Add(CommandName.ToggleViewControls,		-1,	ToggleViewControls,		null, Shortcut.None);
		}

		/// <summary>
		/// All four groups must be registered before AddTo refers to their names. A command may be
		/// placed more than once, for example RecordStart in both the File menu and the toolbar.
		/// The "-" strings sit between groups of entries.
		/// </summary>
		void CreateCommands() {
			CommandManager cm=CommandManager;
			cm.ResourceManager=Resources.ResourceManager;
			CreateFileCommands(cm);
			CreateRecordCommands(cm);
			CreateEditCommands(cm);
			CreateViewCommands(cm);

			// file menu

			cm.AddTo(_FileMenu, new object[]			{
			                           CommandName.FileNew,
			                           "-",
			                           CommandName.FileExport,
			                           CommandName.FilePreview,
			                           "-",
			                           CommandName.RecordStart,
			                           CommandName.RecordStop,
			                           CommandName.Options,
			                           "-",
									  	CommandName.SetupWordAddin,
									   	"-",
			                           CommandName.Exit});

			// Edit Menu

			var batchMenu = new ToolStripMenuItem(Resources.GetString("EditBatch"));
			// The submenu is filled here and then nested as the last entry of the Edit menu.
			cm.AddTo(batchMenu, new object[]	{
			                         	   CommandName.CheckAllItems,
			                         	   CommandName.UncheckAllItems,
			                         	   CommandName.CheckAllFirstLevelItems,
			                         	   CommandName.ShowAllCursors,
			                         	   CommandName.HideAllCursors,
			                         	   CommandName.ShowAllHilights,
			                         	   CommandName.HideAllHilights,
			                         	   CommandName.MaximizeAllImages,
			                         	   CommandName.HideAllImages});

			cm.AddTo(_EditMenu, new object[]			{
												CommandName.CopyCurrentImage,
												CommandName.CopyText,
												CommandName.DeleteAllUnusedImages,
			                                   	"-",
			                                   	CommandName.EditText,
			                                   	CommandName.RevertText,
			                                   	"-",
			                                   	CommandName.ToggleCursor,
			                                   	CommandName.ToggleHilight,
			                                   	CommandName.ClearUserArea,
			                                   	"-",
			                                   	batchMenu});

			// view menu

			cm.AddTo(_ViewMenu, new object[]			{
			                           CommandName.ToggleViewShrinkToFit,
			                           CommandName.View100,
			                           CommandName.View200,
			                           CommandName.View400,
			                           "-",
			                           CommandName.ToggleViewControls});

			// tool bar

			cm.AddTo(_ToolStrip, new object[]			{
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
									  CommandName.CompositeImage});
		}

		#endregion

		/// <summary>
		/// The lowest MSAA file version accepted in InitializeRecorder without a warning.
		/// </summary>
		public static Version MsaaMin = new Version(4,2,3100,0);
	}
	#endregion
}
