// STAND-IN for Microsoft Word (Microsoft.Office.Interop.Word), NOT the real interop assembly.
//
// Microsoft Word is a host program these machines lack, and no package serves its interop assembly.
// This file is a plain managed stand-in with only the types and members the program calls
// (WordUtil, DocWordWriter): Application, Documents, Document, Range, Selection, Find, InlineShapes,
// InlineShape, AddIns, AddIn and the Wd* enums. It keeps what the program puts into a document (text,
// pictures, links) in a small text model and writes it on SaveAs/Save as a plain UTF-8 file:
//   one line per paragraph; a picture is written as
//   [picture src="<file>" link="true|false" embedded="true|false" scale="<percent>" data="<base64 when embedded>"]
// Documents.Open reads the same format (the Word item template Templates/<culture>/Normal.doc is such a file;
// a bare "[picture]" is a graphic placeholder, found by "^g").
//
// The "installation" of this stand-in Word is read from the environment:
//   WORD_STANDIN_VERSION  Word's version string (default "16.0"); "none" (or empty) = Word is not installed,
//                         then "new Application()" throws COMException 0x80040154 (class not registered).
//   WORD_STANDIN_STARTUP  Word's startup folder (default <ApplicationData>/Microsoft/Word/STARTUP).
// Copy puts the copied text on the stand-in's own clipboard (and, where possible, the plain text on the
// system clipboard).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
	public enum WdSaveOptions { wdPromptToSaveChanges = -2, wdSaveChanges = -1, wdDoNotSaveChanges = 0 }
	public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1, wdFindAsk = 2 }
	public enum WdSaveFormat { wdFormatDocument = 0, wdFormatTemplate = 1, wdFormatText = 2, wdFormatXMLDocument = 12 }
	public enum WdUnits { wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdRow = 10, wdStory = 6 }
	public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }

	public interface _Application
	{
		string Version { get; }
		string StartupPath { get; }
		Documents Documents { get; }
		Selection Selection { get; }
		AddIns AddIns { get; }
		void ChangeFileOpenDirectory(string Path);
		void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
	}

	public interface _Document
	{
		Application Application { get; }
		int SaveFormat { get; }
		string FullName { get; }
		Microsoft.Office.Interop.Word.Range Range(ref object Start, ref object End);
		void Save();
		void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
			ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended,
			ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat, ref object SaveFormsData,
			ref object SaveAsAOCELetter);
		void Activate();
		void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
	}

	[ProgId("Word.Application")]
	public class Application : _Application
	{
		internal static string ClipboardText;
		internal static List<Node> ClipboardNodes;

		readonly string _version;
		readonly Documents _documents;
		readonly Selection _selection;
		bool _quit;

		public Application()
		{
			string ver = Environment.GetEnvironmentVariable("WORD_STANDIN_VERSION");
			if (ver == null)
				ver = "16.0";
			if (ver.Length == 0 || string.Equals(ver, "none", StringComparison.OrdinalIgnoreCase))
				throw new COMException("Retrieving the COM class factory for component Word.Application failed: class not registered (Word stand-in: WORD_STANDIN_VERSION=none).", unchecked((int)0x80040154));
			_version = ver;
			_documents = new Documents(this);
			_selection = new Selection(this);
		}

		public string Version { get { CheckAlive(); return _version; } }

		public string StartupPath
		{
			get
			{
				CheckAlive();
				string path = Environment.GetEnvironmentVariable("WORD_STANDIN_STARTUP");
				if (string.IsNullOrEmpty(path))
					path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Word", "STARTUP");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public Documents Documents { get { CheckAlive(); return _documents; } }
		public Selection Selection { get { CheckAlive(); return _selection; } }
		public AddIns AddIns { get { CheckAlive(); return new AddIns(StartupPath); } }
		public string FileOpenDirectory { get; private set; }

		public void ChangeFileOpenDirectory(string Path)
		{
			CheckAlive();
			FileOpenDirectory = Path;
		}

		public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
		{
			CheckAlive();
			bool save = SaveChanges is WdSaveOptions so ? so == WdSaveOptions.wdSaveChanges : (SaveChanges is int i && i == -1);
			foreach (Document doc in _documents.List.ToArray())
			{
				if (save && doc.FullName != null)
					doc.Save();
				_documents.List.Remove(doc);
			}
			_quit = true;
		}

		void CheckAlive()
		{
			if (_quit)
				throw new COMException("The RPC server is unavailable.", unchecked((int)0x800706BA));
		}
	}

	public class Documents : IEnumerable
	{
		readonly Application _app;
		internal readonly List<Document> List = new List<Document>();

		internal Documents(Application app) { _app = app; }

		public int Count { get { return List.Count; } }
		public IEnumerator GetEnumerator() { return List.GetEnumerator(); }

		public Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible)
		{
			var doc = new Document(_app, null);
			string template = Template as string;
			if (!string.IsNullOrEmpty(template))
				doc.Load(template);
			List.Add(doc);
			doc.Activate();
			return doc;
		}

		public Document Open(ref object FileName, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly,
			[Optional] ref object AddToRecentFiles, [Optional] ref object PasswordDocument, [Optional] ref object PasswordTemplate,
			[Optional] ref object Revert, [Optional] ref object WritePasswordDocument, [Optional] ref object WritePasswordTemplate,
			[Optional] ref object Format, [Optional] ref object Encoding, [Optional] ref object Visible)
		{
			string path = FileName as string;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				throw new COMException("This file could not be found. (" + path + ")", unchecked((int)0x800A1436));
			var doc = new Document(_app, path);
			doc.Load(path);
			doc.ReadOnly = ReadOnly is bool b && b;
			List.Add(doc);
			doc.Activate();
			return doc;
		}
	}

	/// <summary>One character of the text model, or (Picture != null) one inline picture.</summary>
	internal class Node
	{
		public char C;
		public InlineShape Picture;
		public Node Clone() { return new Node { C = C, Picture = Picture != null ? Picture.Clone() : null }; }
	}

	public class Document : _Document
	{
		internal const char PictureChar = '\u0001';
		internal const char ParagraphMark = '\r';

		readonly Application _app;
		internal readonly List<Node> Nodes = new List<Node>();
		readonly List<WeakReference> _ranges = new List<WeakReference>();
		string _fullName;
		int _saveFormat;
		internal bool ReadOnly;

		internal Document(Application app, string fullName)
		{
			_app = app;
			_fullName = fullName;
			Version v;
			_saveFormat = System.Version.TryParse(app.Version, out v) && v.Major >= 12 ?
				(int)WdSaveFormat.wdFormatXMLDocument : (int)WdSaveFormat.wdFormatDocument;
		}

		public Application Application { get { return _app; } }
		public int SaveFormat { get { return _saveFormat; } }
		public string FullName { get { return _fullName; } }
		public string Content { get { return GetText(0, Nodes.Count); } }

		public Microsoft.Office.Interop.Word.Range Range([Optional] ref object Start, [Optional] ref object End)
		{
			int start = Start is int s ? s : 0;
			int end = End is int e ? e : Nodes.Count;
			return new Microsoft.Office.Interop.Word.Range(this, start, end);
		}

		public void Activate()
		{
			_app.Selection.Document = this;
		}

		public void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument)
		{
			bool save = SaveChanges is WdSaveOptions so ? so == WdSaveOptions.wdSaveChanges : (SaveChanges is int i && i == -1);
			if (save && _fullName != null && !ReadOnly)
				Save();
			_app.Documents.List.Remove(this);
		}

		public void Save()
		{
			if (_fullName == null)
				throw new COMException("The document has no file name.", unchecked((int)0x800A1066));
			File.WriteAllText(_fullName, ToPlainFile(), new UTF8Encoding(false));
		}

		public void SaveAs([Optional] ref object FileName, [Optional] ref object FileFormat, [Optional] ref object LockComments, [Optional] ref object Password,
			[Optional] ref object AddToRecentFiles, [Optional] ref object WritePassword, [Optional] ref object ReadOnlyRecommended,
			[Optional] ref object EmbedTrueTypeFonts, [Optional] ref object SaveNativePictureFormat, [Optional] ref object SaveFormsData,
			[Optional] ref object SaveAsAOCELetter)
		{
			string path = FileName as string;
			if (string.IsNullOrEmpty(path))
				throw new COMException("Bad file name.", unchecked((int)0x800A1066));
			if (_app.FileOpenDirectory != null && !System.IO.Path.IsPathRooted(path))
				path = System.IO.Path.Combine(_app.FileOpenDirectory, path);
			if (FileFormat is int f)
				_saveFormat = f;
			_fullName = path;
			ReadOnly = false;
			Save();
		}

		// ---- text model

		internal void Register(Range r) { _ranges.Add(new WeakReference(r)); }

		internal string GetText(int start, int end)
		{
			var sb = new StringBuilder();
			for (int i = Math.Max(0, start); i < Math.Min(end, Nodes.Count); i++)
				sb.Append(Nodes[i].Picture != null ? PictureChar : Nodes[i].C);
			return sb.ToString();
		}

		internal List<Node> GetNodes(int start, int end)
		{
			var list = new List<Node>();
			for (int i = Math.Max(0, start); i < Math.Min(end, Nodes.Count); i++)
				list.Add(Nodes[i].Clone());
			return list;
		}

		/// <summary>Replaces [start,end) by nodes; other ranges move as Word moves them.</summary>
		internal void Replace(int start, int end, List<Node> nodes, object self)
		{
			start = Clamp(start); end = Clamp(end);
			Nodes.RemoveRange(start, end - start);
			Nodes.InsertRange(start, nodes);
			int delta = nodes.Count - (end - start);
			foreach (WeakReference w in _ranges.ToArray())
			{
				var r = w.Target as IRangePositions;
				if (r == null) { _ranges.Remove(w); continue; }
				if (ReferenceEquals(r, self)) continue;
				r.Shift(start, end, delta);
			}
			if (!ReferenceEquals(_app.Selection, self) && _app.Selection.Document == this)
				((IRangePositions)_app.Selection).Shift(start, end, delta);
		}

		internal int Clamp(int p) { return Math.Max(0, Math.Min(p, Nodes.Count)); }

		internal void Load(string path)
		{
			Nodes.Clear();
			string text = File.ReadAllText(path, Encoding.UTF8).Replace("\r\n", "\n");
			if (text.EndsWith("\n"))
				text = text.Substring(0, text.Length - 1);
			foreach (string line in text.Split('\n'))
			{
				int pos = 0;
				foreach (Match m in rePicture.Matches(line))
				{
					AddText(line.Substring(pos, m.Index - pos));
					Nodes.Add(new Node { C = PictureChar, Picture = InlineShape.FromAttributes(m.Groups[1].Value) });
					pos = m.Index + m.Length;
				}
				AddText(line.Substring(pos));
				Nodes.Add(new Node { C = ParagraphMark });
			}
		}

		void AddText(string s)
		{
			foreach (char c in s)
				Nodes.Add(new Node { C = c });
		}

		static readonly Regex rePicture = new Regex(@"\[picture((?:\s+\w+=""[^""]*"")*)\s*\]", RegexOptions.Compiled);

		internal string ToPlainFile()
		{
			var sb = new StringBuilder();
			foreach (Node n in Nodes)
			{
				if (n.Picture != null)
					sb.Append(n.Picture.ToAttributeText());
				else if (n.C == ParagraphMark)
					sb.Append('\n');
				else
					sb.Append(n.C);
			}
			return sb.ToString();
		}
	}

	internal interface IRangePositions
	{
		void Shift(int start, int end, int delta);
	}

	public class Range : IRangePositions
	{
		internal Document Doc;
		int _start, _end;

		internal Range(Document doc, int start, int end)
		{
			Doc = doc;
			SetRange(start, end);
			doc.Register(this);
		}

		public Application Application { get { return Doc.Application; } }
		public Document Document { get { return Doc; } }
		public int Start { get { return _start; } set { _start = Doc.Clamp(value); if (_end < _start) _end = _start; } }
		public int End { get { return _end; } set { _end = Doc.Clamp(value); if (_start > _end) _start = _end; } }
		public string Text
		{
			get { return Doc.GetText(_start, _end); }
			set
			{
				var nodes = new List<Node>();
				foreach (char c in value ?? "")
					nodes.Add(new Node { C = c == '\n' ? Document.ParagraphMark : c });
				Doc.Replace(_start, _end, nodes, this);
				_end = _start + nodes.Count;
			}
		}

		public InlineShapes InlineShapes { get { return new InlineShapes(this); } }

		public void SetRange(int Start, int End)
		{
			_start = Doc.Clamp(Math.Min(Start, End));
			_end = Doc.Clamp(Math.Max(Start, End));
		}

		public void Select()
		{
			Selection sel = Doc.Application.Selection;
			sel.Document = Doc;
			sel.SetRange(_start, _end);
		}

		public void Copy()
		{
			Application.ClipboardNodes = Doc.GetNodes(_start, _end);
			Application.ClipboardText = Doc.GetText(_start, _end).Replace(Document.ParagraphMark.ToString(), Environment.NewLine);
			try
			{
				System.Windows.Forms.Clipboard.SetText(Application.ClipboardText.Length > 0 ? Application.ClipboardText : " ");
			}
			catch (Exception)
			{
				// the stand-in's own clipboard still holds it
			}
		}

		public void Paste()
		{
			var nodes = new List<Node>();
			if (Application.ClipboardNodes != null)
				foreach (Node n in Application.ClipboardNodes)
					nodes.Add(n.Clone());
			Doc.Replace(_start, _end, nodes, this);
			_end = _start + nodes.Count;
		}

		public int Delete([Optional] ref object Unit, [Optional] ref object Count)
		{
			int start = _start, end = _end;
			if (start == end)
			{
				int count = Count is int c ? c : 1;
				end = Doc.Clamp(start + count);
			}
			Doc.Replace(start, end, new List<Node>(), this);
			_start = _end = start;
			return end - start;
		}

		public void Collapse([Optional] ref object Direction)
		{
			bool toEnd = Direction is WdCollapseDirection d ? d == WdCollapseDirection.wdCollapseEnd : (Direction is int i && i == 0);
			if (toEnd)
				_start = _end;
			else
				_end = _start;
		}

		public int Expand([Optional] ref object Unit)
		{
			WdUnits unit = Unit is WdUnits u ? u : (Unit is int i ? (WdUnits)i : WdUnits.wdWord);
			int oldLen = _end - _start;
			switch (unit)
			{
				case WdUnits.wdCharacter:
					if (_start == _end)
						_end = Doc.Clamp(_end + 1);
					break;
				case WdUnits.wdParagraph:
					if (_start >= Doc.Nodes.Count)
						break;
					int s = _start;
					while (s > 0 && Doc.Nodes[s - 1].C != Document.ParagraphMark)
						s--;
					int e = Math.Max(_end, _start);
					if (e > _start && Doc.Nodes[e - 1].C == Document.ParagraphMark)
						e--;
					while (e < Doc.Nodes.Count && Doc.Nodes[e].C != Document.ParagraphMark)
						e++;
					if (e < Doc.Nodes.Count)
						e++;
					_start = s;
					_end = e;
					break;
				case WdUnits.wdStory:
					_start = 0;
					_end = Doc.Nodes.Count;
					break;
				default:
					// the stand-in has no tables, words or sentences: the range stays
					break;
			}
			return (_end - _start) - oldLen;
		}

		void IRangePositions.Shift(int start, int end, int delta)
		{
			_start = ShiftPos(_start, start, end, delta);
			_end = ShiftPos(_end, start, end, delta);
		}

		internal static int ShiftPos(int p, int start, int end, int delta)
		{
			if (p >= end && !(p == start && p == end))
				return p + delta;
			if (p > start)
				return Math.Max(start, Math.Min(p, end + delta));
			return p;
		}
	}

	public class Selection : IRangePositions
	{
		readonly Application _app;
		internal Document Document;
		int _start, _end;

		internal Selection(Application app) { _app = app; }

		public Application Application { get { return _app; } }
		public int Start { get { return _start; } }
		public int End { get { return _end; } }
		public Find Find { get { return new Find(this); } }

		public string Text
		{
			get { return Document != null ? Document.GetText(_start, _end) : ""; }
			set
			{
				var nodes = new List<Node>();
				foreach (char c in value ?? "")
					nodes.Add(new Node { C = c == '\n' ? Document.ParagraphMark : c });
				Document.Replace(_start, _end, nodes, this);
				_end = _start + nodes.Count;
			}
		}

		internal void SetRange(int start, int end)
		{
			_start = start;
			_end = end;
		}

		void IRangePositions.Shift(int start, int end, int delta)
		{
			_start = Range.ShiftPos(_start, start, end, delta);
			_end = Range.ShiftPos(_end, start, end, delta);
		}
	}

	/// <summary>Find of the selection (the program reaches it by late binding).</summary>
	public class Find
	{
		readonly Selection _sel;

		internal Find(Selection sel)
		{
			_sel = sel;
			Replacement = new Replacement();
		}

		public Replacement Replacement { get; private set; }
		public string Text { get; set; }
		public bool Forward { get; set; }
		public WdFindWrap Wrap { get; set; }
		public bool Format { get; set; }
		public bool MatchCase { get; set; }
		public bool MatchWholeWord { get; set; }
		public bool MatchByte { get; set; }
		public bool MatchAllWordForms { get; set; }
		public bool MatchSoundsLike { get; set; }
		public bool MatchWildcards { get; set; }
		public bool MatchFuzzy { get; set; }

		public void ClearFormatting() { }

		/// <summary>Finds Text within the selection; "^g" is any graphic. On success the selection is the match.</summary>
		public bool Execute([Optional] ref object FindText, [Optional] ref object MatchCase, [Optional] ref object MatchWholeWord,
			[Optional] ref object MatchWildcards, [Optional] ref object MatchSoundsLike, [Optional] ref object MatchAllWordForms,
			[Optional] ref object Forward, [Optional] ref object Wrap, [Optional] ref object Format, [Optional] ref object ReplaceWith,
			[Optional] ref object Replace, [Optional] ref object MatchKashida, [Optional] ref object MatchDiacritics,
			[Optional] ref object MatchAlefHamza, [Optional] ref object MatchControl)
		{
			string text = FindText as string ?? Text;
			Document doc = _sel.Document;
			if (doc == null || string.IsNullOrEmpty(text))
				return false;
			int start = _sel.Start, end = _sel.End;
			if (text == "^g")
			{
				for (int i = start; i < end && i < doc.Nodes.Count; i++)
					if (doc.Nodes[i].Picture != null)
					{
						_sel.SetRange(i, i + 1);
						return true;
					}
				return false;
			}
			string s = doc.GetText(start, end);
			int index = s.IndexOf(text, StringComparison.Ordinal);
			if (index < 0)
				return false;
			_sel.SetRange(start + index, start + index + text.Length);
			return true;
		}
	}

	public class Replacement
	{
		public string Text { get; set; }
		public void ClearFormatting() { }
	}

	public class InlineShapes : IEnumerable
	{
		readonly Range _range;

		internal InlineShapes(Range range) { _range = range; }

		public int Count
		{
			get
			{
				int n = 0;
				foreach (InlineShape s in this) n++;
				return n;
			}
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = _range.Start; i < _range.End; i++)
				if (_range.Doc.Nodes[i].Picture != null)
					yield return _range.Doc.Nodes[i].Picture;
		}

		public InlineShape AddPicture(string FileName, [Optional] ref object LinkToFile, [Optional] ref object SaveWithDocument, [Optional] ref object Range)
		{
			if (!File.Exists(FileName))
				throw new COMException("The file could not be found: " + FileName, unchecked((int)0x800A13E9));
			bool link = LinkToFile is bool l && l;
			bool embed = !link || !(SaveWithDocument is bool s) || s;
			var shape = new InlineShape
			{
				SourceFullName = FileName,
				LinkToFile = link,
				SaveWithDocument = embed,
				Data = embed ? File.ReadAllBytes(FileName) : null,
			};
			Microsoft.Office.Interop.Word.Range target = Range as Microsoft.Office.Interop.Word.Range ?? _range;
			target.Doc.Replace(target.Start, target.End, new List<Node> { new Node { C = Document.PictureChar, Picture = shape } }, target);
			target.SetRange(target.Start, target.Start + 1);
			return shape;
		}
	}

	public class InlineShape
	{
		public float ScaleHeight { get; set; } = 100f;
		public float ScaleWidth { get; set; } = 100f;
		/// <summary>The picture file (for a link: the linked file).</summary>
		public string SourceFullName { get; internal set; }
		public bool LinkToFile { get; internal set; }
		public bool SaveWithDocument { get; internal set; }
		/// <summary>The picture's bytes kept in the document (null for a link only).</summary>
		public byte[] Data { get; internal set; }
		/// <summary>A placeholder graphic from a template.</summary>
		public bool IsPlaceholder { get { return SourceFullName == null && Data == null; } }

		internal InlineShape Clone() { return (InlineShape)MemberwiseClone(); }

		internal string ToAttributeText()
		{
			if (IsPlaceholder)
				return "[picture]";
			var sb = new StringBuilder("[picture");
			sb.AppendFormat(" src=\"{0}\"", SourceFullName);
			sb.AppendFormat(" link=\"{0}\"", LinkToFile ? "true" : "false");
			sb.AppendFormat(" embedded=\"{0}\"", Data != null ? "true" : "false");
			sb.AppendFormat(" scale=\"{0}\"", ScaleWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
			if (Data != null)
				sb.AppendFormat(" data=\"{0}\"", Convert.ToBase64String(Data));
			sb.Append("]");
			return sb.ToString();
		}

		static readonly Regex reAttr = new Regex(@"(\w+)=""([^""]*)""", RegexOptions.Compiled);

		internal static InlineShape FromAttributes(string attributes)
		{
			var shape = new InlineShape();
			foreach (Match m in reAttr.Matches(attributes ?? ""))
			{
				string v = m.Groups[2].Value;
				switch (m.Groups[1].Value)
				{
					case "src": shape.SourceFullName = v; break;
					case "link": shape.LinkToFile = v == "true"; break;
					case "data": shape.Data = Convert.FromBase64String(v); shape.SaveWithDocument = true; break;
					case "scale":
						float f;
						if (float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f))
							shape.ScaleWidth = shape.ScaleHeight = f;
						break;
				}
			}
			return shape;
		}
	}

	/// <summary>Add-ins Word loads: the templates in its startup folder.</summary>
	public class AddIns : IEnumerable
	{
		readonly string _startupPath;

		internal AddIns(string startupPath) { _startupPath = startupPath; }

		public int Count { get { return List().Count; } }

		List<AddIn> List()
		{
			var list = new List<AddIn>();
			foreach (string file in Directory.GetFiles(_startupPath))
			{
				string ext = System.IO.Path.GetExtension(file).ToLowerInvariant();
				if (ext == ".dot" || ext == ".dotm" || ext == ".dotx")
					list.Add(new AddIn(_startupPath, System.IO.Path.GetFileName(file)));
			}
			return list;
		}

		public IEnumerator GetEnumerator() { return List().GetEnumerator(); }
	}

	public class AddIn
	{
		internal AddIn(string path, string name)
		{
			Path = path;
			Name = name;
			Installed = true;
		}

		public string Path { get; private set; }
		public string Name { get; private set; }
		public bool Installed { get; set; }

		/// <summary>Removes the add-in from Word's list (the file stays, as in Word).</summary>
		public void Delete()
		{
			Installed = false;
		}
	}
}
