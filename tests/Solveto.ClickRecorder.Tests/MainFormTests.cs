// Tests of the main window: it starts with its menus, toolbar, tree, image view and tip, and its File, Edit
// and View commands work, each run through MainForm's own command handlers (CommandManager.Default).
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Solveto.ClickRecorder;
using Solveto.Windows.Forms.Commands;
using Xunit;

namespace Solveto.ClickRecorder.Tests
{
	[Collection("MainForm")]
	public class MainFormTests
	{
		static MainForm Main { get { return FormsHost.Main; } }

		static CommandManager Cm { get { return CommandManager.Default; } }

		/// <summary>Runs a main window command as its menu item or toolbar button does.</summary>
		static void Run(string command)
		{
			var main = Main;
			FormsHost.Ui(() => Cm.Execute(command));
		}

		/// <summary>
		/// Runs a command that checks the licence first: the About form the trial shows is closed as a user would.
		/// </summary>
		static void RunClosingAbout(string command)
		{
			FormsHost.Ui(() =>
			{
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
						if (f.Visible && f.GetType().Name == "AboutForm")
							f.Close();
				};
				timer.Start();
				try { Cm.Execute(command); }
				finally { timer.Stop(); timer.Dispose(); }
			});
		}

		/// <summary>Runs the idle update of a command's group (OnUpdate*Commands).</summary>
		static void Update(string command)
		{
			FormsHost.Ui(() => Cm[command].OnUpdate(EventArgs.Empty));
		}

		static bool Enabled(string command) { return FormsHost.Ui(() => Cm[command].Enabled); }

		static bool Checked(string command) { return FormsHost.Ui(() => Cm[command].Checked); }

		static CaptureItemTreeView Tree { get { return FormsHost.Field<CaptureItemTreeView>(Main, "TreeView"); } }

		static CaptureItemPictureBox ItemImage { get { return FormsHost.Field<CaptureItemPictureBox>(Main, "ItemImage"); } }

		static CaptureMouseItem[] NewItems(int count)
		{
			var colors = new[] { Color.Red, Color.Blue, Color.Lime, Color.Yellow };
			return Enumerable.Range(0, count)
				.Select(i => ModelFactory.Click("Button" + i, colors[i % colors.Length]))
				.ToArray();
		}

		static void Select(CaptureItem item)
		{
			FormsHost.Ui(() => { Main.SelectedItem = item; Main.OnSelectedItemChanged(); });
		}

		[Fact]
		public void StartShowsMenusToolbarTreeImageAndTip()
		{
			var main = Main;
			Assert.True(FormsHost.Ui(() => main.Visible));

			var menu = FormsHost.Field<MenuStrip>(main, "_MainMenu");
			var menus = FormsHost.Ui(() => menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
			Assert.Equal(new[] { "&File", "&Edit", "&View" }, menus.Take(3));
			Assert.Equal(4, menus.Length);      // Help, added by ProductAssembly.AddHelpMenu
			var file = FormsHost.Field<ToolStripMenuItem>(main, "_FileMenu");
			var fileItems = FormsHost.Ui(() => file.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
			Assert.Contains("Open...", fileItems);
			Assert.Contains("Save As...", fileItems);
			Assert.Contains("Exit", fileItems);

			var toolbar = FormsHost.Field<ToolStrip>(main, "_ToolStrip");
			var buttons = FormsHost.Ui(() => toolbar.Items.OfType<ToolStripButton>().ToArray());
			Assert.Equal(10, buttons.Length);
			Assert.True(FormsHost.Ui(() => toolbar.Visible && toolbar.Bounds.Bottom <= toolbar.Parent.Height));
			Assert.True(FormsHost.Ui(() => buttons.All(b => b.Image != null)));

			Assert.True(FormsHost.Ui(() => Tree.Visible && Tree.Width > 0 && Tree.Height > 0));
			Assert.True(FormsHost.Ui(() => ItemImage.Parent is ImagePanel && ItemImage.Parent.Height > 0));

			var tip = FormsHost.Field<TipControl>(main, "Tip");
			FormsHost.Ui(() => tip.AddTipText("a tip"));
			Assert.True(FormsHost.Ui(() => tip.Visible && tip.Height > 0));
			Assert.Equal("a tip", FormsHost.Ui(() => FormsHost.Field<TextBox>(tip, "TextBox").Text));
			FormsHost.Ui(() => tip.AddTipText(null));
			Assert.False(FormsHost.Ui(() => tip.Visible));
		}

		[Fact]
		public void OpenShowsTheSavedDocumentAndSaveWritesItBack()
		{
			var path = ModelFactory.TempPath("open.crec");
			using (var doc = new UICaptureDocument())
			{
				foreach (var item in NewItems(3))
					doc.Add(item);
				doc.Save(path, null);
			}

			var main = Main;
			FormsHost.Ui(() => FormsHost.Call(main, "Open", path));

			Assert.Equal(3, FormsHost.Ui(() => main.Document.Count()));
			Assert.Equal(3, FormsHost.Ui(() => Tree.Nodes.Count));
			Assert.Contains(Path.GetFileName(path), FormsHost.Ui(() => main.Text));
			var first = FormsHost.Ui(() => main.Document.First());
			Assert.Same(first, FormsHost.Ui(() => main.SelectedItem));
			Assert.True(FormsHost.Ui(() => ItemImage.Image != null));

			// File > Save writes to the same file (the licence check comes first).
			var last = FormsHost.Ui(() => main.Document.Last());
			Select(last);
			Run("Delete");
			RunClosingAbout("FileSave");
			Assert.True(SpinWait.SpinUntil(() => FormsHost.Ui(() => main.Enabled), TimeSpan.FromSeconds(60)));
			Run("FileNew");         // closes the file
			using (var saved = (UICaptureDocument)CaptureDocument.Load(path))
				Assert.Equal(2, saved.Count());
		}

		[Fact]
		public void NewReplacesTheDocument()
		{
			var main = Main;
			FormsHost.SetItems(NewItems(2));
			Update("FileNew");
			Assert.True(Enabled("FileNew"));
			Assert.True(Enabled("FileSaveAs"));
			var oldDoc = FormsHost.Ui(() => main.Document);

			Run("FileNew");

			Assert.NotSame(oldDoc, FormsHost.Ui(() => main.Document));
			Assert.Empty(FormsHost.Ui(() => main.Document.ToArray()));
			Assert.Equal(0, FormsHost.Ui(() => Tree.Nodes.Count));
			Assert.Null(FormsHost.Ui(() => main.SelectedItem));
			Assert.Null(FormsHost.Ui(() => main.Document.Uri));
			Assert.Equal("Click Recorder", FormsHost.Ui(() => main.Text));
			Update("FileNew");
			Assert.False(Enabled("FileNew"));
			Assert.False(Enabled("FileSave"));
		}

		[Fact]
		public void DeleteRemovesTheItemAndSelectsTheNext()
		{
			var items = NewItems(3);
			FormsHost.SetItems(items);
			Select(items[1]);
			Assert.True(Enabled("Delete"));

			Run("Delete");

			Assert.Equal(new[] { items[0], items[2] }, FormsHost.Ui(() => Main.Document.ToArray()));
			Assert.Same(items[2], FormsHost.Ui(() => Main.SelectedItem));
			Assert.Equal(2, FormsHost.Ui(() => Tree.Nodes.Count));
		}

		[Fact]
		public void DelKeyRunsDeleteThroughTheEditMenuShortcut()
		{
			var items = NewItems(2);
			FormsHost.SetItems(items);
			Select(items[0]);
			Update("Delete");
			var edit = FormsHost.Field<ToolStripMenuItem>(Main, "_EditMenu");
			Assert.Equal(Keys.Delete, FormsHost.Ui(() => edit.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Delete").ShortcutKeys));

			// the key as the message loop hands it to the focused tree (WM_KEYDOWN)
			var msg = Message.Create(FormsHost.Ui(() => Tree.Handle), 0x100, (IntPtr)Keys.Delete, IntPtr.Zero);
			Assert.True(FormsHost.Ui(() => Tree.PreProcessMessage(ref msg)));

			Assert.Equal(new[] { items[1] }, FormsHost.Ui(() => Main.Document.ToArray()));
		}

		/// <summary>Runs a command and answers the message box it shows with the button of the given text.</summary>
		static void RunAnswering(string command, string answer)
		{
			bool asked = false;
			FormsHost.Ui(() =>
			{
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
					{
						if (!f.Visible || f is MainForm)
							continue;
						var button = FindButton(f, answer);
						if (button != null)
						{
							asked = true;
							button.PerformClick();
						}
					}
				};
				timer.Start();
				try { Cm.Execute(command); }
				finally { timer.Stop(); timer.Dispose(); }
			});
			Assert.True(asked, "no question was asked");
		}

		static Button FindButton(Control parent, string text)
		{
			foreach (Control c in parent.Controls)
			{
				var b = c as Button;
				if (b != null && b.Text.Replace("&", "") == text)
					return b;
				b = FindButton(c, text);
				if (b != null)
					return b;
			}
			return null;
		}

		[Fact]
		public void DeleteOfAChildItemAsksFirst()
		{
			var group = new CaptureGroupItem(CaptureItemType.MouseClickGroup);
			var child = ModelFactory.Click("Child", Color.Red, CaptureItemType.MouseDown);
			group.ChildItems.Add(child);
			var other = ModelFactory.Click("Other", Color.Blue);
			FormsHost.SetItems(group, other);
			FormsHost.Ui(() => group.TreeNode.Expand());
			Select(child);
			Assert.Same(child, FormsHost.Ui(() => Main.SelectedItem));

			RunAnswering("Delete", "No");
			Assert.Same(group, FormsHost.Ui(() => child.Parent));

			RunAnswering("Delete", "Yes");
			Assert.Null(FormsHost.Ui(() => child.Parent));
			Assert.Empty(FormsHost.Ui(() => group.ChildItems.ToArray()));
		}

		[Fact]
		public void DeleteImageAndDeleteUnused()
		{
			var items = NewItems(3);
			FormsHost.SetItems(items);
			FormsHost.Ui(() =>
			{
				items[0].Checked = true;
				items[1].Checked = false;
				items[2].Checked = true;
			});

			Select(items[2]);
			Assert.True(FormsHost.Ui(() => items[2].HasImage));
			Run("DeleteImage");
			Assert.False(FormsHost.Ui(() => items[2].HasImage));
			Assert.Equal(3, FormsHost.Ui(() => Main.Document.Count()));

			Run("DeleteAllUnusedImages");
			Assert.False(FormsHost.Ui(() => items[1].HasImage));
			Assert.True(FormsHost.Ui(() => items[0].HasImage));
			Assert.Equal(3, FormsHost.Ui(() => Main.Document.Count()));

			Run("DeleteAllUnusedItems");
			Assert.Equal(new[] { items[0], items[2] }, FormsHost.Ui(() => Main.Document.ToArray()));
			Assert.Equal(2, FormsHost.Ui(() => Tree.Nodes.Count));
		}

		[Fact]
		public void CheckCommandsSetTheCheckBoxes()
		{
			var items = NewItems(3);
			FormsHost.SetItems(items);

			Run("UncheckAllItems");
			Assert.All(items, i => Assert.False(FormsHost.Ui(() => i.Checked)));
			Assert.All(items, i => Assert.False(FormsHost.Ui(() => i.TreeNode.Checked)));

			Run("CheckAllItems");
			Assert.All(items, i => Assert.True(FormsHost.Ui(() => i.Checked)));

			Run("UncheckAllItems");
			Run("CheckAllFirstLevelItems");
			Assert.All(items, i => Assert.True(FormsHost.Ui(() => i.Checked)));
		}

		[Fact]
		public void CursorAndHighlightCommands()
		{
			var items = NewItems(2);
			FormsHost.SetItems(items);
			Select(items[0]);

			Run("ShowAllCursors");
			Assert.All(items, i => Assert.True(FormsHost.Ui(() => i.DrawMouseCursor)));
			Run("HideAllCursors");
			Assert.All(items, i => Assert.False(FormsHost.Ui(() => i.DrawMouseCursor)));
			Run("ShowAllHilights");
			Assert.All(items, i => Assert.True(FormsHost.Ui(() => i.HilightControl)));
			Run("HideAllHilights");
			Assert.All(items, i => Assert.False(FormsHost.Ui(() => i.HilightControl)));

			Assert.False(Checked("ToggleCursor"));
			Run("ToggleCursor");
			Assert.True(FormsHost.Ui(() => items[0].DrawMouseCursor));
			Assert.False(FormsHost.Ui(() => items[1].DrawMouseCursor));
			Assert.True(Checked("ToggleCursor"));

			Assert.False(Checked("ToggleHilight"));
			Run("ToggleHilight");
			Assert.True(FormsHost.Ui(() => items[0].HilightControl));
			Assert.True(Checked("ToggleHilight"));
			Run("ToggleHilight");
			Assert.False(FormsHost.Ui(() => items[0].HilightControl));
			Assert.False(Checked("ToggleHilight"));
		}

		[Fact]
		public void ExtendAndShrinkTargetMoveTheHighlight()
		{
			var items = NewItems(1);
			FormsHost.SetItems(items);
			var item = items[0];
			FormsHost.Ui(() => item.HilightControl = true);
			Select(item);
			Assert.Equal("Button0", FormsHost.Ui(() => item.HilightTarget.Name));
			Assert.True(Enabled("ExtendTarget"));
			Assert.False(Enabled("ShrinkTarget"));

			Run("ExtendTarget");
			Assert.Equal("Panel", FormsHost.Ui(() => item.HilightTarget.Name));
			Assert.True(Enabled("ShrinkTarget"));

			Run("ShrinkTarget");
			Assert.Equal("Button0", FormsHost.Ui(() => item.HilightTarget.Name));
		}

		[Fact]
		public void TextCommands()
		{
			var items = NewItems(2);
			FormsHost.SetItems(items);
			string generated = FormsHost.Ui(() => { items[0].UserText = null; return items[0].Text; });
			FormsHost.Ui(() => { items[0].UserText = "My own text"; items[0].RefreshTreeNode(); });
			Select(items[0]);
			Assert.Equal("My own text", FormsHost.Ui(() => items[0].TreeNode.Text));
			Assert.True(Enabled("RevertText"));

			Run("RevertText");
			Assert.Null(FormsHost.Ui(() => items[0].UserText));
			Assert.Equal(generated, FormsHost.Ui(() => items[0].TreeNode.Text));
			Assert.False(Enabled("RevertText"));

			// F2: label edit of the selected node; the edited label becomes the item's text.
			Assert.True(Enabled("EditText"));
			Run("EditText");
			Assert.True(FormsHost.Ui(() => Tree.IsLabelEditing));
			FormsHost.Ui(() => FormsHost.Call(Tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(items[0].TreeNode, "Edited")));
			Assert.False(FormsHost.Ui(() => Tree.IsLabelEditing));
			Assert.Equal("Edited", FormsHost.Ui(() => items[0].UserText));
		}

		[Fact]
		public void UserAreaDraggedInTheImageAndCleared()
		{
			var items = NewItems(1);
			FormsHost.SetItems(items);
			var item = items[0];
			FormsHost.Ui(() => { ItemImage.ScaleImage = 1; item.HilightControl = false; item.DrawMouseCursor = false; });
			Select(item);
			Assert.False(FormsHost.Ui(() => item.HasClip));
			Assert.False(Enabled("ClearUserArea"));

			// Drag a rubber band in the image view: it becomes the item's user area.
			var box = ItemImage;
			FormsHost.Ui(() =>
			{
				box.Focus();
				FormsHost.Call(box, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
				FormsHost.Call(box, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 12, 10, 0));
				FormsHost.Call(box, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 25, 20, 0));
				FormsHost.Call(box, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 25, 20, 0));
			});
			Assert.True(FormsHost.Ui(() => item.HasClip));
			var clip = FormsHost.Ui(() => item.ClipBounds);
			Assert.True(clip.Width > 10 && clip.Height > 10, clip.ToString());
			Assert.True(ModelFactory.WindowBounds.Contains(clip), clip.ToString());
			Assert.True(Enabled("ClearUserArea"));

			Run("ClearUserArea");
			Assert.False(FormsHost.Ui(() => item.HasClip));

			// Maximize all images also clears the user area.
			FormsHost.Ui(() => item.ClipBounds = new Rectangle(110, 60, 10, 5));
			Run("MaximizeAllImages");
			Assert.False(FormsHost.Ui(() => item.HasClip));
			Run("HideAllImages");
			Assert.False(FormsHost.Ui(() => item.ExtendControl(true, false, true)));
		}

		[Fact]
		public void CopyImagePutsTheImageOnTheClipboard()
		{
			var items = NewItems(1);
			FormsHost.SetItems(items);
			Select(items[0]);
			FormsHost.Ui(() => Clipboard.Clear());
			Assert.True(Enabled("CopyCurrentImage"));

			RunClosingAbout("CopyCurrentImage");

			Assert.True(FormsHost.Ui(() => Clipboard.ContainsImage()));
		}

		[Fact]
		public void ViewCommandsZoomAndPersist()
		{
			FormsHost.SetItems(NewItems(1));
			var box = ItemImage;

			Run("View200");
			Assert.Equal(2.0, FormsHost.Ui(() => box.ScaleImage));
			Update("View200");
			var view = FormsHost.Field<ToolStripMenuItem>(Main, "_ViewMenu");
			Assert.True(FormsHost.Ui(() => view.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "200%").Checked));
			Assert.False(FormsHost.Ui(() => view.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "100%").Checked));

			Run("View400");
			Assert.Equal(4.0, FormsHost.Ui(() => box.ScaleImage));
			Run("View100");
			Assert.Equal(1.0, FormsHost.Ui(() => box.ScaleImage));

			bool fit = FormsHost.Ui(() => box.ShrinkToFit);
			Run("ToggleViewShrinkToFit");
			Assert.Equal(!fit, FormsHost.Ui(() => box.ShrinkToFit));
			Update("ToggleViewShrinkToFit");
			Assert.Equal(!fit, Checked("ToggleViewShrinkToFit"));

			bool controls = FormsHost.Ui(() => box.ShowControls);
			Run("ToggleViewControls");
			Assert.Equal(!controls, FormsHost.Ui(() => box.ShowControls));

			// Settings persist between runs.
			FormsHost.Ui(() => Main.SaveSettings());
			var saved = FormsHost.ReloadedSettings();
			Assert.Equal(!fit, FormsHost.Get(saved, "ShrinkToFit"));
			Assert.Equal(!controls, FormsHost.Get(saved, "ShowControls"));

			Run("ToggleViewShrinkToFit");
			Run("ToggleViewControls");
		}
	}
}
