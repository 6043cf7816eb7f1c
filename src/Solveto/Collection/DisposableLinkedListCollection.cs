using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Solveto.Collection
{
	/// <summary>
	/// An ordered list that owns <see cref="DisposableLinkedNodeBase{T}"/> nodes and keeps their links,
	/// raising <see cref="CollectionWithEvents{T}.CollectionChanged"/> after the links are updated.
	/// Disposing the list disposes its nodes.
	/// </summary>
	[Serializable]
	public class DisposableLinkedListCollection<T> : CollectionWithEvents<T>, IDisposable, ISerializable, IDeserializationCallback
		where T : DisposableLinkedNodeBase<T>
	{
		const string ItemsName = "Items";

		[NonSerialized]
		private T[] _LoadedItems;

		public DisposableLinkedListCollection()
		{
		}

		protected DisposableLinkedListCollection(SerializationInfo info, StreamingContext context)
		{
			Logging.ValidateArgumentIsNotNull(info, "info");
			_LoadedItems = (T[])info.GetValue(ItemsName, typeof(T[]));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			Logging.ValidateArgumentIsNotNull(info, "info");
			var items = new T[Count];
			CopyTo(items, 0);
			info.AddValue(ItemsName, items);
		}

		void IDeserializationCallback.OnDeserialization(object sender)
		{
			var items = _LoadedItems;
			if (items == null)
				return;
			_LoadedItems = null;
			// rebuild the order and the links quietly: nothing listens yet.
			T prev = null;
			foreach (var item in items)
			{
				item.SetLinks(this, prev, null);
				if (prev != null)
					prev.SetNext(item);
				Items.Add(item);
				prev = item;
			}
		}

		/// <summary>Inserts a detached node at the head of the list.</summary>
		public void Insert(T item)
		{
			Insert(0, item);
		}

		public T FirstOrDefault()
		{
			return Count > 0 ? this[0] : null;
		}

		public T LastOrDefault()
		{
			int n = Count;
			return n > 0 ? this[n - 1] : null;
		}

		internal void InsertAfter(T node, T item)
		{
			int i = IndexOfNode(node);
			Insert(i + 1, item);
		}

		internal void InsertBefore(T node, T item)
		{
			int i = IndexOfNode(node);
			Insert(i, item);
		}

		int IndexOfNode(T node)
		{
			int i = IndexOf(node);
			if (i < 0)
				throw new InvalidOperationException("The node is not in this list.");
			return i;
		}

		protected override void InsertItem(int index, T item)
		{
			Logging.ValidateArgumentIsNotNull(item, "item");
			if (item.List != null)
				throw new InvalidOperationException("The node is already in a list.");
			T prev = index > 0 ? this[index - 1] : null;
			T next = index < Count ? this[index] : null;
			item.SetLinks(this, prev, next);
			if (prev != null)
				prev.SetNext(item);
			if (next != null)
				next.SetPrevious(item);
			base.InsertItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			Unlink(this[index]);
			base.RemoveItem(index);
		}

		protected override void SetItem(int index, T item)
		{
			Logging.ValidateArgumentIsNotNull(item, "item");
			if (item.List != null)
				throw new InvalidOperationException("The node is already in a list.");
			T old = this[index];
			T prev = old.Previous;
			T next = old.Next;
			old.SetLinks(null, null, null);
			item.SetLinks(this, prev, next);
			if (prev != null)
				prev.SetNext(item);
			if (next != null)
				next.SetPrevious(item);
			base.SetItem(index, item);
		}

		protected override void ClearItems()
		{
			foreach (T item in this)
				item.SetLinks(null, null, null);
			base.ClearItems();
		}

		static void Unlink(T item)
		{
			T prev = item.Previous;
			T next = item.Next;
			if (prev != null)
				prev.SetNext(next);
			if (next != null)
				next.SetPrevious(prev);
			item.SetLinks(null, null, null);
		}

		/// <summary>Disposes the nodes and releases the event handlers.</summary>
		public new void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				var items = new T[Count];
				CopyTo(items, 0);
				for (int i = items.Length - 1; i >= 0; i--)
					items[i].Dispose();
				base.Dispose();
			}
		}
	}
}
