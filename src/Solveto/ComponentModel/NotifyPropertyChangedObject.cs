using System;

namespace Solveto.ComponentModel
{
    /// <summary>
    /// An <see cref="EventObject"/> (PropertyChanged through SetProperty / OnPropertyChanged) that is disposable.
    /// </summary>
    public class NotifyPropertyChangedObject : EventObject, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
