namespace Solveto
{
        /// <summary>Class provides design pattern for using IDisposable objects</summary>
        /// <remarks>
        /// 1) Provides a default finalizer, which can be useful for debugging.
        /// 2) Provides a Dispose implementation and virtual Dispose(bool)
        /// 3) Provide a template method to automatically call IDisposable.
        /// </remarks>
        /// <example>
        /// Inherit this class in your own Disposable class, implementing just the Dispose(bool) function.
        /// // to replace:
        /// object obj = new Disposable();
        /// obj.Dispose();
        /// // use:
        /// IDisposable obj = new MyDisposableObject();
        /// MyDisposableObject.TryDispose( ref obj );
        /// </example>
        [System.Serializable]
        [System.Runtime.Serialization.DataContract(IsReference = true)]
        public class DisposableObject : System.IDisposable
        {
                ~DisposableObject()
                {
                        System.Logging.Fail( "Object not disposed: {1}: {0}", this, GetType() );
                        Dispose( false );
                }

                public void Dispose()
                {
                        Dispose( true );
                        System.GC.SuppressFinalize( this );
                }

                protected virtual void Dispose( bool disposing )
                {
                }

                /// <summary>Invoke IDisposable macro</summary>
                /// <remarks>Instead of:
                /// if( obj != null )
                /// {
                ///    try{ obj.Dispose(); } catch(...){}
                ///    obj = null;
                /// }
                /// Use CSharp/JScript Type.TryDispose(ref obj)
                ///  or in VB.NET DisposableObject.TryDispose(obj)
                /// </remarks>

                public static void TryDispose( ref System.IDisposable obj )
                {
                        if ( obj != null )
                        {
                                try
                                {
                                        obj.Dispose();
                                }
                                catch ( System.Exception err )
                                {
                                        System.Logging.Fail( err, "Error while dispose: ignored" );
                                }
                                finally
                                {
                                        obj = null;
                                }
                        }
                }
        }
}
