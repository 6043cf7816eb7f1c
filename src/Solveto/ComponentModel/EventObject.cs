/*
 * Gives subclasses a base for raising property-changed, progress, error and completion events
 * through an EventManager that is created only when first needed. Subscribing to a public event
 * goes through the Events property, which creates and stores a manager if none was passed to the
 * constructor. The protected On and Fire methods read the field directly and do nothing when no
 * manager exists, so an object nobody has subscribed to raises nothing. Handlers are stored under
 * integer keys defined on EventManager, one key per event.
 */
using System;
using System.IO;
using System.ComponentModel;

namespace Solveto.ComponentModel
{
    public class EventObject: INotifyPropertyChanged
    {
        private EventManager _Events;

        protected EventObject()
        {
        }

        /// <summary>
        /// A manager passed here is used as is; a null argument leaves the field null until the
        /// Events property is read.
        /// </summary>
        protected EventObject(EventManager events)
        {
            _Events = events;
        }

        /// <summary>
        /// Lazily creates the manager on first access and stores it, so every later subscription
        /// shares the same instance.
        /// </summary>
        protected EventManager Events
        {
            get
            {
                EventManager events = _Events;
                if (events == null)
                {
                    events = new EventManager();
                    _Events = events;
                }
                return events;
            }
        }

        /// <summary>
        /// Unlike the Fire methods, a handler is still invoked when no manager exists, directly
        /// through the static EventManager.InvokeDirect.
        /// </summary>
        protected void InvokeAsyncOrDirect(Delegate handler, params object[] args)
        {
            if (_Events != null)
                 _Events.InvokeAsyncOrDirect(handler, args);
            else EventManager.InvokeDirect(handler, args);
        }
        protected void FireEventAsyncOrDirect(int key, EventArgs e)
        {
            
            if (_Events != null)
                _Events.FireEventAsyncOrDirect(key, this, e);
        }

        protected void FireEventDirect(int key, EventArgs e)
        {
            if (_Events != null)
                _Events.FireEventDirect(key, this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { Events.AddHandler(EventManager.PropertyChangedKey, value); }
            remove { Events.RemoveHandler(EventManager.PropertyChangedKey, value); }
        }

        /// <summary>
        /// Hands the possibly null manager field to the static EventManager.SetProperty together
        /// with the backing field by reference; the bool result is whatever that method returns.
        /// </summary>
        protected bool SetProperty<TProperty>(string propertyName, 
            ref TProperty current, TProperty value)
        {
            return EventManager.SetProperty<TProperty>(
                _Events, this, propertyName, ref current, value);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (_Events != null)
                _Events.FirePropertyChanged(this, propertyName);
        }



        // ProgressChanged


        public event ProgressChangedEventHandler ProgressChanged
        {
            add { Events.AddHandler(EventManager.ProgressChangedKey, value); }
            remove { Events.RemoveHandler(EventManager.ProgressChangedKey, value); }
        }

        protected void OnProgressChanged(int percentProgress, object userState)
        {
            if (_Events != null)
                _Events.FireProgressChanged(this, percentProgress, userState);
        }

        /// <summary>
        /// Overload that passes a value and a maximum instead of a ready percentage, leaving the
        /// conversion to EventManager.
        /// </summary>
        protected void OnProgressChanged(int value, int max, object userState)
        {
            if (_Events != null)
                _Events.FireProgressChanged(this, value, max, userState);
        }


        // Error

        public event ErrorEventHandler Error
        {
            add { Events.AddHandler(EventManager.ErrorKey, value); }
            remove { Events.RemoveHandler(EventManager.ErrorKey, value); }
        }

        protected void OnError(Exception err)
        {
            if (_Events != null)
                _Events.FireError(this, err);
        }


        // Completed


        public event AsyncCompletedEventHandler Completed
        {
            add { Events.AddHandler(EventManager.CompletedKey, value); }
            remove { Events.RemoveHandler(EventManager.CompletedKey, value); }
        }

        protected void OnAsyncCompleted(Exception error, bool cancelled, object userState)
        {
            if (_Events != null)
                _Events.FireAsyncCompleted(this, error, cancelled, userState);
        }
    }
}
