/*
 * Loads localized sentence templates from an embedded XML resource and turns recorded user actions
 * into sentences. TextGenerators holds every language set: Load deserializes and validates them,
 * and Default or Find picks a set for a culture by walking up its parent cultures.
 * TextGenerator.Current loads once and caches the chosen set. Each action method picks a format by
 * button, state or number of arguments and fills it with target and parent text. MakeSentence then
 * capitalizes the first letter and appends the end-of-sentence text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using Solveto;

namespace ClickRecorder
{
    [XmlRoot("sets")]
    public class TextGenerators
    {
        [XmlElement("set")]
        public TextGenerator[]? Generators;

        /// <summary>
        /// Throws InvalidDataException for a missing or empty set list or a null entry. Validating
        /// each set also assigns its DefaultTarget, so sets must come through Load before target
        /// lookups work.
        /// </summary>
        internal static TextGenerators Load()
        {
            Stream stream = ResourceLoader.OpenStream(typeof(TextGenerators), "TextSet.xml", true);
            // The using block disposes the stream even when deserialization or validation throws.
            using (stream)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TextGenerators));
                TextGenerators textGenerators = (TextGenerators)serializer.Deserialize(stream)!;

                if (textGenerators == null || textGenerators.Generators == null || textGenerators.Generators.Length <= 0)
                {
                    Logging.Fail("TextSet.xml");
                    throw new InvalidDataException();
                }

                foreach (TextGenerator gen in textGenerators.Generators)
                {
                    if (gen == null)
                        throw new InvalidDataException();
                    gen.Validate();
                }
                return textGenerators;
            }
        }

        public TextGenerator Default
        {
            get
            {
                // Prefers the set that matches the installed UI culture or one of its parents.
                // Otherwise it takes what GetFirst returns from the array, and throws if that is
                // null.
                TextGenerator? generator = this.Find(System.Globalization.CultureInfo.InstalledUICulture);
                if (generator != null)
                    return generator;

                generator = Solveto.Collection.CollectionHelper.GetFirst<TextGenerator>(Generators!);
                if (generator != null)
                    return generator;

                throw new InvalidDataException();
            }
        }

        public TextGenerator? Find(System.Globalization.CultureInfo culture)
        {
            Logging.ValidateArgumentIsNotNull(culture, "culture");
            TextGenerator[]? generators = this.Generators;
            if (generators == null)
                return null;

            // Example: for fr-CA the loop tries fr-CA, then fr, then the invariant culture, after
            // which the equality check ends the loop.
            do
            {
                foreach (TextGenerator gen in generators)
                {
                    if (gen.EqualsCulture(culture))
                        return gen;
                }

                if (culture.Equals(culture.Parent))
                    break;  // the invariant culture is its own parent
                culture = culture.Parent;
            }
            while (culture != null);
            
            return null;
        }
    }

    /// <summary>
    /// One language's templates, filled from a set element; the arrays must have the exact lengths
    /// Validate checks.
    /// </summary>
    public class TextGenerator
    {
        /// <summary>
        /// Assigned only by Current after the first load and never reset, so later changes to the
        /// UI culture are not picked up.
        /// </summary>
        private static TextGenerator? _Current;

        #region formats

        [XmlElement("unknown")]
        public string UnknownName = null!;

        [XmlElement("endOfSentence")]
        public string? EndOfSentence;

        /// <summary>
        /// Indexed by button id; each entry receives the 1-based button number as {0}.
        /// </summary>
        [XmlElement("button")]
        public string[] ButtonNames = null!;

        [XmlElement("mouseDown")]
        public string MouseDownFormat = null!;

        [XmlElement("mouseUp")]
        public string MouseUpFormat = null!;

        [XmlElement("click")]
        public string[] ClickFormats = null!;

        [XmlElement("doubleClick")]
        public string[] DoubleClickFormats = null!;

        [XmlElement("menuClick")]
        public string[] MenuClickFormats = null!;

        [XmlElement("setValue")]
        public string SetValueFormat = null!;

        [XmlElement("setState")]
        public string[] SetStateFormats = null!;

        [XmlElement("menuStart")]
        public string? MenuStartText;

        [XmlElement("menuEnd")]
        public string? MenuEndText;

        [XmlElement("menuPopupStart")]
        public string MenuPopupStartFormat = null!;

        [XmlElement("menuPopupEnd")]
        public string? MenuPopupEndText;

        [XmlElement("dialogStart")]
        public string[] DialogStartFormats = null!;

        [XmlElement("dialogEnd")]
        public string? DialogEndText;

        [XmlElement("drag")]
        public string[] DragFormats = null!;

        [XmlElement("choose")]
        public string ChooseFormat = null!;

        [XmlElement("keyPress")]
        public string KeyPressFormat = null!;

        [XmlElement("target")]
        public Target[] Targets = null!;

        /// <summary>
        /// Assigned by Validate from the entry whose role is AccessibleItem.DefaultRole; FindTarget
        /// and the parent formatting fall back to it.
        /// </summary>
        public Target DefaultTarget = null!;

        [XmlElement("menuItemParent")]
        public string[] MenuItemParentFormats = null!;

        [XmlElement("listItemParent")]
        public string ListItemParentFormat = null!;

        #endregion

        [XmlIgnore]
        public System.Globalization.CultureInfo CultureInfo = System.Globalization.CultureInfo.InvariantCulture;

        public static TextGenerator Current
        {
            get
            {
                TextGenerator? textGenerator = _Current;
                if (textGenerator == null)
                {
                    TextGenerators textGenerators = TextGenerators.Load();
                    textGenerator = textGenerators.Default;
                    if (textGenerator == null)
                        throw new InvalidDataException();
                    Logging.Verbose("TextGenerator.Current={0}", textGenerator);
                    _Current = textGenerator;
                }
                return textGenerator;
            }
        }

        public override string ToString()
        {
            return String.Format("{0}[Language=\"{1}\"]", GetType(), this.Language)!;
        }

        /// <summary>
        /// Strings must be non-empty, and arrays must have exactly the listed length with no empty
        /// entry; otherwise ArgumentNullException is thrown, even for a wrong length.
        /// </summary>
        internal void Validate()
        {
            Logging.Verbose("{0}", this);

            Validate("UnknownName", this.UnknownName);
            Validate("ButtonNames", this.ButtonNames, 3);
            Validate("MouseDownFormat", this.MouseDownFormat);
            Validate("MouseUpFormat", this.MouseUpFormat);
            Validate("ClickFormats", this.ClickFormats, 3);
            Validate("DoubleClickFormats", this.DoubleClickFormats, 3);
            Validate("MenuClickFormats", this.MenuClickFormats, 2);
            Validate("SetValueFormat", this.SetValueFormat);
            Validate("SetStateFormats", this.SetStateFormats, 2);
            Validate("MenuStartText", this.MenuStartText!);
            Validate("MenuEndText", this.MenuEndText!);
            Validate("MenuPopupStartFormat", this.MenuPopupStartFormat);
            Validate("MenuPopupEndText", this.MenuPopupEndText!);
            Validate("DialogStartFormats", this.DialogStartFormats, 3);
            Validate("DialogEndText", this.DialogEndText!);
            Validate("DragFormats", this.DragFormats, 3);
            Validate("ChooseFormat", this.ChooseFormat);
            Validate("KeyPressFormat", this.KeyPressFormat);
            Logging.Assert(Targets != null, "Targets");
            Logging.Assert(Targets.Length > 0, "Targets");
            // Must run before any GetTargetName call, because FindTarget returns DefaultTarget for
            // roles with no entry of their own.
            this.DefaultTarget = Target.Find(Targets, AccessibleItem.DefaultRole)!;
            Logging.Assert(DefaultTarget != null, "DefaultTarget");
            // Formats a sample name for every role into the trace; the null name becomes
            // UnknownName inside FormatTargetName.
            foreach (AccessibleRole role in Enum.GetValues(typeof(AccessibleRole)))
            {
                Logging.Verbose("{0}={1}", role, GetTargetName(null, role, null));
            }
        }

        private static void Validate(string name, string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                Logging.Fail(name);
                throw new ArgumentNullException(name);
            }
        }

        private static void Validate(string name, string[] value, int length)
        {
            if (value == null)
            {
                Logging.Fail(name);
                throw new ArgumentNullException(name);
            }
            if (value.Length != length)
            {
                // Example: a ClickFormats array with two entries is reported as
                // "ClickFormats.Length=2".
                name = String.Format("{0}.Length={1}", name, value.Length)!;
                Logging.Fail(name);
                throw new ArgumentNullException(name);
            }
            for (int i = 0; i < value.Length; i++)
            {
                if (String.IsNullOrEmpty(value[i]))
                {
                    name = String.Format("{0}[{1}]", name, i)!;
                    Logging.Fail(name);
                    throw new ArgumentNullException(name);
                }
            }
        }

        /// <summary>
        /// Serialized as the culture name. Setting it builds a CultureInfo, so a name CultureInfo
        /// rejects throws while the set is read.
        /// </summary>
        [XmlAttribute("language")]
        public string? Language
        {
            get
            {
                System.Globalization.CultureInfo culture = this.CultureInfo;
                if (culture == null)
                    return null!;

                return culture.Name;
            }
            set
            {
                this.CultureInfo = new System.Globalization.CultureInfo(value);
            }
        }

        public bool EqualsCulture(System.Globalization.CultureInfo comparand)
        {
            Logging.ValidateArgumentIsNotNull(comparand, "comparand");
            System.Globalization.CultureInfo? culture = this.CultureInfo;
            if (culture == null)
            {
                Logging.Fail("{0}.CultureInfo", this);
                return false;
            }
            
            // Matches on LCID or on the name ignoring case, so "en-us" in the XML equals en-US.
            if (culture.LCID == comparand.LCID || String.Equals(culture.Name, comparand.Name, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        #region GetButtonName

        public string GetButtonName(int buttonId)
        {
            string[]? buttonNames = this.ButtonNames;
            Logging.Assert(buttonNames != null && buttonNames.Length > 0, "ButtonNames");
            // Clamps the id into 0..Length-1 so higher ids reuse the last name, while the template
            // still gets the real number. With three names, buttonId 4 uses ButtonNames[2] filled
            // with 5.
            int index = Math.Max(Math.Min(buttonId, buttonNames.Length - 1), 0);
            string? buttonName = buttonNames[index];
            Logging.Assert(!String.IsNullOrEmpty(buttonName), "ButtonNames[{0}]", index);

            return String.Format(buttonName!, buttonId + 1)!;
        }

        #endregion

        #region text formatting

        public string MouseDown(string? target, string? targetParent, int buttonId)
        {
            string button = GetButtonName(buttonId);
            // Unlike Click, a null target is not replaced by UnknownName; String.Format renders it
            // as empty.
            return this.MakeSentence(this.MouseDownFormat, target, targetParent, button);
        }

        public string MouseUp(string? target, string? targetParent, int buttonId)
        {
            string button = GetButtonName(buttonId);
            return this.MakeSentence(this.MouseUpFormat, target, targetParent, button);
        }

        public string Click(string? target, string? targetParent, int buttonId)
        {
            return Click(target, targetParent, buttonId, ClickFormats);
        }

        public string DoubleClick(string? target, string? targetParent, int buttonId)
        {
            return Click(target, targetParent, buttonId, DoubleClickFormats);
        }

        public string MenuClick(string? target, string? targetParent, int buttonId)
        {
            return Click(target, targetParent, buttonId, MenuClickFormats);
        }

        private string Click(string? target, string? targetParent, int buttonId, string[] formats)
        {
            if (target == null)
                target = UnknownName;
            // Only the upper bound is clamped. With the two MenuClickFormats, buttonId 2 uses
            // formats[1].
            int index = Math.Min(buttonId, formats.Length - 1);
            string format = formats[index];
            // The format receives the target as {0}, the parent text as {1} and the button name as
            // {2}.
            return this.MakeSentence(format, target, targetParent, GetButtonName(buttonId));
        }

        public string Drag()
        {
            return Drag(null, null);
        }

        public string Drag(string? target)
        {
            return Drag(target, null);
        }

        public string Drag(string? from, string? to)
        {
            // A lone destination is moved into the source slot so the one-endpoint format applies.
            if (to != null && from == null)
            {
                from = to;
                to = null;
            }
            // Chooses by how many endpoints are known: both use DragFormats[2], one uses [1], and
            // none uses [0].
            int length = DragFormats.Length;
            if (to != null && length >= 3)
            {
                string format = DragFormats[2];
                return this.MakeSentence(format, from, to);
            }
            if (from != null && length >= 2)
            {
                string format = DragFormats[1];
                return this.MakeSentence(format, from);
            }
            return this.MakeSentence(DragFormats[0]);
        }

        public string KeyPress(string? keyName)
        {
            // A null key name is replaced by UnknownName.
            if (keyName == null)
                keyName = UnknownName;
            return this.MakeSentence(this.KeyPressFormat, keyName);
        }

        public string Choose(string? target, string? targetParent)
        {
            return this.MakeSentence(this.ChooseFormat, target, targetParent);
        }

        public string SetValue(string? target, string? targetParent, string value)
        {
            return this.MakeSentence(this.SetValueFormat, target, targetParent, value);
        }

        public string SetValue(string? target, string? targetParent, bool state)
        {
            // SetStateFormats[0] is for false and [1] is for true; each gets only the target and
            // parent text.
            string format = state ? SetStateFormats[1] : SetStateFormats[0];
            return this.MakeSentence(format, target, targetParent);
        }

        public string MenuStart()
        {
            return this.MakeSentence(MenuStartText!);
        }

        public string MenuEnd()
        {
            return this.MakeSentence(MenuEndText!);
        }

        public string MenuPopupStart(string? target)
        {
            return this.MakeSentence(this.MenuPopupStartFormat, target);
        }

        public string MenuPopupEnd()
        {
            return this.MakeSentence(MenuPopupEndText!);
        }

        /// <summary>
        /// Without a name the generic format [0] is used. With a name, [2] is for message boxes and
        /// [1] for other dialogs.
        /// </summary>
        public string DialogStart(string? name, bool isMessageBox)
        {
            if (name == null)
                return this.MakeSentence(DialogStartFormats[0]);
            string format = DialogStartFormats[isMessageBox ? 2 : 1];
            return this.MakeSentence(format, name);
        }

        public string DialogEnd()
        {
            return this.MakeSentence(DialogEndText!);
        }

		public string GetTargetName(string? name, AccessibleRole role, string roleName)
		{
			// Uses the entry for the role, or DefaultTarget; no parent text is produced here.
			Target t = FindTarget(role);
			return t.FormatTargetName(this, name!, role, roleName);
		}

		/// <summary>
		/// Item 0 is the element itself, and the rest are its ancestors, used for parentText. A
		/// null or empty list gives UnknownName and null parent text.
		/// </summary>
		public string GetTargetName(IList<AccessibleItem> items, out string? parentText)
		{
			parentText = null;
			if (items == null || items.Count == 0)
				return UnknownName;

			AccessibleItem item = items[0];
			Target t = FindTarget(item.Role);

			string? name = t.FormatTargetName(this, item);
			parentText = t.FormatParentName(this, items);

			return name;
		}

		private Target FindTarget(AccessibleRole role)
		{
			// The first entry with a matching role wins; otherwise the default target is returned.
			Target? target = Target.Find(Targets, role);
			if (target != null)
				return target;

			Logging.Assert(DefaultTarget != null, "DefaultTarget");

			return DefaultTarget;
		}

		#endregion

        public string MakeSentence(string format, params object?[]? args)
        {
            Logging.ValidateArgumentIsNotNullNorEmpty(format, "format");

            StringBuilder? value;
            // The size only sets the initial capacity: format length plus 32, plus 8 per argument.
            // A 20-character format with 3 arguments starts at 76.
            int estimateSize = format.Length + 32;
            // Only an explicit null array skips formatting. A call with extra arguments, even
            // none, still goes through AppendFormat.
            if (args!=null)
            {
                estimateSize += args.Length * 8;
                value = new StringBuilder(estimateSize);
                value.AppendFormat(format, args);
            }
            else
            {
                value = new StringBuilder(estimateSize);
                value.Append(format);
            }
            return MakeSentence(value);
        }

        /// <summary>
        /// Calls with just one string, such as MenuStart or Drag with no endpoints, bind here
        /// rather than to the params overload. The text therefore skips string formatting, and
        /// braces stay as written.
        /// </summary>
        public string MakeSentence(string text)
        {
            Logging.ValidateArgumentIsNotNullNorEmpty(text, "text");

            return MakeSentence(new StringBuilder(text, text.Length + 32));
        }

        private string MakeSentence(StringBuilder? text)
        {
            Logging.ValidateArgumentIsNotNull(text, "text");

            // Only a lowercase first character is changed, using the current culture's rules. For
            // example, "click OK" with EndOfSentence "." becomes "Click OK.".
            if (text.Length > 0 && Char.IsLower(text[0]))
                text[0] = Char.ToUpper(text[0]);

            // A null EndOfSentence leaves the sentence without a closing mark.
            if (EndOfSentence != null)
                text.Append(this.EndOfSentence);
            return text.ToString();
        }
    }
}
