/*
 * Holds one element of an accessibility path: its role, its display name and an optional role
 * text. Target and TextGenerator read these items to build target and parent phrases.
 */
using System.Windows.Forms;

namespace ClickRecorder
{
    public class AccessibleItem
    {
        #region Values

        public const AccessibleRole DefaultRole = (AccessibleRole)0x40000000;
        public const AccessibleRole MsgBox = (AccessibleRole)0x40000001;

        public AccessibleRole Role;

        private string? _roleText;

        public string Name;

        #endregion

        #region ctors

        public AccessibleItem(AccessibleRole role, string? roleText, string? name)
        {
            this.Role = role;
            this.RoleText = roleText;
            this.Name = name!;
        }

        public AccessibleItem(AccessibleRole role, string name)
            : this(role, null, name)
        {
        }

        #endregion

        public string RoleText
        {
            get
            {
                if (_roleText != null)
                    return _roleText;
                // Without an explicit role text, the lookup for the role is used, and that lookup
                // returns null for missing or empty text.
                return (Target.GetAccessibleRoleText(this.Role))!;
            }
            set
            {
                _roleText = value;
            }
        }
    }
}
