using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Solveto.Collection
{
	/// <summary>
	/// A node of a <see cref="DisposableLinkedListCollection{T}"/>: knows its list and its neighbours.
	/// Every insert and remove goes through the list, so that the list raises its events after the links are set.
	/// Disposing a node removes it from its list.
	/// </summary>
	/// <remarks>The links are not serialized: the list saves its items in order and links them again when loaded.</remarks>
	[Serializable]
	[DataContract(IsReference = true)]
	public abstract class DisposableLinkedNodeBase<T> : DisposableObject
		where T : DisposableLinkedNodeBase<T>
	{
		[NonSerialized]
		private DisposableLinkedListCollection<T> _List;
		[NonSerialized]
		private T _Next;
		[NonSerialized]
		private T _Previous;

		/// <summary>Gets the next node, or null if this is the last one or is not in a list.</summary>
		public T Next
		{
			get { return _Next; }
		}

		/// <summary>Gets the previous node, or null if this is the first one or is not in a list.</summary>
		public T Previous
		{
			get { return _Previous; }
		}

		/// <summary>Gets the list holding this node, or null when detached.</summary>
		public DisposableLinkedListCollection<T> List
		{
			get { return _List; }
		}

		internal void SetLinks(DisposableLinkedListCollection<T> list, T previous, T next)
		{
			_List = list;
			_Previous = previous;
			_Next = next;
		}

		internal void SetNext(T next)
		{
			_Next = next;
		}

		internal void SetPrevious(T previous)
		{
			_Previous = previous;
		}

		/// <summary>Removes this node from its list; the node stays usable.</summary>
		public void Remove()
		{
			var list = _List;
			if (list != null)
				list.Remove((T)this);
		}

		/// <summary>Removes this node from its list (if any) and disposes it.</summary>
		public void RemoveAndDispose()
		{
			Remove();
			Dispose();
		}

		/// <summary>Puts a detached node into this node's list, after this node.</summary>
		public void InsertAfterSelf(T item)
		{
			GetListForInsert().InsertAfter((T)this, item);
		}

		/// <summary>Puts a detached node into this node's list, before this node.</summary>
		public void InsertBeforeSelf(T item)
		{
			GetListForInsert().InsertBefore((T)this, item);
		}

		DisposableLinkedListCollection<T> GetListForInsert()
		{
			var list = _List;
			if (list == null)
				throw new InvalidOperationException("The node is not in a list.");
			return list;
		}

		/// <summary>Enumerates this node and the nodes after it.</summary>
		public IEnumerable<T> ItemsToLast()
		{
			for (T item = (T)this; item != null; item = item._Next)
				yield return item;
		}

		/// <summary>Gets the last node of the chain this node is in (this node if it is the last).</summary>
		public T Last()
		{
			T item = (T)this;
			while (item._Next != null)
				item = item._Next;
			return item;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Remove();
			base.Dispose(disposing);
		}
	}
}
