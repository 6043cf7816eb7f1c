using System;
using System.ComponentModel;

namespace Solveto.ComponentModel
{
    /// <summary>
    /// Manages a subset of Event Handling:
    /// Synchronizes event handlers on the appropriate UI thread even if the signaling occurs from a communication thread.
    /// </summary>
    public class SynchronizedEventManager : EventManager
    {
        /// <summary>
        /// ISynchronizeInvoke - Component like a Form tied to a specific UI thread/message loop. Used to marshal data.
        /// </summary>
        private readonly ISynchronizeInvoke _SynchronizeInvoke;

        /// <summary>
        /// Constructs the manager to execute events on the appropriate thread.
        /// </summary>
        /// <param name="sync">Component like a Form tied to a specific UI thread/message loop. Used to marshal data.</param>
        public SynchronizedEventManager(ISynchronizeInvoke sync)
        {
            Logging.ValidateArgumentIsNotNull(sync, "sync");
            _SynchronizeInvoke = sync;
        }

        /// <summary>
        /// Invokes the event handler on the correct UI thread.
        /// </summary>
        public override void InvokeAsyncOrDirect(Delegate handler, params object[] args)
        {
            if (handler == null)
            {
                return;
            }

            ISynchronizeInvoke inv = _SynchronizeInvoke;

            if (inv.InvokeRequired)
            {
                // InvokeRequired, so marshal it to the UI thread without waiting.
                inv.BeginInvoke(handler, args);
            }
            else
            {
                // No invoke required, so it's on the correct thread anyway.
                // Just execute the event directly.
                InvokeDirect(handler, args);
            }
        }
    }
}
