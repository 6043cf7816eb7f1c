/*
 * Describes, as XML-serialized settings, how an accessible element of one role is named in
 * generated text. Each entry has a format filled with a name and a role text or parent text, plus
 * optional nested parent entries. FormatParentName walks an item path from the outermost ancestor
 * inward, matching each item's role against nested parent entries or the generator's default
 * target. It chains each formatted parent into the next, and static helpers find an entry by role
 * in a list.
 */
using System;
using System.Collections.Generic;
using Solveto.Win32;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace ClickRecorder
{
    public class Target
    {
        [XmlAttribute("format")]
        public string Format;

        [XmlElement("parent")]
        public Target[] Parents;

        #region AccessibleRole

        [XmlIgnore]
        public AccessibleRole AccessibleRole = AccessibleItem.DefaultRole;

        /// <summary>
        /// MsgBox is not a member of the enumeration, so that name is mapped by hand. Any other
        /// name must parse as an enumeration member or Enum.Parse throws. Reading the property back
        /// gives numeric text for the two custom roles.
        /// </summary>
        [XmlAttribute("role")]
        public string RoleName
        {
            get { return AccessibleRole.ToString(); }
            set
            {
                switch (value)
                {
                    case "MsgBox":
                        AccessibleRole = AccessibleItem.MsgBox;
                        break;
                    default:
                        AccessibleRole = (AccessibleRole)Enum.Parse(typeof(AccessibleRole), value);
                        break;
                }
            }
        }

        #endregion

        #region FormatTargetName

        public string FormatTargetName(TextGenerator gen, string? name, AccessibleRole role, string? roleName)
        {
            if (name == null)
                name = gen.UnknownName;
            if (roleName == null)
                roleName = GetAccessibleRoleText(role);
           
            // The name fills {0} and the role text fills {1}. For example, format "{0} {1}" with
            // name OK and role text "push button" gives "OK push button".
            return String.Format(Format, name, roleName)!;
        }

        public string FormatTargetName(TextGenerator gen, AccessibleItem item)
        {
            return FormatTargetName(gen, item.Name, item.Role, item.RoleText);
        }

        public string? FormatParentName(TextGenerator gen, IList<AccessibleItem> items)
        {
            // A lone item has no ancestors, so there is nothing to describe. An entry with no
            // parent rules defers to the default target, and the default target itself returns
            // null, which ends that recursion.
            if (items.Count <= 1)
                return null;
            if (Parents == null || Parents.Length == 0)
            {
                if (this != gen.DefaultTarget)
                {
                    return gen.DefaultTarget.FormatParentName(gen, items);
                }
                else
                {
                    return null;
                }
            }

            string previous = null!;
            Target? target = this;
            // Runs from the last item down to index 1 and skips item 0, the element itself. Each
            // formatted parent receives the text built so far as {1}, so the result begins with
            // the nearest parent and embeds the outer ones. If no item matches, the result is
            // null.
            for (int index = items.Count - 1; index > 0; --index)
            {
                AccessibleItem item = items[index];
                // A match descends into that parent entry, so the next, inner item is looked up
                // among its nested parents.
                Target? parent = target.FindParent(item.Role);
                if (parent != null)
                {
                    target = parent;
                }
                else if (target != this && target.AccessibleRole == item.Role)
                {
                    parent = target;
                }
                else
                {
                    // As a last resort, the default target's parent rules are tried without
                    // descending; an item they do not cover is left out of the text.
                    parent = gen.DefaultTarget.FindParent(item.Role);
                    if (parent == null)
                        continue;
                }
                previous = parent.FormatParentName(gen, item, previous);
            }
            return previous;
        }

        private Target? FindParent(AccessibleRole role)
        {
            if (Parents == null)
                return null;

            for (int i = 0; i < Parents.Length; i++)
            {
                Target parent = Parents[i];
                if (parent.AccessibleRole == role)
                {
                    return parent;
                }
            }
            return null;
        }

        private string FormatParentName(TextGenerator gen, AccessibleItem item, string? previous)
        {
            return FormatParentName(gen, item.Name, previous);
        }

        public string FormatParentName(TextGenerator gen, string? name, string? previous)
        {
            // Here the name fills {0} and the text of the outer parents fills {1}; a null previous
            // renders as empty.
            if (name == null)
                name = gen.UnknownName;
            return String.Format(Format, name, previous)!;
        }

        #endregion

        #region static helper methods

        public static Target? Find(IList<Target> targets, AccessibleRole role)
        {
            int i = IndexOf(targets, role, 0);
            if (i < 0)
                return null;

            return targets[i];
        }

        /// <summary>
        /// Linear search from startIndex, so the first matching entry wins. It returns -1 when no
        /// entry has the role, which Find turns into null.
        /// </summary>
        public static int IndexOf(IList<Target> targets, AccessibleRole role, int startIndex)
        {
            for (int i = startIndex; i < targets.Count; i++)
            {
                if (targets[i].AccessibleRole == role)
                    return i;
            }

            return -1;
        }

        public static string? GetAccessibleRoleText(AccessibleRole role)
        {
            string? roleText = Accessible.GetRoleText(role);
            // Empty text from the accessibility lookup becomes null, so callers treat both cases
            // alike.
            if (roleText == null || roleText.Length == 0)
                return null;
            return roleText;
        }

        #endregion
    }
}
