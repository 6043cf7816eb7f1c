/*
 * Creates an object from a Type or ProgID at construction and calls its methods or reads its
 * properties by name through reflection. Dispose releases a COM instance and clears the reference,
 * after which InvokeMethod and GetProperty throw ObjectDisposedException.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Solveto.ClickRecorder {
	public class ComLateBoundObject : IDisposable {
		readonly Type _Type;
		object _Object;

		public ComLateBoundObject(Type type) {
			System.Logging.ValidateArgumentIsNotNull(type, "type");
			_Type = type;
			CreateInstance();
		}

		public ComLateBoundObject(string progId)
			: this(Type.GetTypeFromProgID(progId)) {
		}

		public bool IsBound {
			get {
				if (_Object != null) {
					System.Logging.Assert(_Type != null, "_Type");
					return true;
				}
				return false;
			}
		}

		void CreateInstance() {
			_Object = Activator.CreateInstance(_Type);
			// Throws at construction if creation produced no object.
			CheckIsBound();
		}

		public void Dispose() {
			if (IsBound) {
				// Only a COM wrapper is released; other objects are simply dropped.
				if (Marshal.IsComObject(_Object)) Marshal.ReleaseComObject(_Object);
				_Object = null;
			}
		}

		void CheckIsBound() {
			if (!IsBound) {
				throw new ObjectDisposedException(_Type.FullName);
			}
		}

		public void InvokeMethod(string methodName) {
			CheckIsBound();
			// Calls take no arguments, and the member is looked up by name on each call.
			_Type.InvokeMember(methodName, BindingFlags.InvokeMethod, null, _Object, null);
		}

		public object GetProperty(string propertyName) {
			CheckIsBound();
			return _Type.InvokeMember(propertyName, BindingFlags.GetProperty, null, _Object, null);
		}
	}
}
