// Tests of the library rules the program rests on: the text writers that build an item's sentence
// (SmartTextWriter, HtmlEncodeTextWriter with the bold UI names of CaptureSettings), the format-string parsing of
// StringHelper, and the command manager that enables, checks and runs the main window's commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Solveto.ClickRecorder;
using Solveto.IO;
using Solveto.Windows.Forms.Commands;
using Xunit;

namespace Solveto.ClickRecorder.Tests
{
	public class LibraryTests : IDisposable
	{
		readonly bool _NameBold = CaptureSettings.Default.IsUINameBoldHtml;
		readonly bool _ValueBold = CaptureSettings.Default.IsUIValueBoldHtml;

		public void Dispose()
		{
			CaptureSettings.Default.IsUINameBoldHtml = _NameBold;
			CaptureSettings.Default.IsUIValueBoldHtml = _ValueBold;
		}

		#region SmartTextWriter

		static string Write(Action<SmartTextWriter> write)
		{
			var sw = new StringWriter();
			write(new SmartTextWriter(sw));
			return sw.ToString();
		}

		[Fact]
		public void StartsWithCapitalAndSpacesWords()
		{
			Assert.Equal("Click OK button", Write(w => { w.Write("click"); w.Write("OK"); w.Write("button"); }));
		}

		[Fact]
		public void NoSpaceInsideBracketsNorBeforePunctuation()
		{
			Assert.Equal("Click [OK].", Write(w => { w.Write("click"); w.Write('['); w.Write("OK"); w.Write(']'); w.Write("."); }));
		}

		[Fact]
		public void SpaceAfterClosingBracketBeforeWord()
		{
			Assert.Equal("(a) b", Write(w => { w.Write("("); w.Write("a"); w.Write(")"); w.Write("b"); }));
		}

		[Fact]
		public void FormatOverPlainWriterIsLeftToTheCallerButSpaced()
		{
			var text = Write(w =>
			{
				w.Write("click");
				Assert.False(w.BeginFormat(TextFormatType.UIName));
				w.Write("OK");
				w.EndFormat();
				w.Write("now");
			});
			Assert.Equal("Click OK now", text);
		}

		#endregion

		#region HtmlEncodeTextWriter

		/// <summary>Writes "click {name} set {value}" as an item's HTML text is written (CaptureItem.TextHtml).</summary>
		static string Sentence(string name, string value)
		{
			var sw = new StringWriter();
			var w = new SmartTextWriter(new HtmlEncodeTextWriter(sw));
			w.Write("click");
			Assert.True(w.BeginFormat(TextFormatType.UIName));
			w.Write(name);
			w.EndFormat();
			w.Write("set");
			Assert.True(w.BeginFormat(TextFormatType.UIValue));
			w.Write(value);
			w.EndFormat();
			return sw.ToString();
		}

		[Fact]
		public void EncodesTextButNotHtml()
		{
			var sw = new StringWriter();
			var w = new HtmlEncodeTextWriter(sw);
			w.Write("a<b & \"c\"");
			w.Write('>');
			w.WriteHtml("<br/>");
			Assert.Equal("a&lt;b &amp; &quot;c&quot;&gt;<br/>", sw.ToString());
		}

		[Fact]
		public void BoldNameAndBracketedValueFollowTheSettings()
		{
			CaptureSettings.Default.IsUINameBoldHtml = true;
			CaptureSettings.Default.IsUIValueBoldHtml = false;
			Assert.Equal("Click <b class=\"uiname\">O&amp;K</b> set [<span class=\"uivalue\">a&lt;b</span>] ", Sentence("O&K", "a<b"));
		}

		[Fact]
		public void BracketedNameAndBoldValueFollowTheSettings()
		{
			CaptureSettings.Default.IsUINameBoldHtml = false;
			CaptureSettings.Default.IsUIValueBoldHtml = true;
			Assert.Equal("Click [<span class=\"uiname\">OK</span>] set <b class=\"uivalue\">1</b> ", Sentence("OK", "1"));
		}

		[Fact]
		public void BeginFormatEndsAnOpenFormatFirst()
		{
			CaptureSettings.Default.IsUINameBoldHtml = true;
			CaptureSettings.Default.IsUIValueBoldHtml = true;
			var sw = new StringWriter();
			var w = new HtmlEncodeTextWriter(sw);
			w.BeginFormat(TextFormatType.UIName);
			w.Write("a");
			w.BeginFormat(TextFormatType.UIValue);
			w.Write("b");
			w.EndFormat();
			Assert.Equal("<b class=\"uiname\">a</b><b class=\"uivalue\">b</b>", sw.ToString());
		}

		#endregion

		#region StringHelper

		static List<string> Parse(string format)
		{
			var parts = new List<string>();
			StringHelper.ParseFormatString(format, 0,
				(s, i, c) => parts.Add("'" + s.Substring(i, c) + "'"),
				(s, i, c) => parts.Add("#" + s.Substring(i, c)));
			return parts;
		}

		[Fact]
		public void ParseSplitsLiteralsAndPlaceholderIndexes()
		{
			Assert.Equal(new[] { "'Click '", "#0", "' in '", "#1", "'.'" }, Parse("Click {0} in {1}."));
		}

		[Fact]
		public void ParseDropsAlignmentAndFormatOfAPlaceholder()
		{
			Assert.Equal(new[] { "#0", "'-'", "#1" }, Parse("{0,5}-{1:X2}"));
		}

		[Fact]
		public void ParseTakesDoubledBracesAsLiteralBraces()
		{
			Assert.Equal(new[] { "'a'", "'{'", "'b'", "'}'", "#2" }, Parse("a{{b}}{2}"));
		}

		[Fact]
		public void ParseStartsAtTheGivenIndex()
		{
			var parts = new List<string>();
			StringHelper.ParseFormatString("{0} x {1}", 3, (s, i, c) => parts.Add(s.Substring(i, c)), (s, i, c) => parts.Add("#" + s.Substring(i, c)));
			Assert.Equal(new[] { " x ", "#1" }, parts);
		}

		[Fact]
		public void ParseRefusesUnbalancedBraces()
		{
			Assert.Throws<FormatException>(() => Parse("a } b"));
			Assert.Throws<FormatException>(() => Parse("a {0 b"));
		}

		[Fact]
		public void ReplaceFormatPassesNameAndOptionsToTheEvaluator()
		{
			var seen = new List<string>();
			var result = StringHelper.ReplaceFormat("<img src=\"{File}\" width=\"{Width:px}\">", (name, options) =>
			{
				seen.Add(name + "|" + (options ?? "null"));
				return name == "File" ? "1.png" : "40" + options;
			});
			Assert.Equal("<img src=\"1.png\" width=\"40px\">", result);
			Assert.Equal(new[] { "File|null", "Width|px" }, seen);
		}

		[Fact]
		public void ReplaceFormatKeepsPlaceholdersTheEvaluatorDoesNotKnow()
		{
			Assert.Equal("a {Unknown} b", StringHelper.ReplaceFormat("{Name} {Unknown} b", (name, options) => name == "Name" ? "a" : null));
		}

		#endregion

		#region CommandManager

		enum TestCommand { FormatBold, FormatItalic }

		readonly CommandManager _Manager = new CommandManager();
		readonly ToolStrip _ToolStrip = new ToolStrip();
		readonly ToolStripMenuItem _Menu = new ToolStripMenuItem("Format");

		/// <summary>Adds the commands to a menu and a toolbar as MainForm does (CommandManager.AddTo).</summary>
		void Show(params object[] names)
		{
			_Manager.AddTo(_Menu, names);
			_Manager.AddTo(_ToolStrip, names);
		}

		ToolStripMenuItem MenuItem(int index) { return (ToolStripMenuItem)_Menu.DropDownItems[index]; }

		ToolStripButton Button(int index) { return (ToolStripButton)_ToolStrip.Items[index]; }

		[Fact]
		public void UpdateHandlersDecideEnabledAndCheckedOfMenuItemsAndButtons()
		{
			bool hasText = false, isBold = false;
			Command bold = null;
			var group = _Manager.Add(updateHandler: (s, e) => bold.Enabled = hasText);
			bold = group.Add(TestCommand.FormatBold, updateHandler: (s, e) => bold.Checked = isBold);
			Show(TestCommand.FormatBold);

			bold.OnUpdate(EventArgs.Empty);
			Assert.False(MenuItem(0).Enabled);
			Assert.False(Button(0).Enabled);
			Assert.False(MenuItem(0).Checked);

			hasText = true;
			isBold = true;
			bold.OnUpdate(EventArgs.Empty);
			Assert.True(MenuItem(0).Enabled);
			Assert.True(Button(0).Enabled);
			Assert.True(MenuItem(0).Checked);
			Assert.True(Button(0).Checked);
		}

		[Fact]
		public void ExecuteAndClicksRunTheCommandHandlerThenItsGroupHandler()
		{
			var calls = new List<string>();
			var group = _Manager.Add(handler: (s, e) => calls.Add("group"));
			group.Add(TestCommand.FormatBold, handler: (s, e) => calls.Add("bold"));
			group.Add(TestCommand.FormatItalic, handler: (s, e) => calls.Add("italic"));
			Show(TestCommand.FormatBold, TestCommand.FormatItalic);

			_Manager.Execute(TestCommand.FormatBold);
			_Manager.Execute("FormatItalic");
			MenuItem(0).PerformClick();
			Button(1).PerformClick();

			Assert.Equal(new[] { "bold", "group", "italic", "group", "bold", "group", "italic", "group" }, calls);
			Assert.Same(_Manager[TestCommand.FormatItalic], _Manager.FromControl(Button(1)));
		}

		[Fact]
		public void AFailingHandlerDoesNotStopTheGroupHandler()
		{
			bool groupRan = false;
			var group = _Manager.Add(handler: (s, e) => groupRan = true);
			group.Add(TestCommand.FormatBold, handler: (s, e) => { throw new InvalidOperationException("handler failed"); });

			_Manager.Execute(TestCommand.FormatBold);

			Assert.True(groupRan);
		}

		#endregion

		#region EventManager, ResourceLoader, TransactionalFileStream, LateBindObject

		[Fact]
		public void NewEventKeysDoNotReuseTheBuiltInKeys()
		{
			Assert.DoesNotContain(Solveto.ComponentModel.EventManager.NewKey(), new[] { Solveto.ComponentModel.EventManager.PropertyChangedKey,
				Solveto.ComponentModel.EventManager.ProgressChangedKey, Solveto.ComponentModel.EventManager.ErrorKey,
				Solveto.ComponentModel.EventManager.CompletedKey, Solveto.ComponentModel.EventManager.CollectionChangedKey });
		}

		[Fact]
		public void PercentProgressOfLargeByteCounts()
		{
			Assert.Equal(50, Solveto.ComponentModel.EventManager.GetPercentProgress(30000000, 60000000));
		}

		[Fact]
		public void AMissingResourceThrowsWhenAskedTo()
		{
			Assert.Throws<FileNotFoundException>(() => Solveto.Drawing.ImageHelper.LoadResourceAsBitmap(typeof(LibraryTests), "Icons/NoSuch.bmp"));
		}

		[Fact]
		public void ATmpFileWrittenTransactionallyIsReplacedOnlyOnCommit()
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
			File.WriteAllText(path, "old");
			try
			{
				using (var stream = new TransactionalFileStream(new FileInfo(path)))
					stream.WriteByte((byte)'x');
				Assert.Equal("old", File.ReadAllText(path));
				using (var stream = new TransactionalFileStream(new FileInfo(path), true))
					stream.WriteByte((byte)'x');
				Assert.Equal("x", File.ReadAllText(path));
			}
			finally
			{
				File.Delete(path);
			}
		}

		public class RefTarget
		{
			public void Double(ref int value) { value *= 2; }
		}

		[Fact]
		public void InvokeMethodGivesBackTheRefArgument()
		{
			object value = 21;
			using (var target = new Solveto.Runtime.InteropServices.LateBindObject(new RefTarget()))
				target.InvokeMethod("Double", ref value);
			Assert.Equal(42, value);
		}

		#endregion
	}
}
