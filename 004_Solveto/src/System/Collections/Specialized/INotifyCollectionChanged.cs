/*
 * Declares the collection-change notification contract: the event, the action kinds that describe
 * a change, and the handler delegate, which receives the sender and a
 * NotifyCollectionChangedEventArgs.
 */
namespace System.Collections.Specialized {
    /// <summary>
    /// Notifies listeners of dynamic changes, such as when items get added and removed or the whole list is refreshed.
    /// </summary>
    public interface INotifyCollectionChanged {
        // Summary:
        //     Occurs when an item is added, removed, changed, moved, or the entire list
        //     is refreshed.
        event NotifyCollectionChangedEventHandler CollectionChanged;
    }

    /// <summary>
    /// Specifies the action that caused a collection changed event.
    /// </summary>
    public enum NotifyCollectionChangedAction {
        /// <summary>
        /// Explicit numbers 0 to 4 keep each action's value fixed when values are stored or
        /// compared.
        /// </summary>
        Add = 0,
        Remove = 1,
        Replace = 2,
        Move = 3,
        Reset = 4
    }

    public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);

}
