using System;
using Solveto.Win32;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Solveto.ClickRecorder
{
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
