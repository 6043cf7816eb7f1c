using System;

namespace Solveto
{
    /// <summary>
    /// Dispose helpers for fields of any disposable type.
    /// </summary>
    public static class DisposableHelper
    {
        /// <summary>
        /// Disposes <paramref name="obj"/> if not null and clears the reference.
        /// </summary>
        public static void Dispose<T>(ref T obj) where T : class, IDisposable
        {
            var o = obj;
            if (o != null)
            {
                obj = null;
                o.Dispose();
            }
        }

        /// <summary>
        /// As <see cref="DisposableObject.TryDispose"/>: disposes, logs an error instead of throwing, and clears the reference.
        /// </summary>
        public static void TryDispose<T>(ref T obj) where T : class, IDisposable
        {
            IDisposable o = obj;
            obj = null;
            DisposableObject.TryDispose(ref o);
        }

        /// <summary>
        /// Called from a finalizer: the object was not disposed.
        /// </summary>
        public static void WarnNotDisposed(object obj)
        {
            Logging.Fail("Object not disposed: {1}: {0}", obj, obj != null ? obj.GetType() : null);
        }
    }
}
