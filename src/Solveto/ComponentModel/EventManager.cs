using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Collections.Specialized;
using System.IO;

namespace Solveto.ComponentModel
{
    /// <summary>
    /// Manages a subset of Event Handling:
    /// Keeps track of event handlers, fires standard events.
    /// </summary>
    public class EventManager : IDisposable
    {
        private static int _NextKey = 0;
        public static readonly int PropertyChangedKey = NewKey();
        public static readonly int ProgressChangedKey = NewKey();
        public static readonly int ErrorKey = NewKey();
        public static readonly int CompletedKey = NewKey();
        public static readonly int CollectionChangedKey = NewKey();
        private IDictionary<int, Delegate> _Handlers;
        public EventManager(){}

        /// <summary>
        /// Immediately releases all objects from memory.
        /// </summary>
        public void Dispose()
        {
            _Handlers = null;
        }


        /// <summary>
        /// Allocates a new key for an event type.
        /// </summary>
        public static int NewKey()
        {
            return Interlocked.Increment(ref _NextKey);
        }

        /// <summary>
        /// adds an event handler.  Check if the handler already exists, or else it will handle the event twice.
        /// </summary>
        public void AddHandler(int key, Delegate value)
        {
            Logging.ValidateArgumentIsNotNull(value, "value");

            IDictionary<int, Delegate> handlers = _Handlers;
            if (handlers == null)
            {
                handlers = new SortedList<int, Delegate>();
                _Handlers = handlers;
            }

            Delegate handlerCurrent;
            if (handlers.TryGetValue(key, out handlerCurrent))
            {
                if (handlerCurrent == null)
                {
                    // No handler exists for this key.
                    Logging.Fail("Key {0} exists but is null", key);
                }
                else
                {
                    value = Delegate.Combine(handlerCurrent, value);
                }
            }

            // Insert or replace
            handlers[key] = value;
        }

        /// <summary>
        /// removes a previously added event handler.
        /// </summary>
        public void RemoveHandler(int key, Delegate value)
        {
            Logging.ValidateArgumentIsNotNull(value, "value");

            IDictionary<int, Delegate> handlers = _Handlers;
            if (handlers == null)
            {
                // Nothing registered.
                return;
            }

            Delegate handlerCurrent;
            if (!handlers.TryGetValue(key, out handlerCurrent))
            {
                // No handler exists for this key.
                return;
            }

            if (handlerCurrent == null)
            {
                // No handler exists for this key.
                Logging.Fail("Key {0} exists but is null", key);
                return;
            }

            value = Delegate.Remove(handlerCurrent, value);

            if (value == null)
            {
                // Last handler removed.
                handlers.Remove(key);
                return;
            }

            // Insert or replace
            handlers[key] = value;
        }

        /// <summary>
        /// Gets the current event handler(s) added to this manager, or null if none.
        /// </summary>
        public Delegate GetHandler(int key)
        {
            IDictionary<int, Delegate> handlers = _Handlers;
            if (handlers == null)
            {
                return null;
            }
            Delegate handlerCurrent;
            if (!handlers.TryGetValue(key, out handlerCurrent))
            {
                return null;
            }

            if (handlerCurrent == null)
            {
                // No handler exists for this key.
                Logging.Fail("Key {0} exists but is null", key);
                return null;
            }

            return handlerCurrent;
        }

        /// <summary>
        /// Invokes the event handler on this thread.
        /// </summary>
        public virtual void InvokeAsyncOrDirect(Delegate handler, params object[] args)
        {
            InvokeDirect(handler, args);
        }

        /// <summary>
        /// Invokes the event handler directly on this thread.
        /// </summary>
        public static void InvokeDirect(Delegate handler, params object[] args)
        {
            Logging.ValidateArgumentIsNotNull(handler, "handler");
            handler.DynamicInvoke(args);
        }

        /// <summary>
        /// Invokes the event handler asynchronously or else directly on this thread, based on the supported mode.
        /// </summary>
        public void FireEventAsyncOrDirect(int key, object sender, EventArgs e)
        {
            Logging.ValidateArgumentIsNotNull(sender, "sender");
            Logging.ValidateArgumentIsNotNull(e, "e");

            Delegate h = GetHandler(key);
            if (h == null)
            {
                return;
            }

            InvokeAsyncOrDirect(h, sender, e);
        }

        /// <summary>
        /// Invokes the event handler asynchronously or else directly on this thread, based on the supported mode.
        /// </summary>
        public void FireEventAsyncOrDirect(Delegate handler, object sender, EventArgs e)
        {
            InvokeAsyncOrDirect(handler, sender, e);
        }

        /// <summary>
        /// Invokes the event handler directly on this thread.
        /// </summary>
        public void FireEventDirect(int key, object sender, EventArgs e)
        {
            Logging.ValidateArgumentIsNotNull(sender, "sender");
            Logging.ValidateArgumentIsNotNull(e, "e");

            Delegate h = GetHandler(key);
            if (h == null)
            {
                return;
            }

            InvokeDirect(h, sender, e);
        }

        /// <summary>
        /// Invokes the event handler directly on this thread.
        /// </summary>
        public void FireEventDirect(Delegate handler, object sender, EventArgs e)
        {
            Logging.ValidateArgumentIsNotNull(sender, "sender");
            Logging.ValidateArgumentIsNotNull(e, "e");

            if (handler == null)
            {
                return;
            }

            InvokeDirect(handler, sender, e);
        }

        /// <summary>
        /// Invokes the PropertyChanged event asynchronously or else directly on this thread, based on the supported mode.
        /// </summary>
        public void FirePropertyChanged(object sender, string propertyName)
        {
            // propertyName can be null to refresh all.
            FireEventAsyncOrDirect(PropertyChangedKey, sender, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Invokes the PropertyChanged event asynchronously or else directly on this thread, based on the supported mode.
        /// </summary>
        public void FirePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // propertyName can be null to refresh all.
            FireEventAsyncOrDirect(PropertyChangedKey, sender, e);
        }

        /// <summary>
        /// Tries to store the object in the current value. If the object is different, then invokes the PropertyChanged event asynchronously or else directly on this thread, based on the supported mode.
        /// </summary>
        /// <returns>True if the value was stored. False otherwise.</returns>
        public static bool SetProperty<T>(EventManager events, object sender, string propertyName, ref T current, T value)
        {
            Logging.ValidateArgumentIsNotNullNorEmpty(propertyName, "propertyName");

            if (Object.Equals(current, value))
            {
                return false;
            }

            // In case a particular class tried to optimize Object.Equals(), we'll double check to be sure they didn't mess it up.
            if (current != null && current.Equals(value))
            {
                Logging.Fail("Assume object.Equals does this, but just in case");
                return false;
            }

            current = value;

            if (events != null)
            {
                events.FirePropertyChanged(sender, propertyName);
            }

            return true;
        }

        /// <summary>
        /// Invokes the ProgressChanged event asynchronously or else directly on this thread, based on the supported mode.
        /// </summary>
        public void FireProgressChanged(object sender, int percentProgress, object userState)
        {
            FireEventAsyncOrDirect(ProgressChangedKey, sender, new ProgressChangedEventArgs(percentProgress, userState));
        }

        /// <summary>
        /// Invokes the ProgressChanged event asynchronously or else directly on this thread, based on the supported mode.
        /// </summary>
        public void FireProgressChanged(object sender, int value, int max, object userState)
        {
            FireProgressChanged(sender, GetPercentProgress(value, max), userState);
        }

        public static int GetPercentProgress(int value, int max)
        {
            if (max <= 0)
            {
                return -1;
            }
            Logging.Assert(value >= 0 && value <= max, "Value {0} is greater than max {1}", value, max);

            int p = (int)((value * 100L) / max);
            if (p > 100)
            {
                // this could happen if given value 101 with max 100
                p = 100;
            }
            return p;
        }

        /// <summary>
        /// Invokes the Error event asynchronously or else directly on this thread, based on the supported mode.
        /// </summary>
        public void FireError(object sender, Exception err)
        {
            FireEventAsyncOrDirect(ErrorKey, sender, new ErrorEventArgs(err));
        }

        /// <summary>
        /// Invokes the Completed event asynchronously or else directly on this thread, based on the supported mode.
        /// </summary>
        public void FireAsyncCompleted(object sender, Exception error, bool cancelled, object userState)
        {
            FireEventAsyncOrDirect(CompletedKey, sender, new AsyncCompletedEventArgs(error, cancelled, userState));
        }

        /// <summary>
        /// Invokes the CollectionChanged event asynchronously or else directly on this thread, based on the supported mode.
        /// </summary>
        public void FireCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FireEventAsyncOrDirect(CollectionChangedKey, sender, e);
        }
    }
}
