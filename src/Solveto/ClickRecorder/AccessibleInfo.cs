using System;
using Solveto.Win32;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Drawing;
using System.Windows.Forms;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// A snapshot of one accessibility element (MSAA object), kept with the capture.
    /// </summary>
    /// <remarks>
    /// Create it with the parameterless constructor and set the properties
    /// (Accessible.GetAccessibleInfo does); errors met while reading are added by <see cref="AddError"/>.
    /// </remarks>
    [Serializable]
    [DataContract(IsReference = true)]
    public class AccessibleInfo
    {
        [DataMember(Name = "Name", EmitDefaultValue = false)]
        private string _Name;
        [DataMember(Name = "Role")]
        private AccessibleRole _Role;
        [DataMember(Name = "RoleText", EmitDefaultValue = false)]
        private string _RoleText;
        [DataMember(Name = "State")]
        private AccessibleStates _State;
        [DataMember(Name = "Bounds")]
        private Rectangle _Bounds;
        [DataMember(Name = "Hwnd")]
        private IntPtr _Hwnd;
        [DataMember(Name = "ChildId")]
        private int _ChildId;
        [DataMember(Name = "Errors", EmitDefaultValue = false)]
        private AccessibleInfoErrorCollection _Errors;
        /// <summary>Identity of the live object (the IAccessible pointer); not saved.</summary>
        [NonSerialized]
        private IntPtr _ObjectId;

        public AccessibleInfo()
        {
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public AccessibleRole Role
        {
            get { return _Role; }
            set { _Role = value; }
        }

        public string RoleText
        {
            get { return _RoleText; }
            set { _RoleText = value; }
        }

        public AccessibleStates State
        {
            get { return _State; }
            set { _State = value; }
        }

        /// <summary>Screen coordinates.</summary>
        public Rectangle Bounds
        {
            get { return _Bounds; }
            set { _Bounds = value; }
        }

        public IntPtr Hwnd
        {
            get { return _Hwnd; }
            set { _Hwnd = value; }
        }

        public int ChildId
        {
            get { return _ChildId; }
            set { _ChildId = value; }
        }

        /// <summary>Identity of the live object (for example the IAccessible pointer), used by <see cref="EqualsObject"/>.</summary>
        public IntPtr ObjectId
        {
            get { return _ObjectId; }
            set { _ObjectId = value; }
        }

        public bool IsVisible
        {
            get { return (_State & (AccessibleStates.Invisible | AccessibleStates.Offscreen)) == 0; }
        }

        public bool IsReadOnly
        {
            get { return (_State & AccessibleStates.ReadOnly) != 0; }
        }

        /// <summary>Errors met while reading the element; null if none.</summary>
        public AccessibleInfoErrorCollection Errors
        {
            get { return _Errors; }
        }

        public void AddError(int hr, string name)
        {
            var errors = _Errors;
            if (errors == null)
                _Errors = errors = new AccessibleInfoErrorCollection();
            errors.Add(new AccessibleInfoError(hr, name));
        }

        /// <summary>
        /// Whether both snapshots are of the same accessibility element.
        /// </summary>
        public bool EqualsObject(AccessibleInfo aci)
        {
            if (aci == null)
                return false;
            if (ReferenceEquals(this, aci))
                return true;
            if (_ChildId != aci._ChildId || _Hwnd != aci._Hwnd)
                return false;
            if (_ObjectId != IntPtr.Zero && aci._ObjectId != IntPtr.Zero)
                return _ObjectId == aci._ObjectId;
            return _Role == aci._Role && _Bounds == aci._Bounds && string.Equals(_Name, aci._Name, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return String.Format("AccessibleInfo[{0}({1}), {2}]", Name, Role, Bounds);
        }
    }
    /// <summary>
    /// Error information.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class AccessibleInfoError
    {
        [DataMember(Name = "ErrorCode")]
        private readonly int _ErrorCode;
        /// <summary>A name if a method or a property.</summary>
        [DataMember(Name = "Name")]
        private readonly string _Name;

        /// <summary>construct</summary>
        /// <param name="errorCode">error code</param>
        /// <param name="name">error method or property</param>
        public AccessibleInfoError(int errorCode, string name)
        {
            _ErrorCode = errorCode;
            _Name = name;
        }
        /// <summary>Gets the HRESULT returned by accDoDefaultAction method.</summary>
        public int ErrorCode
        {
            get { return _ErrorCode; }
        }
        /// <summary>Gets the name of Get*** or Do*** method or property.</summary>
        public string Name
        {
            get { return _Name; }
        }
        /// <summary>string</summary>
        public override string ToString()
        {
            return String.Format("Error[{0}=0x{1:X8}]", Name, ErrorCode);
        }
    }
    /// <summary>
    /// A collection of <see cref="AccessibleInfoError"/>.
    /// </summary>
    [Serializable]
    public class AccessibleInfoErrorCollection : Collection<AccessibleInfoError>
    {
        public AccessibleInfoErrorCollection()
        {
        }
    }
}
