using System;
using System.Collections;

namespace System.Collections.Specialized
{
	public class NotifyCollectionChangedEventArgs : EventArgs
	{
		#region Fields
		private NotifyCollectionChangedAction _action;
		private IList _newItems;
		private Int32 _newStartingIndex;
		private IList _oldItems;
		private Int32 _oldStartingIndex;
		#endregion

		#region Methods

		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action)
			: this(action, null, -1)
		{
		}

		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem)
			: this(action, changedItem, -1)
		{
		}

		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem, Int32 index)
			: this(action, new object[] {changedItem}, index)
		{
		}

		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object newItem, object oldItem, Int32 index)
			: this(action, new object[] {newItem}, index)
		{
			_oldItems = new object[]{oldItem};
		}

		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList changedItems)
			: this(action, changedItems, -1)
		{
		}

		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList changedItems, Int32 startingIndex)
		{
			switch (action)
			{
				case NotifyCollectionChangedAction.Add:
					if (changedItems == null)
						throw new ArgumentNullException();
					_newItems = changedItems;
					_newStartingIndex = startingIndex;
					break;
				case NotifyCollectionChangedAction.Remove:
					if (changedItems == null)
						throw new ArgumentNullException();
					_oldItems = changedItems;
					_oldStartingIndex = startingIndex;
					break;
				case NotifyCollectionChangedAction.Replace:
					if (changedItems == null)
						throw new ArgumentNullException();
					_newItems = changedItems;
					_newStartingIndex = startingIndex;
					_oldStartingIndex = startingIndex;
					break;
				case NotifyCollectionChangedAction.Reset:
					if (changedItems != null)
						throw new ArgumentException();
					_newItems = null;
					_newStartingIndex = -1;
					break;
				default:
					throw new ArgumentException();
			}
			_action = action;
		}
		#endregion

		#region Properties
		public NotifyCollectionChangedAction Action
		{
			get { return _action; }
		}
		public IList NewItems
		{
			get { return _newItems; }
		}
		public Int32 NewStartingIndex
		{
			get { return _newStartingIndex; }
		}
		public IList OldItems
		{
			get { return _oldItems; }
		}
		public Int32 OldStartingIndex
		{
			get { return _oldStartingIndex; }
		}
		#endregion
	}
}
