/*
 * Defers a handler call to a SynchronizationContext: the constructor stores a non-null handler and
 * its argument, FireAsync posts a callback to the context, and that callback runs Fire wherever
 * the context runs it. The one-argument subclass makes Fire invoke an Action<T> with the stored
 * argument.
 */
using System;
using System.Threading;

namespace Solveto.Threading {

	public abstract class AsyncAction<T,THandler> {

		readonly THandler _Handler;
		readonly T _Argument;

		public abstract void Fire();

		public AsyncAction(THandler handler, T arg) {
			if (handler == null)
				throw new ArgumentNullException("handler");
			_Handler = handler;
			_Argument = arg;
		}

		protected THandler Handler {
			get { return _Handler; }
		}

		protected T Argument {
			get { return _Argument; }
		}

		public void FireAsync(SynchronizationContext context) {
			if (context == null) {
				throw new ArgumentNullException("SynchronizationContext");
			}
			// The posted state is null because the callback reads the stored handler and argument
			// instead.
			context.Post(SendOrPostCallback, null);
		}

		void SendOrPostCallback(object target) {
			Fire();
		}

	}

	public class AsyncAction<T> : AsyncAction<T, Action<T>> {

		public AsyncAction(Action<T> handler, T arg) : base(handler, arg) {
		}

		public override void Fire() {
			Handler(Argument);
		}

		/// <summary>
		/// A null handler throws in the constructor and a null context throws in FireAsync, so
		/// nothing is posted in either case.
		/// </summary>
		public static void FireAsync(SynchronizationContext context, Action<T> handler, T arg) {
			new AsyncAction<T>(handler, arg).FireAsync(context);
		}
	}

}
