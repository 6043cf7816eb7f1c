/*
 * Defines a reusable UI command that creates its own menu items, toolbar buttons and tool strip
 * items, sends their clicks to the inherited execute handler, and keeps their enabled, visible and
 * checked state in step. Each AddTo overload builds a control of the right kind, inserts it into
 * the target, and passes it to Add. Add calls Assign for each control, which registers it with
 * CommandManager and hooks its click, then stores it in Controls and gives it the current state. A
 * state property setter writes its field and then walks Controls.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Solveto.Windows.Forms.Commands {
    /// <summary>
    /// <see cref="Command"/> represents UI layer command
    /// </summary>
    public class Command : CommandGroup {
        #region Constructors
        public Command(string name, string text, int imageIndex, EventHandler onExecute, EventHandler onUpdate, Shortcut shortcut)
            : base(onExecute, onUpdate) {
            Name = name;
            Text = text;
            ImageIndex = imageIndex;
            Shortcut = shortcut;
        }

        /// <summary>
        /// Name comes from the enum member's ToString, so a member called EditCopy gives Name
        /// "EditCopy". CommandEnum is set only by this constructor and stays null otherwise.
        /// </summary>
        public Command(Enum name, string text, int imageIndex, EventHandler onExecute, EventHandler onUpdate, Shortcut shortcut)
            : this(name.ToString(), text, imageIndex, onExecute, onUpdate, shortcut) {
            CommandEnum = name;
        }
        #endregion

        public const string FileNew = "FileNew";
        public const string FileOpen = "FileOpen";
        public const string FileClose = "FileClose";
        public const string FileExit = "FileExit";
        public const string EditUndo = "EditUndo";
        public const string EditCut = "EditCut";
        public const string EditCopy = "EditCopy";
        public const string EditPaste = "EditPaste";
        public const string EditDelete = "EditDelete";
        public const string EditSelectAll = "EditSelectAll";


        /// <summary>
        /// Its text "-" makes IsSeparator true, and Assign skips registration and click wiring for
        /// this exact instance. Add still stores the created controls in Controls.
        /// </summary>
        public static readonly Command Separator = new Command(
            @"-",
            @"-",
            -1,
            null,
            null,
            Shortcut.None
        );

        public readonly Enum CommandEnum;

        public readonly string Name;

        public readonly string Text;

        /// <summary>
        /// A value below zero means no image, and the AddTo overloads then show Text instead.
        /// </summary>
        public int ImageIndex;

        public object Tag;

        public readonly Shortcut Shortcut;

        private bool fChecked;

        private bool fRadio;

        /// <summary>
        /// Holds every control passed to Add. UpdateState iterates over it, and the toolbar click
        /// filter looks buttons up in it.
        /// </summary>
        ArrayList Controls = new ArrayList();

        private bool IsSeparator {
            get {
                return this.Text == @"-";
            }
        }

        private Keys ShortcutKeys {
            get {
                // The cast works because the Windows Forms Shortcut values are Keys combinations,
                // and Shortcut.None maps to Keys.None.
                return (Keys)this.Shortcut;
            }
        }

        /// <summary>
        /// Every control is wired by Assign before any is stored. If one throws, none of the batch
        /// reaches Controls, but the controls wired before it keep their handlers.
        /// </summary>
        public void Add(params object[] controls) {
            foreach (object control in controls)
                Assign(control);
            Controls.AddRange(controls);
            foreach (object control in controls)
                UpdateState(control);
        }

        public void AddTo(Menu menu) {
            menu.MenuItems.Add(this.CreateMenuItem());
        }

        internal MenuItem CreateMenuItem() {
            MenuItem result = new MenuItem(Text);
            result.Shortcut = Shortcut;
            Add(result);
            return result;
        }

        /// <summary>
        /// The image check comes first, so an image button shows Text only as a tooltip. The
        /// separator style applies only when there is no image.
        /// </summary>
        public ToolBarButton AddTo(ToolBar tb) {
            ToolBarButton res = new ToolBarButton();
            if (ImageIndex >= 0) {
                res.ImageIndex = ImageIndex;
                res.ToolTipText = Text;
            } else if (IsSeparator)
                res.Style = ToolBarButtonStyle.Separator;
            else
                res.Text = Text;
            tb.Buttons.Add(res);
            // Assign subscribes through button.Parent, which is set only after the button is in
            // tb.Buttons, so this call must follow the insertion.
            Add(res);
            return res;
        }

        /// <summary>
        /// Only a ToolStripMenuItem target is accepted, and the new item goes into its drop-down.
        /// Any other item type is logged and rejected with ArgumentException.
        /// </summary>
        public void AddTo(ToolStripItem target) {
            Logging.ValidateArgumentIsNotNull(target, "target");

            ToolStripMenuItem submenu = target as ToolStripMenuItem;
            if (submenu != null) {
                ToolStripItem newItem;
                if (IsSeparator) {
                    newItem = new ToolStripSeparator();
                } else {
                    // The click handler is null here because Assign attaches OnExecute when Add
                    // runs. Mono drops the constructor's shortcut keys, so the property sets them.
                    newItem = new ToolStripMenuItem(Text, null, (EventHandler)null, ShortcutKeys);
                    ((ToolStripMenuItem)newItem).ShortcutKeys = ShortcutKeys;
                }
                submenu.DropDownItems.Add(newItem);
                Add(newItem);
            } else {
                string errorMessage = string.Format(@"Type {0} not supported", target.GetType());
                Logging.Fail(errorMessage);
                throw new ArgumentException(errorMessage);
            }
        }

        public void AddTo(ToolStrip target) {
            Logging.ValidateArgumentIsNotNull(target, "target");

            ToolStripItem newItem;
            if (IsSeparator) {
                newItem = new ToolStripSeparator();
            } else {
                // With an image, DisplayStyle is Image, so the text is not drawn.
                newItem = new ToolStripButton(Text);
                if (ImageIndex >= 0) {
                    newItem.ImageIndex = ImageIndex;
                    newItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
                }
            }
            target.Items.Add(newItem);
            Add(newItem);
        }


        /// <summary>
        /// Commands start enabled and visible.
        /// </summary>
        bool fEnabled = true;

        bool fVisible = true;

        public bool Enabled {
            get {
                return fEnabled;
            }
            set {
                fEnabled = value;
                UpdateState();
            }
        }

        public bool Visible {
            get {
                return fVisible;
            }
            set {
                fVisible = value;
                UpdateState();
            }
        }

        public bool Checked {
            get {
                return fChecked;
            }
            set {
                fChecked = value;
                UpdateState();
            }
        }

        public bool RadioCheck {
            get {
                return fRadio;
            }
            set {
                fRadio = value;
                UpdateState();
            }
        }

        /// <summary>
        /// Sets radio mode and the checked value together. Only the Checked setter calls
        /// UpdateState, so the controls are updated once.
        /// </summary>
        public bool RadioChecked {
            set {
                fRadio = true;
                Checked = value;
            }
        }

        protected void UpdateState() {
            foreach (object control in Controls)
                UpdateState(control);
        }

        protected void Assign(object control) {
            Logging.ValidateArgumentIsNotNull(control, "control");
            if (object.ReferenceEquals(this, Separator))
                return;

            // Every control except those of Separator must have CommandManager set before it is
            // added.
            Logging.Assert(this.CommandManager != null, @"CommandManager");
            this.CommandManager.AddControl(this, control);

            MenuItem menu = control as MenuItem;
            if (menu != null) {
                menu.Click += OnExecute;
                return;
            }

            ToolBarButton button = control as ToolBarButton;
            if (button != null) {
                // The handler is attached to the whole toolbar, so it runs for clicks on any of
                // its buttons. OnToolbarButtonClick filters those clicks. It is attached once per
                // toolbar, so a second button of this command on it does not run it twice.
                button.Parent.ButtonClick -= OnToolbarButtonClick;
                button.Parent.ButtonClick += OnToolbarButtonClick;
                return;
            }

            ToolStripItem tsitem = control as ToolStripItem;
            if (tsitem != null) {
                tsitem.Click += OnExecute;
                return;
            }

            string errorMessage = string.Format(@"Control {0} is not supported control for {1}", control.GetType().ToString(), this.Name);
            Logging.Fail(errorMessage);
            throw new System.NotSupportedException(errorMessage);
        }

        void OnToolbarButtonClick(object sender, ToolBarButtonClickEventArgs e) {
            // Ignores clicks on toolbar buttons that belong to other commands.
            if (Controls.IndexOf(e.Button) < 0)
                return;
            OnExecute(sender, e);
        }

        protected void UpdateState(object control) {
            MenuItem menuItem = control as MenuItem;
            if (menuItem != null) {
                menuItem.Visible = Visible;
                menuItem.Enabled = Enabled;
                menuItem.RadioCheck = RadioCheck;
                menuItem.Checked = Checked;
                return;
            }
            ToolBarButton button = control as ToolBarButton;
            if (button != null) {
                button.Visible = Visible;
                button.Enabled = Enabled;
                // A toolbar button has no radio mode, so Checked is shown as the pushed state.
                button.Pushed = Checked;
                return;
            }
            // Any other ToolStripItem gets only Visible and Enabled, and RadioCheck is applied to
            // MenuItem alone.
            ToolStripItem tsitem = control as ToolStripItem;
            if (tsitem != null) {
                tsitem.Visible = Visible;
                tsitem.Enabled = Enabled;
                ToolStripButton tsb = tsitem as ToolStripButton;
                if (tsb != null) {
                    tsb.Checked = Checked;
                    return;
                }
                ToolStripMenuItem tsmi = tsitem as ToolStripMenuItem;
                if (tsmi != null) {
                    tsmi.Checked = Checked;
                }
                return;
            }

            // Reached only for control types that Assign would also reject.
            string errorMessage = string.Format(@"Control {0} is not supported control for {1}", control.GetType().ToString(), this.Name);
            Logging.Fail(errorMessage);
            throw new System.NotSupportedException(errorMessage);
        }
    }
}
