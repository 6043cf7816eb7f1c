/*
 * A generic collection that raises collection-changed and property-changed notifications whenever
 * items are inserted, removed, replaced or cleared. Handlers live in an EventManager that is
 * created lazily on the first subscription, and while none exists every notification is skipped.
 * Each mutation override runs the base change first and then goes through OnCollectionChanged,
 * which fires "Count" for Add, Remove and Reset, then "Item[]", then the collection event itself.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;

namespace Solveto.Collection
{
	[Serializable()]
	public class CollectionWithEvents<T> : CollectionBase<T>, INotifyPropertyChanged, IDisposable, INotifyCollectionChanged
	{
		/// <summary>
		/// Excluded from serialization, so a deserialized instance has no manager and stays silent
		/// until a handler is added again.
		/// </summary>
		[NonSerialized()]
		private ComponentModel.EventManager _Events;

		public CollectionWithEvents()
			: base()
		{
		}

		public CollectionWithEvents(ComponentModel.EventManager events)
			: base()
		{
			_Events = events;
		}

		public void Dispose()
		{
			// After disposal a later subscription goes through GetEventManager and builds a fresh
			// manager.
			ComponentModel.EventManager em = _Events;
			if (em != null)
				{
					em.Dispose();
					_Events = null;
				}
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			OnCollectionReset();
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
		}

		protected override void RemoveItem(int index)
		{
			// The item is read before removal because afterwards the index may hold a different
			// item, and the Remove event must report the removed one.
			T item = base[index];
			base.RemoveItem(index);
			OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
		}

		protected override void SetItem(int index, T item)
		{
			// The previous item is captured so the Replace args can carry both the new and the old
			// value.
			T oldItem = base[index];
			base.SetItem(index, item);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
		}

		protected ComponentModel.EventManager GetEventManager()
		{
			var em = _Events;
			if (em == null)
				{
					em = new ComponentModel.EventManager();
					_Events = em;
				}
			return em;
		}

		protected void AddHandler(int key, Delegate value)
		{
			GetEventManager().AddHandler(key, value);
		}

		protected void RemoveHandler(int key, Delegate value)
		{
			GetEventManager().RemoveHandler(key, value);
		}

		// INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged
		{
			add	{ AddHandler(ComponentModel.EventManager.PropertyChangedKey, value); }
			remove { RemoveHandler(ComponentModel.EventManager.PropertyChangedKey, value); }
		}

		/// <summary>
		/// Updates a value if different and raises an event.
		/// </summary>
		/// <typeparam name="TProperty">The property type</typeparam>
		/// <param name="propertyName">The property name to be used in the event args</param>
		/// <param name="current">The property data</param>
		/// <param name="value">The new value</param>
		///<returns>True if the value was changed, otherwise false</returns>
		protected bool SetProperty<TProperty>(string propertyName, ref TProperty current, TProperty value)
		{
			// The field is passed as it stands, possibly null; no manager is created here.
			return ComponentModel.EventManager.SetProperty(_Events, this, propertyName, ref current, value);
		}

		protected void OnPropertyChanged(string propertyName)
		{
			ComponentModel.EventManager em = _Events;
			if (em != null)
				em.FirePropertyChanged(this, propertyName);
		}

		// INotifyCollectionChanged

		public event NotifyCollectionChangedEventHandler CollectionChanged
		{
			add { AddHandler(ComponentModel.EventManager.CollectionChangedKey, value); }
			remove { RemoveHandler(ComponentModel.EventManager.CollectionChangedKey, value); }
		}

		protected void OnCollectionChanged(NotifyCollectionChangedAction action, T item, int index)
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
		}

		protected void OnCollectionReset()
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			ComponentModel.EventManager em = _Events;
			// A null manager means no handler was ever added, so there is nobody to notify.
			if (em == null)
				return;

			switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
					case NotifyCollectionChangedAction.Remove:
					case NotifyCollectionChangedAction.Reset:
						em.FirePropertyChanged(this, "Count");
						break;
					// Replace and Move leave the item count unchanged, so no "Count" notification
					// is raised for them.
					case NotifyCollectionChangedAction.Replace:
						break;
					case NotifyCollectionChangedAction.Move:
						break;
					default:
						// An unknown action is logged but still falls through to the "Item[]" and
						// collection notifications below.
						Logging.Fail("Unknown action {0}", e.Action);
						break;
				}

			// "Item[]" tells bound views that indexer values changed; it is raised for every
			// action.
			em.FirePropertyChanged(this, "Item[]");

			em.FireCollectionChanged(this, e);
		}
	}
}
