/*
 * Defers an EventHandler call: the handler, sender and arguments are captured in an AsyncEvent and
 * posted to a given SynchronizationContext, or queued to the thread pool when no context is given.
 * FireAsync never waits. The worker runs the handler later and logs any exception instead of
 * letting it escape.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Forms;

namespace Solveto.Threading
{
	public class AsyncEvent
	{
		// The idea is that we can package up an event with parameter values
		// and make the event happen at a later time.  We will manage
		// the rest of the details
		private readonly EventHandler _Handler;
		private readonly object _Sender;
		private readonly EventArgs _EventArgs;

		private AsyncEvent(EventHandler handler, object sender, EventArgs e)
		{
			// Every argument must be non-null, so the handler never receives a null sender or null
			// args.
			if (handler == null)
				throw new ArgumentNullException(@"handler");
			_Handler = handler;
			if (sender == null)
				throw new ArgumentNullException(@"sender");
			_Sender = sender;
			if (e == null)
				throw new ArgumentNullException(@"e");
			_EventArgs = e;
		}

		private void Fire()
		{
			// A multicast handler runs its subscribers in order. If one throws, the remaining
			// subscribers are skipped and the worker logs the exception.
			_Handler(_Sender, _EventArgs);
		}

		public static void FireAsync(EventHandlerList handlers, string eventName, SynchronizationContext context, object sender, EventArgs e)
		{
			Delegate dlgt = handlers[eventName];
			// Having no subscriber under the key is normal and ends quietly. A delegate of any
			// other type is logged and not invoked.
			if (dlgt == null)
				return;
			var handler = dlgt as EventHandler;
			if (handler == null)
			{
				Logging.Fail(@"Events[{0}]={1}", eventName, dlgt);
				return;
			}
			FireAsync(handler, context, sender, e);
		}

		public static void FireAsync(EventHandler handler, SynchronizationContext context, object sender, EventArgs e)
		{
			var ae = new AsyncEvent(handler, sender, e);
			// With a context, such as a UI thread's, the handler runs on that context's thread;
			// otherwise it runs on a pool thread.
			if (context != null)
			{
				Logging.Verbose(@"AsyncEvent.FireAsync: SynchronizationContext={0}", context);
				context.Post(FireAsyncWorker, ae);
				return;
			}
			Logging.Verbose(@"AsyncEvent.FireAsync: ThreadPool");
			ThreadPool.QueueUserWorkItem(FireAsyncWorker, ae);
		}

		private static void FireAsyncWorker(object state)
		{
			try
			{
				Logging.Verbose(@"AsyncEvent.FireAsyncWorker: state={0}", state);
				Logging.Assert(state != null && state is AsyncEvent, @"State={0}", state);
				((AsyncEvent) state).Fire();
			}
			catch (Exception ex)
			{
				Logging.Fail(ex);
			}
		}
	}
}
