/*
 * Turns recorded UI actions into localized sentences written to a TextWriter. Each public action
 * method first lets Parents write context phrases about the control's enclosing group, list, combo
 * box, menu or message box. It then fills a resource format string through AppendFormatWords and
 * closes the sentence with MakeSentence. AppendFormatWords renders each argument by its type, so a
 * target becomes a bracketed or writer-styled name followed by its role text. Key names come from
 * a 256-slot table read once, from the resources of the culture chain, when the class is first
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using Solveto.Collection;
using System.Collections;
using System.Resources;
using Solveto.IO;
using Solveto.Win32;
using System.Windows.Input;
using System.Windows.Forms;

namespace Solveto.ClickRecorder
{
    public static class TextSettings
    {
        /// <summary>
        /// Culture used to collect key names; falls back to the current UI culture while
        /// TextResources.Culture is unset.
        /// </summary>
        public static CultureInfo CultureInfo
        {
            get
            {
                return TextResources.Culture ?? CultureInfo.CurrentUICulture;
            }
        }

        /// <summary>
        /// ResourceManager returns null for a missing name, and Mouse and GetRoleTextCore rely on
        /// that null to fall back to another name.
        /// </summary>
        public static string GetString(string name)
        {
            var rm = TextResources.ResourceManager;
            return rm.GetString(name);
        }

        /// <summary>
        /// Writes format to output. Literal runs reach the first delegate and are copied as they
        /// are; the second delegate gets text it parses as an index into args. An index at or past
        /// args.Length throws. An argument that is not an Action, AccessibleInfo, TargetInfo or
        /// CaptureTargetItem goes through TextWriter.Write(object), which writes nothing for null,
        /// so a null target simply vanishes from the sentence.
        /// </summary>
        static void AppendFormatWords(TextWriter output, string format, params object[] args)
        {
            StringHelper.ParseFormatString(format, 0,
                delegate(string s, int ich, int cch)
                {
                    var ss = s.Substring(ich, cch);
                    output.Write(ss);
                },
                delegate(string s, int ich, int cch)
                {
                    var ss = s.Substring(ich, cch);
                    var index = int.Parse(ss);
                    var obj = args[index];
                    // Actions are tested first so a caller such as ValueChanged can decide how its
                    // own value is written.
                    var actionWriter = obj as Action;
                    if (actionWriter != null)
                    {
                        actionWriter();
                        return;
                    }
                    var aci = obj as AccessibleInfo;
                    if (aci != null)
                    {
                        TargetName(output, aci);
                        return;
                    }
                    var target = obj as TargetInfo;
                    if (target != null)
                    {
                        TargetName(output, target);
                        return;
                    }
                    // A capture item is rendered through its SourceTargetOrFirstOrDefault target,
                    // using the same TargetInfo path as above.
                    var cti = obj as CaptureTargetItem;
                    if (cti != null)
                    {
                        target = cti.SourceTargetOrFirstOrDefault;
                        TargetName(output, target);
                        return;
                    }
                    output.Write(obj);
                });
        }

        /// <summary>
        /// Called after every sentence so the EnfOfSentences resource separates consecutive
        /// recorded actions.
        /// </summary>
        static void MakeSentence(TextWriter output)
        {
            output.Write(EnfOfSentences);
        }

        /// <summary>
        /// A writer implementing ITextFormatWriter may style the text for type. When the output is
        /// a plain writer, or BeginFormat declines, the text is bracketed instead, e.g. "OK"
        /// becomes "[OK]".
        /// </summary>
        static void FormatUIText(TextWriter output, string value, TextFormatType type)
        {
            var fmtOutput = output as ITextFormatWriter;
            if (fmtOutput != null && fmtOutput.BeginFormat(type))
            {
                output.Write(value);
                fmtOutput.EndFormat();
                return;
            }
            output.Write('[');
            output.Write(value);
            output.Write(']');
        }

        /// <summary>
        /// Strips decoration from the end of a control name, then removes CR and LF and trims. Null
        /// and empty input come back unchanged.
        /// </summary>
        public static string CleanUIName(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            var r = _reCleanName;
            var sr = r.Replace(s, "");
            sr = sr.Replace("\r", "").Replace("\n", "").Trim();
            return sr;
        }

        static readonly char[] _InvalidChars = new char[]
        {
          '\x0000',

          (char)0x0001,
          (char)0x0002,
          (char)0x0003,
          (char)0x0004,
          (char)0x0005,
          (char)0x0006,
          (char)0x0007,
          (char)0x0008,
          (char)0x000B,
          '\x000C', // page break
          (char)0x000E, // Shift Out
          (char)0x000F, // Shift In
          (char)0x0010,
          (char)0x0011,
          (char)0x0012,
          (char)0x0013,
          (char)0x0014,
          (char)0x0015,
          (char)0x0016,
          (char)0x0017,
          (char)0x0018,
          (char)0x0019,
          (char)0x001A,
          (char)0x001B,
          (char)0x001C,
          (char)0x001D,
          (char)0x001E,
          (char)0x001F,

          (char)0xFFFE, // Byte Order Mark (BOM)
          (char)0xFFFF, // Noncharacter for internal use
        };

        /// <summary>
        /// Matches at the end of the name: spaces, an optional one-character accelerator in
        /// parentheses such as "(&amp;N)", an optional "...", an optional colon, and optional tab-
        /// or backspace-led trailing text. Traced: "Name (&amp;N):" loses " (&amp;N):" and becomes
        /// "Name"; "Open..." followed by a tab and "Ctrl+O" loses everything from the dots and
        /// becomes "Open".
        /// </summary>
        static readonly Regex _reCleanName = new Regex(" *(\\(&?.\\))?(\\.\\.\\.)?:?( *[\t\u0008].+)?$", RegexOptions.Compiled);

        /// <summary>
        /// Filled during type initialization, so key names reflect the culture in effect when
        /// TextSettings is first touched and are not refreshed if TextResources.Culture changes
        /// later.
        /// </summary>
        static readonly string[] _KeyNames = CreateKeyNames();

        public static string RemoveInvalidChars(string s)
        {
            return StringHelper.Replace(s, _InvalidChars, '\0');
        }

        /// <summary>
        /// An explicit RoleText on the target wins; otherwise the text comes from its Role and its
        /// AccessibleInfo, which may be null. A null target yields null, so TargetName then writes
        /// no role.
        /// </summary>
        static string GetRoleText(TargetInfo target)
        {
            if (target == null) return null;
            var text = target.RoleText;
            if (!string.IsNullOrEmpty(text))
                return text;

            var role = target.Role;
            var aci = target.AccessibleInfo;
            text = GetRoleTextCore(role, aci);
            return text;
        }

        static string GetRoleText(AccessibleInfo aci)
        {
            var text = aci.RoleText;
            if (!string.IsNullOrEmpty(text))
                return text;

            var role = aci.Role;
            text = GetRoleTextCore(role, aci);
            return text;
        }

        /// <summary>
        /// Refines the Text role from the element's state before the lookup: a linked Text reads as
        /// Link, otherwise a read-only one reads as StaticText, and Linked wins when both are set.
        /// The resource "RoleText" plus the role name, e.g. "RoleTextLink", is tried first, then
        /// Accessible.GetRoleText. With a null aci the role is used unchanged.
        /// </summary>
        static string GetRoleTextCore(AccessibleRole role, AccessibleInfo aci)
        {
            if (aci != null)
            {
                var state = aci.State;
                switch (role)
                {
                    case AccessibleRole.Text:
                        if ((state & AccessibleStates.Linked) != 0)
                        {
                            role = AccessibleRole.Link;
                        }
                        else if ((state & AccessibleStates.ReadOnly) != 0)
                        {
                            role = AccessibleRole.StaticText;
                        }
                        break;
                }

            }

            var outtext = GetString("RoleText" + role.ToString());
            if (outtext != null) return outtext;
            outtext = Accessible.GetRoleText(role);
            return outtext;
        }

        /// <summary>
        /// Null for a null target; otherwise the name cleaned by CleanUIName, so a name made only
        /// of decoration, such as "...", counts as empty.
        /// </summary>
        static string GetTargetName(TargetInfo target)
        {
            if (target == null) return null;
            var text = target.Name;
            text = CleanUIName(text);
            return text;
        }

        static bool IsTargetNameEmpty(TargetInfo target)
        {
            return string.IsNullOrEmpty(GetTargetName(target));
        }

        /// <summary>
        /// Writes the cleaned name, or UnknownTargetName when it is empty, as a UIName, then a
        /// space and the role text if there is any. On a plain writer a button named "OK" yields
        /// "[OK]" followed by the button's role text.
        /// </summary>
        static void TargetName(TextWriter output, TargetInfo target)
        {
            var text = GetTargetName(target);
            if (string.IsNullOrEmpty(text))
                text = UnknownTargetName;
            FormatUIText(output, text, TextFormatType.UIName);

            var roleText = GetRoleText(target);

            if (!string.IsNullOrEmpty(roleText))
            {
                output.Write(' ');
                output.Write(roleText);
            }
        }

        /// <summary>
        /// Same output as the TargetInfo overload, but reads name and role directly from the
        /// element; aci must not be null.
        /// </summary>
        static void TargetName(TextWriter output, AccessibleInfo aci)
        {
            var text = aci.Name;
            text = CleanUIName(text);
            if (string.IsNullOrEmpty(text))
                text = UnknownTargetName;
            FormatUIText(output, text, TextFormatType.UIName);

            var roleText = GetRoleText(aci);

            if (!string.IsNullOrEmpty(roleText))
            {
                output.Write(' ');
                output.Write(roleText);
            }
        }

        /// <summary>
        /// Writes context phrases for the item's source target ahead of the sentence, and returns
        /// that target for the sentence's first argument. A null item or target writes nothing and
        /// returns null. The target's role picks which enclosing controls are named; e.g. a
        /// ListItem names its group, then its combo box, or its list if no combo box is found.
        /// </summary>
        static TargetInfo Parents(TextWriter output, CaptureTargetItem item)
        {
            if (item == null)
                return null;
            var target = item.SourceTargetOrFirstOrDefault;
            if (target == null) return null;
            var role = target.Role;
            switch (role)
            {
                case AccessibleRole.ListItem: // for drop down lists
                    {
                        ParentGroup(output, target);
                        if (!ParentComboBox(output, target))
                            ParentList(output, target);
                    }
                    break;
                case AccessibleRole.MenuItem:
                    // Menu items describe their whole menu path, and the last hot-tracked element
                    // may name the top of an application menu.
                    ParentMenu(output, target, item.LastHotTrackAccessibleInfo);
                    break;
                case AccessibleRole.PushButton:
                    ParentMsgBox(output, target);
                    ParentComboBox(output, target);
                    break;
                case AccessibleRole.Text: // for drop down edits
                    ParentGroup(output, target);
                    ParentComboBox(output, target);
                    break;
                default:
                    ParentGroup(output, target);
                    break;
            }
            return target;
        }

        /// <summary>
        /// The box is named only when the first visible top-level window's role text equals
        /// RoleTextMessageBox, compared ordinally.
        /// </summary>
        static void ParentMsgBox(TextWriter output, TargetInfo target)
        {
            var msgbox = target.FirstVisibleTopLevelWindowOrDefault();
            if (msgbox != null)
            {
                if (msgbox.RoleText == RoleTextMessageBox)
                {
                    AppendFormatWords(output, ParentMsgBoxFormat, msgbox);
                }
            }
        }

        /// <summary>
        /// GetMenuHierarchy lists menus from innermost to outermost, so the loop walks the list
        /// backwards. The outermost menu uses ParentMenu0Format and each deeper one uses
        /// ParentMenuNFormat. E.g. [Recent, File] writes File with the first format, then Recent
        /// with the second.
        /// </summary>
        static void ParentMenu(TextWriter output, TargetInfo target, AccessibleInfo lastHotTrackAccessibleInfo)
        {
            var hierarchy = GetMenuHierarchy(target.Next, lastHotTrackAccessibleInfo);
            if (hierarchy.Count > 0)
            {
                var format = ParentMenu0Format;
                for (var i = hierarchy.Count - 1; i >= 0; i--)
                {
                    var o = hierarchy[i];
                    AppendFormatWords(output, format, o);
                    format = ParentMenuNFormat;
                }
            }
        }

        /// <summary>
        /// Walks the Next chain from the item's parent, skipping entries without AccessibleInfo and
        /// Window entries, and stops at the first role that is neither MenuItem nor MenuPopup. A
        /// MenuPopup is held as menuTop. The following MenuItem is recorded as that popup when the
        /// names match ordinally, otherwise as itself, and either way it clears menuTop. E.g. the
        /// chain MenuPopup "File", MenuItem "File", Client yields [the File popup].
        /// </summary>
        private static List<AccessibleInfo> GetMenuHierarchy(TargetInfo t, AccessibleInfo lastHotTrackAccessibleInfo)
        {
            var accessibleInfoList = new List<AccessibleInfo>();
            AccessibleInfo menuTop = null;
            var endOfMenu = false;
            for (; t != null && !endOfMenu; t = t.Next)
            {
                var aci = t.AccessibleInfo;
                if (aci == null)
                    continue;
                switch (aci.Role)
                {
                    case AccessibleRole.Window:
                        continue;
                    case AccessibleRole.MenuItem:
                        if (menuTop != null && string.Equals(t.Name, menuTop.Name, StringComparison.Ordinal))
                        {
                            accessibleInfoList.Add(menuTop);
                        }
                        else
                        {
                            accessibleInfoList.Add(aci);
                        }
                        menuTop = null;
                        continue;
                    case AccessibleRole.MenuPopup: // application menu
                        menuTop = aci;
                        continue;
                    default:
                        endOfMenu = true;
                        continue;
                }
            }

            // last add the menu click


            if (menuTop != null)
            {
                // A popup still unmatched after the walk closes the list. A last hot-tracked
                // PushButton or MenuItem is added in its place; any other hot-tracked role, or
                // none, adds the popup itself.
                if (lastHotTrackAccessibleInfo != null)
                {
                    switch (lastHotTrackAccessibleInfo.Role)
                    {
                            case AccessibleRole.PushButton:
                            case AccessibleRole.MenuItem:
                                accessibleInfoList.Add(lastHotTrackAccessibleInfo);
                                return accessibleInfoList;
                    }
                }
                accessibleInfoList.Add(menuTop);
            }

            return accessibleInfoList;
        }

        /// <summary>
        /// Fills a 256-slot table, indexed by key code, from resources named "KeyName" plus a Keys
        /// member name; e.g. "KeyNameEnter" fills the slot of Keys.Enter. It reads the culture's
        /// resource set, then each parent's set. A slot already filled is kept, so the most
        /// specific culture wins. A suffix that is not a Keys name makes Enum.Parse throw during
        /// type initialization.
        /// </summary>
        static string[] CreateKeyNames()
        {
            var keyNames = new string[256];

            var cultureInfo = CultureInfo; 
            Logging.Assert(cultureInfo != null, "CultureInfo");

            const string prefix = "KeyName";

            var culturenametest = TextResources.KeyNameEnter;
                                    
            for (; ; )
            {
                ResourceSet resourceSet = TextResources.ResourceManager.GetResourceSet(cultureInfo, true, true);
                if (resourceSet != null)
                {
                    IDictionaryEnumerator dictionaryEnumerator = resourceSet.GetEnumerator();
                    while (dictionaryEnumerator.MoveNext())
                    {
                        var key = (string)dictionaryEnumerator.Key;
                        if (key.StartsWith(prefix))
                        {
                            key = key.Substring(prefix.Length);
                            var keyCode = (Keys)Enum.Parse(typeof(Keys), key);
                            var iKeyCode = (int)keyCode;
                            if (keyNames[iKeyCode] == null)
                            {
                                keyNames[iKeyCode] = (string)dictionaryEnumerator.Value;
                            }
                        }

                    }
                }
                var cultureInfoParent = cultureInfo.Parent;
                // The invariant culture is its own Parent, so the ReferenceEquals test ends the
                // walk there.
                if (cultureInfoParent == null || object.ReferenceEquals(cultureInfo, cultureInfoParent))
                    break;
                cultureInfo = cultureInfoParent;
            }

            return keyNames;
        }

        /// <summary>
        /// True only for keys that have a KeyName resource somewhere in the culture chain; key must
        /// carry no modifier bits.
        /// </summary>
        public static bool IsCaptureKey(Keys key)
        {
            return GetKeyCodeNameToCapture(key) != null;
        }

        /// <summary>
        /// After asserting that no modifier bits are set, it indexes the table. Values outside
        /// 0..255 give null rather than throwing.
        /// </summary>
        private static string GetKeyCodeNameToCapture(Keys key)
        {
            Logging.Assert((key & Keys.Modifiers) == 0, "GetKeyName({0}) has modifiers", key);
            var iKey = (int)key;
            var keyNames = _KeyNames;
            if (iKey < 0 || iKey >= keyNames.Length) return null;
            return keyNames[iKey];
        }

        /// <summary>
        /// Uses the key code's resource name, or else the Keys enum name, then prefixes modifier
        /// names. E.g. Control|S with no KeyNameS resource gives ModifierKeyCtrl, then "S", joined
        /// with "+". For a modifier-only value the key code is 0, so no enum name is added.
        /// </summary>
        public static string GetKeyDisplayName(Keys key)
        {
            var keyCode = key & Keys.KeyCode;
            var name = GetKeyCodeNameToCapture(keyCode);
            if (string.IsNullOrEmpty(name) && keyCode != 0)
                name = keyCode.ToString();
            name = GetKeyNameWithModifiers(name, key);

            return name;
        }

        /// <summary>
        /// Returns name untouched when no modifier bits are set. Otherwise it collects the modifier
        /// names and the key name, if present, and joins them with "+" through
        /// StringHelper.ToString.
        /// </summary>
        private static string GetKeyNameWithModifiers(string name, Keys modifiers)
        {
            if ((modifiers & Keys.Modifiers) == 0)
                return name;
            var keys = new List<string>(4);
            // Modifiers key names always in order Ctrl-Shift-Alt
            if ((modifiers & Keys.Control) != 0)
                keys.Add(ModifierKeyCtrl);
            if ((modifiers & Keys.Shift) != 0)
                keys.Add(ModifierKeyShift);
            if ((modifiers & Keys.Alt) != 0)
                keys.Add(ModifierKeyAlt);
            if (!string.IsNullOrEmpty(name))
                keys.Add(name);
            return StringHelper.ToString(keys, "+");
        }

        /// <summary>
        /// Writes one sentence: KeyPressFormat with the display name, e.g. of Control|S, as its
        /// only argument.
        /// </summary>
        public static void KeyPress(TextWriter output, Keys key)
        {
            var value = GetKeyDisplayName(key);

            AppendFormatWords(output, KeyPressFormat, value);
            MakeSentence(output);
        }

        /// <summary>
        /// Buttons 0 and 1 have their own resource strings; any other index, e.g. 2, is formatted
        /// into MouseButtonFormat.
        /// </summary>
        public static string GetMouseButtonName(int index)
        {
            switch (index)
            {
                case 0: return MouseButton0;
                case 1: return MouseButton1;
            }
            return string.Format(MouseButtonFormat, index);
        }

        /// <summary>
        /// The sentence order is fixed: parent context from Parents, then the modifier phrase, then
        /// the action. The action format is looked up by name, first with the button id, e.g.
        /// "MouseClick1Format", then without it, e.g. "MouseClickFormat". Any type other than the
        /// four mouse types goes to Logging.Fail and returns before the action sentence. The format
        /// gets the target as argument 0 and the button name as argument 1.
        /// </summary>
        public static void Mouse(TextWriter output, CaptureItemType type, CaptureTargetItem item, int buttonId, Keys modifierKeys)
        {
            var hotTrackTarget = Parents(output, item);

            // Only modifier bits are expected here; the assertion flags a key code mixed in.
            if (modifierKeys != 0)
            {
                Logging.Assert((modifierKeys & Keys.KeyCode) == 0, "{0}", modifierKeys);
                var modifiers = GetKeyDisplayName(modifierKeys);
                AppendFormatWords(output, MouseModifierKeyFormat, modifiers);
            }

            string fmt;
            switch (type)
            {
                case CaptureItemType.MouseDown:
                case CaptureItemType.MouseUp:
                case CaptureItemType.MouseClick:
                case CaptureItemType.MouseDoubleClick:
                    fmt = GetString(type.ToString() + buttonId + "Format");
                    if (fmt == null)
                    {
                        fmt = GetString(type.ToString() + "Format");
                        if (fmt == null)
                        {
                            Logging.Fail("{0}", type);
                            return;
                        }
                    }
                    break;
                default:
                    Logging.Fail("{0}", item);
                    return;
            }

            var button = GetMouseButtonName(buttonId);
            AppendFormatWords(output, fmt, hotTrackTarget, button);
            MakeSentence(output);
        }

        /// <summary>
        /// The assertions expect from to be a MouseDown and to a MouseUp. The same target at both
        /// ends is named once, and only a to uses the target format. Different targets, or a
        /// missing to, use the from-to format, where a null to renders as nothing. With neither
        /// end, MouseDragNoTarget is written.
        /// </summary>
        public static void MouseDrag(TextWriter output, CaptureTargetItem from, CaptureTargetItem to)
        {
            if (from != null)
            {
                Logging.Assert(from.CaptureType == CaptureItemType.MouseDown, "from={0}", from);
                if (to != null && from.IsTargetSame(to))
                {
                    Logging.Assert(to.CaptureType == CaptureItemType.MouseUp, "to={0}", to);
                    AppendFormatWords(output, MouseDragTargetFormat, to);
                }
                else
                {
                    AppendFormatWords(output, MouseDragFromToFormat, from, to);
                }
            }
            else if (to != null)
            {
                Logging.Assert(to.CaptureType == CaptureItemType.MouseUp, "to={0}", to);
                AppendFormatWords(output, MouseDragTargetFormat, to);
            }
            else
            {
                output.Write(MouseDragNoTarget);
            }

            MakeSentence(output);
        }

        /// <summary>
        /// Context comes first, then the selected or cleared format with the target as argument 0.
        /// </summary>
        public static void CheckBoxChanged(TextWriter output, CaptureTargetItem item, bool value)
        {
            var hotTrackTarget = Parents(output, item);

            var format = value ? CheckBoxSelectedFormat : CheckBoxClearedFormat;

            AppendFormatWords(output, format, hotTrackTarget);
            MakeSentence(output);
        }

        /// <summary>
        /// item must not be null here, unlike in Parents, because its AccessibleInfoList is read. A
        /// read-only first element picks ValueChangedReadOnlyFormat and an editable Text element
        /// picks ValueChangedTextFormat. Other roles, no element, or an empty resource fall back to
        /// ValueChangedFormat.
        /// </summary>
        public static void ValueChanged(TextWriter output, CaptureTargetItem item, string value)
        {
            var hotTrackTarget = Parents(output, item);

            var format = (string)null;
            var elem = item.AccessibleInfoList.FirstOrDefault();

            if (elem != null)
            {
                if (elem.IsReadOnly)
                {
                    format = ValueChangedReadOnlyFormat;
                }
                else
                {
                    var role = elem.Role;
                    switch (role)
                    {
                        case AccessibleRole.Text:
                            format = ValueChangedTextFormat;
                            break;
                    }
                }
            }

            if (string.IsNullOrEmpty(format))
                format = ValueChangedFormat;

            // Passing the value as an Action makes AppendFormatWords run it, so the value is
            // styled as a UIValue or bracketed instead of being written raw.
            Action valueWriter = delegate
            {
                FormatUIText(output, value, TextFormatType.UIValue);
            };

            AppendFormatWords(output, format, hotTrackTarget, valueWriter);
            MakeSentence(output);
        }

        /// <summary>
        /// Names the first visible top-level window found from target. If none is found the
        /// assertion reports it, and the null argument renders as nothing.
        /// </summary>
        public static void DialogStart(TextWriter output, TargetInfo target)
        {
            var msgbox = target.FirstVisibleTopLevelWindowOrDefault();
            Logging.Assert(msgbox != null, "DialogStart: No window after {0}", target);
            var format = DialogStartFormat;
            AppendFormatWords(output, format, msgbox);
            MakeSentence(output);
        }

        public static void DialogEnd(TextWriter output)
        {
            output.Write(DialogEndFormat);
            MakeSentence(output);
        }

        public static void MenuStart(TextWriter output)
        {
            output.Write(MenuStartFormat);
            MakeSentence(output);
        }

        public static void MenuEnd(TextWriter output)
        {
            output.Write(MenuEndFormat);
            MakeSentence(output);
        }

        /// <summary>
        /// target is rendered through TargetName, so an empty name shows as UnknownTargetName with
        /// its role text.
        /// </summary>
        public static void MenuPopupStart(TextWriter output, TargetInfo target)
        {
            var format = MenuPopupStartFormat;
            AppendFormatWords(output, format, target);
            MakeSentence(output);
        }

        public static void MenuPopupEnd(TextWriter output)
        {
            output.Write(MenuPopupEndFormat);
            MakeSentence(output);
        }

        /// <summary>
        /// A menu click is phrased like any mouse click; Parents adds the menu path when the item's
        /// target is a MenuItem.
        /// </summary>
        public static void MenuClick(TextWriter output, CaptureTargetItem item, int buttonId, Keys modifierKeys)
        {
            Mouse(output, CaptureItemType.MouseClick, item, buttonId, modifierKeys);
        }

        /// <summary>
        /// Only the nearest List before the first top-level window is considered, and it is named
        /// only when its cleaned name is non-empty.
        /// </summary>
        static void ParentList(TextWriter output, TargetInfo target)
        {
            for (var t = target.Next; t != null && !t.IsTopLevelWindow; t = t.Next)
            {
                var role = t.Role;
                if (role == AccessibleRole.List)
                {
                    if (!IsTargetNameEmpty(t))
                    {
                        AppendFormatWords(output, ParentListFormat, t);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Works like ParentList but for ComboBox, reusing ParentListFormat. It returns true
        /// whenever a combo box is found, even an unnamed one, so Parents then skips the list
        /// phrase.
        /// </summary>
        static bool ParentComboBox(TextWriter output, TargetInfo target)
        {
            for (var t = target.Next; t != null && !t.IsTopLevelWindow; t = t.Next)
            {
                var role = t.Role;
                if (role == AccessibleRole.ComboBox)
                {
                    if (!IsTargetNameEmpty(t))
                    {
                        AppendFormatWords(output, ParentListFormat, t);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Names the nearest Grouping below the top-level window even when its name is empty, in
        /// which case TargetName writes UnknownTargetName.
        /// </summary>
        static void ParentGroup(TextWriter output, TargetInfo target)
        {
            for (var t = target.Next; t != null && !t.IsTopLevelWindow; t = t.Next)
            {
                var role = t.Role;
                if (role == AccessibleRole.Grouping)
                {
                    AppendFormatWords(output, ParentGroupingFormat, t);
                    return;
                }
            }
        }

        /// <summary>
        /// These properties forward to the same-named TextResources strings. Mouse reads the mouse
        /// formats by name through GetString instead, so their resource names must keep the type,
        /// optional button id, then "Format" pattern.
        /// </summary>
        public static string CheckBoxClearedFormat
        {
            get { return TextResources.CheckBoxClearedFormat; }
        }

        public static string CheckBoxSelectedFormat
        {
            get { return TextResources.CheckBoxSelectedFormat; }
        }

        public static string DialogEndFormat
        {
            get { return TextResources.DialogEndFormat; }
        }

        public static string DialogStartFormat
        {
            get { return TextResources.DialogStartFormat; }
        }

        public static string EnfOfSentences
        {
            get { return TextResources.EnfOfSentences; }
        }

        public static string KeyPressFormat
        {
            get { return TextResources.KeyPressFormat; }
        }

        public static string MenuEndFormat
        {
            get { return TextResources.MenuEndFormat; }
        }

        public static string MenuPopupEndFormat
        {
            get { return TextResources.MenuPopupEndFormat; }
        }

        public static string MenuPopupStartFormat
        {
            get { return TextResources.MenuPopupStartFormat; }
        }

        public static string MenuStartFormat
        {
            get { return TextResources.MenuStartFormat; }
        }

        public static string ModifierKeyAlt
        {
            get { return TextResources.ModifierKeyAlt; }
        }

        public static string ModifierKeyCtrl
        {
            get { return TextResources.ModifierKeyCtrl; }
        }

        public static string ModifierKeyShift
        {
            get { return TextResources.ModifierKeyShift; }
        }

        public static string MouseButton0
        {
            get { return TextResources.MouseButton0; }
        }

        public static string MouseButton1
        {
            get { return TextResources.MouseButton1; }
        }

        public static string MouseButtonFormat
        {
            get { return TextResources.MouseButtonFormat; }
        }

        public static string MouseClick0Format
        {
            get { return TextResources.MouseClick0Format; }
        }

        public static string MouseClick1Format
        {
            get { return TextResources.MouseClick1Format; }
        }

        public static string MouseClickFormat
        {
            get { return TextResources.MouseClickFormat; }
        }

        public static string MouseDoubleClick0Format
        {
            get { return TextResources.MouseDoubleClick0Format; }
        }

        public static string MouseDoubleClickFormat
        {
            get { return TextResources.MouseDoubleClickFormat; }
        }

        public static string MouseDownFormat
        {
            get { return TextResources.MouseDownFormat; }
        }

        public static string MouseDragFromToFormat
        {
            get { return TextResources.MouseDragFromToFormat; }
        }

        public static string MouseDragNoTarget
        {
            get { return TextResources.MouseDragNoTarget; }
        }

        public static string MouseDragTargetFormat
        {
            get { return TextResources.MouseDragTargetFormat; }
        }

        public static string MouseModifierKeyFormat
        {
            get { return TextResources.MouseModifierKeyFormat; }
        }

        public static string MouseUpFormat
        {
            get { return TextResources.MouseUpFormat; }
        }

        public static string ParentGroupingFormat
        {
            get { return TextResources.ParentGroupingFormat; }
        }

        public static string ParentListFormat
        {
            get { return TextResources.ParentListFormat; }
        }

        public static string ParentMenu0Format
        {
            get { return TextResources.ParentMenu0Format; }
        }

        public static string ParentMenuNFormat
        {
            get { return TextResources.ParentMenuNFormat; }
        }

        public static string ParentMsgBoxFormat
        {
            get { return TextResources.ParentMsgBoxFormat; }
        }

        public static string RoleTextClient
        {
            get { return TextResources.RoleTextClient; }
        }

        public static string RoleTextGrouping
        {
            get { return TextResources.RoleTextGrouping; }
        }

        public static string RoleTextListItem
        {
            get { return TextResources.RoleTextListItem; }
        }

        public static string RoleTextMenuItem
        {
            get { return TextResources.RoleTextMenuItem; }
        }

        public static string RoleTextMenuPopup
        {
            get { return TextResources.RoleTextMenuPopup; }
        }

        public static string RoleTextMessageBox
        {
            get { return TextResources.RoleTextMessageBox; }
        }

        public static string RoleTextOutlineItem
        {
            get { return TextResources.RoleTextOutlineItem; }
        }

        public static string RoleTextPane
        {
            get { return TextResources.RoleTextPane; }
        }

        public static string UnknownTargetName
        {
            get { return TextResources.UnknownTargetName; }
        }

        public static string ValueAccessDenied
        {
            get { return TextResources.ValueAccessDenied; }
        }

        public static string ValueChangedFormat
        {
            get { return TextResources.ValueChangedFormat; }
        }

        public static string ValueChangedReadOnlyFormat
        {
            get { return TextResources.ValueChangedReadOnlyFormat; }
        }

        public static string ValueChangedTextFormat
        {
            get { return TextResources.ValueChangedTextFormat; }
        }
    }
}
