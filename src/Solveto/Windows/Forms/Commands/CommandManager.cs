/*
 * Builds a tree of command groups whose root is a CommandManager. The manager indexes commands by
 * name and enum and binds them to menus, tool bars and tool strips. Each group keeps its own
 * execute and update handlers and a Parent link, and resource lookup, manager lookup and handler
 * calls all walk that link upward. Executing a command runs its own handler and then each
 * ancestor's, and on every Application.Idle the manager calls update on every indexed command the
 * same way. A group must already reach a manager through its Parents when commands are added to
 * it, because commands are entered in the tables only at Add time.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Collections.Generic;
using static System.Logging;

namespace Solveto.Windows.Forms.Commands
{
	public class CommandGroup
	{
		/// <summary>
		/// Set by the parent's Add; null marks a root, which ends every upward walk in this class.
		/// </summary>
		protected CommandGroup Parent = null;

		// Instance variables
		private EventHandler _OnExecute;
		private EventHandler _OnUpdate;
		private ResourceManager _rm;

		// Methods
		public CommandGroup(EventHandler onExecute, EventHandler onUpdate)
		{
			_OnExecute = onExecute;
			_OnUpdate = onUpdate;
		}

		public CommandGroup()
		{
		}

		protected event EventHandler Execute { add { _OnExecute += value; } remove { _OnExecute -= value; } }

		protected new event EventHandler Update { add { _OnUpdate += value; } remove { _OnUpdate -= value; } }

		/// <summary> 文字列をリソース名として引く用 </summary>
		public ResourceManager ResourceManager
		{
			// Returns the nearest non-null resource manager, so one set on the root serves the
			// whole tree unless a subgroup sets its own; null when no node up to the root has one.
			get
			{
				CommandGroup node = this;
				while (node != null)
				{
					ResourceManager rm = node._rm;
					if (rm != null)
					{
						return rm;
					}
					node = node.Parent;
				}
				return null;
			}
			set { _rm = value; }
		}

		public CommandManager CommandManager
		{
			get
			{
				// The walk starts at this node, so a CommandManager reports itself.
				for (CommandGroup n = this; n != null; n = n.Parent)
				{
					CommandManager cmdMgr = n as CommandManager;
					if (cmdMgr != null)
						return cmdMgr;
				}
				return null;
			}
		}

		/// <summary>Commandをグループに追加します。</summary>
		public void Add(CommandGroup cmd)
		{
			// Only named commands are indexed; groups and nameless commands join the tree without
			// a table entry.
			Command command = cmd as Command;
			if (command != null && command.Name != null)
			{
				CommandManager cmdMgr = CommandManager;
				if (cmdMgr != null)
				{
					// Registration uses this group's manager, not cmd's, and runs before
					// cmd.Parent is set; if this group is not yet under a manager, cmd is never
					// indexed and gets no idle updates.
					cmdMgr.AddToTable(command);
				}
			}
			cmd.Parent = this;
		}

		/// <summary>Idleタイムごとに一度だけ呼ばれるイベントハンドラを指定して、
		/// テキストとコマンド Executeイベントハンドラを指定して、
		/// コマンドを作成、追加します。</summary>
		public Command Add(string name, string text, EventHandler onExecute, EventHandler onUpdate)
		{
			// The text argument doubles as a resource key; see GetText.
			text = GetText(text);
			Command c = new Command(name, text, -1, onExecute, onUpdate, Shortcut.None);
			Add(c);
			return c;
		}

		/// <summary>テキストとコマンド Executeイベントハンドラを指定して、
		/// コマンドを作成、追加します。</summary>
		public Command Add(string name, string text, EventHandler onExecute)
		{
			return Add(name, text, onExecute, null);
		}

		/// <summary>テキスト、イメージ、Executeイベントハンドラを指定して、
		/// コマンドを作成、追加します。</summary>
		public Command Add(Enum name, int imageIndex = -1, EventHandler handler = null, EventHandler updateHandler = null, Shortcut shortcut = Shortcut.None)
		{
			// The enum member's name is the resource key, e.g. a member Open looks up "Open" and
			// falls back to "Open" when no such resource exists.
			string text = GetText(name.ToString());
			Command c = new Command(name, text, imageIndex, handler, updateHandler, shortcut);
			Add(c);
			return c;
		}
		/// <summary>テキスト、イメージ、Executeイベントハンドラを指定して、
		/// コマンドを作成、追加します。</summary>
		public Command Add(Enum name, string text, int imageIndex, EventHandler onExecute, EventHandler onUpdate, Shortcut shortcut)
		{
			text = GetText(text);
			Command c = new Command(name, text, imageIndex, onExecute, onUpdate, shortcut);
			Add(c);
			return c;
		}

		/// <summary>テキスト、イメージ、Executeイベントハンドラを指定して、
		/// コマンドを作成、追加します。</summary>
		public Command Add(Enum name, string text, EventHandler onExecute, EventHandler onUpdate)
		{
			return Add(name, text, -1, onExecute, onUpdate, Shortcut.None);
		}

		public Command Add(Enum name, string text, int imageIndex, EventHandler onExecute, Shortcut shortcut)
		{
			return Add(name, text, imageIndex, onExecute, null, shortcut);
		}

		/// <summary>テキスト、イメージ、Executeイベントハンドラを指定して、
		/// コマンドを作成、追加します。</summary>
		public Command Add(Enum name, string text, int imageIndex, EventHandler onExecute)
		{
			return Add(name, text, imageIndex, onExecute, Shortcut.None);
		}

		public Command Add(Enum name, string text, EventHandler onExecute, Shortcut shortcut)
		{
			return Add(name, text, -1, onExecute, shortcut);
		}

		public Command Add(Enum name, string text, EventHandler onExecute)
		{
			return Add(name, text, -1, onExecute, Shortcut.None);
		}

		/// <summary>更新ハンドラと実行ハンドラを指定して、コマンド グループを作成、追加します。</summary>
		public CommandGroup Add(EventHandler handler = null, EventHandler updateHandler = null)
		{
			CommandGroup c = new CommandGroup(handler, updateHandler);
			Add(c);
			return c;
		}

		/// <summary>実行します。</summary>
		public void OnExecute(object sender, EventArgs e)
		{
			// Bubbles to the root: a command under group G under the manager runs its own handler,
			// then G's, then the manager's, each with the original sender.
			TryInvokeHandler(_OnExecute, sender, e);
			if (Parent != null)
				Parent.OnExecute(sender, e);
		}

		/// <summary>
		/// 更新コマンドを出します。
		/// </summary>
		public void OnUpdate(EventArgs e)
		{
			// Unlike OnExecute, each level passes itself as sender, so an ancestor's update
			// handler sees that group, not the command that started the update.
			TryInvokeHandler(_OnUpdate, this, e);
			if (Parent != null)
				Parent.OnUpdate(e);
		}

		static void TryInvokeHandler(EventHandler handler, object sender, EventArgs e)
		{
			if (handler != null)
			{
				try
				{
					// A throwing handler is reported through Fail and swallowed, so the walk on to
					// the parents still continues.
					handler(sender, e);
				}
				catch (Exception err)
				{
					Fail(err);
				}
			}
		}

		protected string GetText(string text)
		{
			ResourceManager rm = ResourceManager;
			if (rm == null)
				return text;
			// GetString returns null for a missing key, in which case the key itself is used as
			// the text.
			string resourceText = rm.GetString(text);
			if (resourceText != null)
				return resourceText;
			else
				return text;
		}
	}

	public class CommandManager : CommandGroup
	{
		// Instance variables
		// ...by key
		private Hashtable _CommandsByName = new Hashtable();
		// ...by control
		private Hashtable _CommandsByControl = new Hashtable();
		// Class variables
		private static CommandManager _default;
		// Methods
		public CommandManager()
		{
			// Application.Idle is a static event, so each manager created here keeps receiving
			// idle updates for the life of the application.
			Application.Idle += OnIdle;
		}

		/// <summary>
		/// Created on first access and reused afterwards.
		/// </summary>
		public static CommandManager Default { get { if (_default == null) _default = new CommandManager(); return _default; } }

		internal void AddToTable(Command cmd)
		{
			// Hashtable.Add throws ArgumentException on a repeated key, so two commands with the
			// same name or enum value cannot both be registered; a command with both keys is
			// stored twice.
			if (cmd.CommandEnum != null)
				_CommandsByName.Add(cmd.CommandEnum, cmd);
			if (cmd.Name != null)
				_CommandsByName.Add(cmd.Name, cmd);
		}

		internal void AddControl(Command cmd, object control)
		{
			// Indexer assignment replaces any earlier command bound to the same control.
			_CommandsByControl[control] = cmd;
		}

		public new Command this[string name]
		{
			get
			{
				ValidateArgumentIsNotNullNorEmpty(name, "name");
				// "-" is reserved for the separator and never reaches the table.
				if (name == "-")
					return Command.Separator;
				else
					return (Command)_CommandsByName[name];
			}
		}

		public Command this[Enum name]
		{
			get { return (Command)_CommandsByName[name]; }
		}

		private Command GetCommand(object name)
		{
			// Accepts a Command, a string name or an Enum; any other type, or an unknown key,
			// leaves command null and ends in Fail plus ArgumentException.
			Command command = name as Command;
			if (command != null)
			{
				return command;
			}
			else if (name is string)
			{
				command = this[(string)name];
			}
			else if (name is Enum)
			{
				command = this[(Enum)name];
			}

			if (command == null)
			{
				// ERROR
				string err = string.Format("Command[{0}] not found", name);
				Fail(err);
				throw new ArgumentException(err);
			}

			return command;
		}

		public Command FromControl(object control)
		{
			return ((Command)_CommandsByControl[control]);
		}

		public void AddTo(Menu menu, params object[] names)
		{
			// トップレベルの対応に使用するコレクション
			ArrayList commands = new ArrayList(names.Length);

			foreach (object name in names)
			{
				// Menu objects pass through unchanged, so callers can mix ready-made submenus with
				// command keys.
				if (name is Menu)
				{
					// Menuの場合はそのまま
					commands.Add(name);
				}
				else
				{
					// Menu以外の場合はMenuItemの配列に
					Command command = GetCommand(name);
					Assert(command != null, "GetCommand({0})", name);
					commands.Add(command.CreateMenuItem());
				}
			}

			// ToArray(typeof(MenuItem)) throws InvalidCastException if any collected Menu is not a
			// MenuItem; items keep the order of names.
			menu.MenuItems.AddRange((MenuItem[])commands.ToArray(typeof(MenuItem)));
		}

		public void AddTo(ToolBar tb, params object[] names)
		{
			foreach (object name in names)
			{
				Command command = GetCommand(name);
				Assert(command != null, "GetCommand({0})", name);
				command.AddTo(tb);
			}
		}

		public void AddTo(ToolStripItem target, params object[] names)
		{
			ValidateArgumentIsNotNull(target, "target");

			foreach (object name in names)
			{
				// ToolStripItem?
				ToolStripItem item = name as ToolStripItem;
				// A ready-made ToolStripItem can only go into a drop-down target; with any other
				// target Fail is reported and the item falls through to GetCommand, which throws
				// because a ToolStripItem is not a key.
				if (item != null)
				{
					// ToolStripDropDownItem?
					ToolStripDropDownItem dropItem = target as ToolStripDropDownItem;
					if (dropItem != null)
					{
						// ToolStripDropDownItem にダイレクト
						dropItem.DropDownItems.Add(item);
						continue;
					}
					else
					{
						// ERROR
						Fail("Cannot add {1} to {0}", target.GetType(), name.GetType());
					}
				}

				// Commandではないと探す
				Command command = GetCommand(name);
				Assert(command != null, "GetCommand({0})", name);
				command.AddTo(target);
			}
		}

		public void AddTo(ToolStrip target, params object[] names)
		{
			ValidateArgumentIsNotNull(target, "target");

			foreach (object name in names)
			{
				Command command = GetCommand(name);
				Assert(command != null, "GetCommand({0})", name);
				command.AddTo(target);
			}
		}

		/// <summary>指定したコマンド名の CommandGroup の実行ハンドラを呼び出します</summary>
		public void Execute(string name)
		{
			// An unknown name yields null and is ignored here, unlike GetCommand; "-" resolves to
			// the separator command.
			Command c = this[name];
			if (c != null)
				c.OnExecute(this, EventArgs.Empty);
		}

		/// <summary>指定したコマンド名の CommandGroup の実行ハンドラを呼び出します</summary>
		public void Execute(Enum name)
		{
			Command c = this[name];
			if (c != null)
				c.OnExecute(this, EventArgs.Empty);
		}

		private void OnIdle(object sender, EventArgs e)
		{
			// A command stored under both a name and an enum appears twice in Values, so its
			// update chain runs twice per idle.
			foreach (Command c in _CommandsByName.Values)
				c.OnUpdate(e);
		}
	}
}
