/*
 * Identifies an accessible object by its window handle, object id and child id. Equality compares
 * all three values, so the type can key hash-based collections, and the XOR hash gives equal ids
 * equal hash codes.
 */
using System;
using System.Xml.Serialization;

namespace Solveto.ClickRecorder
{
    public class AccessibleId
    {
        private IntPtr _hWnd;
        private int _idObject;
        private int _idChild;

        public AccessibleId(IntPtr hWnd, int idObject, int idChild)
        {
            this._hWnd = hWnd;
            this._idObject = idObject;
            this._idChild = idChild;
        }

        public bool Equals(AccessibleId aid)
        {
            return (this._hWnd == aid._hWnd && this._idObject == aid._idObject && this._idChild == aid._idChild);
        }

        /// <summary>
        /// Any other object, null included, falls through to Object.Equals, which is reference
        /// equality, so the result is false for null and for objects of other types.
        /// </summary>
        public override bool Equals(object obj)
        {
            AccessibleId aid = obj as AccessibleId;
            if(aid != null)
                return Equals(aid);
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return this._hWnd.GetHashCode() ^ this._idObject.GetHashCode() ^ this._idChild.GetHashCode();
        }
    }
}
