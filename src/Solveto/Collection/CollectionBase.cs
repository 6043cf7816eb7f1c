/*
 * Extends the framework Collection<T> with first and last access, bulk add, predicate search and
 * capacity trimming, each forwarding to CollectionHelper with this collection or its inner Items
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Solveto.Collection
{
    [Serializable]
    public class CollectionBase<T> : Collection<T>
    {
        public T First
        {
            get { return CollectionHelper.GetFirst<T>(this); }
        }

        public T Last
        {
            get { return CollectionHelper.GetLast<T>(this); }
        }

        public void AddRange(IEnumerable<T> list)
        {
            CollectionHelper.AddRange(this, list);
        }

        public T Find(Predicate<T> match)
        {
            return CollectionHelper.Find(this, match);
        }

        public void TrimExcess()
        {
            // Trimming works on the non-generic IList view of Items, the backing list that
            // Collection<T> wraps.
            CollectionHelper.TrimExcess<T>((System.Collections.IList)Items);
        }


    }

}
