/*
 * Holds one COM instance, created from a type or a ProgID, and calls its methods and properties by
 * name through reflection. The constructor creates the instance at once. Every call checks that
 * the instance is still held, and throws ObjectDisposedException once Dispose has released it.
 */
using System;
using System.Runtime.InteropServices;

namespace ClickRecorder
{
    /// <summary>
    /// Late binding to a COM object (i.e. do not use interop assemblies at all,
    /// also avoids annoying warnings when compiling without them).
    /// </summary>
    public class ComLateBoundObject : IDisposable
    {
        readonly System.Type _Type;
        private object _Object;

        public ComLateBoundObject(System.Type type)
        {
            System.Logging.ValidateArgumentIsNotNull(type, "type");
            _Type = type;
            CreateInstance();
        }

        public ComLateBoundObject(string progId) : this(System.Type.GetTypeFromProgID(progId)) { }

        public bool IsBound 
        { 
            get 
            { 
                if (_Object != null)
                {
                    System.Logging.Assert(_Type != null, "_Type");
                    return (true);
                }
                return (false);
            } 
        }

        private void CreateInstance()
        {
            _Object = Activator.CreateInstance(_Type);
            CheckIsBound();
        }

        public void Dispose()
        {
            if (IsBound)
            {
                // Releases the runtime wrapper's reference. Clearing the field makes a second
                // Dispose do nothing and makes later calls throw.
                Marshal.ReleaseComObject(_Object);
                _Object = null;
            }
        }

        private void CheckIsBound()
        {
            if (!IsBound)
                throw new ObjectDisposedException(_Type.FullName);
        }

        public void InvokeMethod(string methodName)
        {
            CheckIsBound();
            // Calls the method with no arguments; an exception thrown by the COM method arrives
            // wrapped in a TargetInvocationException.
            _Type.InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod, null, _Object, null);
        }

        public object GetProperty(string propertyName)
        {
            CheckIsBound();
            // The value comes back uncast, so the caller must cast it.
            return (_Type.InvokeMember(propertyName, System.Reflection.BindingFlags.GetProperty, null, _Object, null));
        }
    }
}
