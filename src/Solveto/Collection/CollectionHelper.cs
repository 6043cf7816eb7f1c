/*
 * Static helpers for generic and non-generic sequences that take the cheapest path the runtime
 * type allows: a List<T> or ICollection is used directly, and anything else is enumerated.
 * GetFirst and GetLast return default(T) for a null or empty list instead of throwing, while the
 * other methods check their arguments through Logging.ValidateArgumentIsNotNull. AddRange uses
 * GetCountFast and EnsureCapacity to size a target before adding to it, and EnsureCapacity's
 * growth rule (start at InitialCapacity, otherwise double) decides the new capacity.
 */
namespace Solveto.Collection {
    using System;
    using System.Collections;
    using System.Collections.Generic;


    public static class CollectionHelper {
        public static T GetFirst<T>(IList<T> collection) {
            // A null list is treated like an empty one. For value types, the returned default (0,
            // false) cannot be told apart from a real first element with that value.
            if (collection == null) {
                return default(T);
            }
            int n = collection.Count;
            if (n <= 0) {
                return default(T);
            }
            return collection[0];
        }

        public static T GetLast<T>(IList<T> collection) {
            if (collection == null) {
                return default(T);
            }
            int n = collection.Count;
            if (n <= 0) {
                return default(T);
            }
            // The last index is Count - 1: for a list {3, 7, 9}, n is 3 and the item at index 2,
            // which is 9, is returned.
            return collection[n - 1];
        }

        public static T Find<T>(IEnumerable<T> collection, Predicate<T> match) {
            Logging.ValidateArgumentIsNotNull(collection, "collection");
            Logging.ValidateArgumentIsNotNull(match, "match");

            // Returns the first matching item in enumeration order and stops there. When nothing
            // matches, the result is default(T), which looks the same as a match whose value
            // equals default(T).
            foreach (T item in collection) {
                if (match(item)) {
                    return item;
                }
            }
            return default(T);
        }

        public static void AddRange<T>(ICollection<T> to, IEnumerable<T> collection) {
            Logging.ValidateArgumentIsNotNull(to, "to");
            Logging.ValidateArgumentIsNotNull(collection, "collection");

            List<T> list = to as List<T>;
            // Any List<T>, including a subclass, goes through List<T>.AddRange and skips the
            // per-item loop below.
            if (list != null) {
                list.AddRange(collection);
                return;
            }

            // GetCountFast gives -1 when the source is not a non-generic ICollection, so the n > 0
            // test skips pre-sizing for lazy sequences and for empty ones.
            int n = GetCountFast(collection);
            if (n > 0) {
                EnsureCapacity<T>(to, to.Count + n);
            }
            foreach (T item in collection) {
                to.Add(item);
            }
        }

        public static T[] ToArray<T>(IEnumerable<T> collection) {
            return ToArray<T>(collection, null);
        }

        public static T[] ToArray<T>(IEnumerable<T> collection, T[] empty) {
            Logging.ValidateArgumentIsNotNull(collection, "collection");

            // When the source knows its count, CopyTo fills an array of exactly that size in one
            // call. Other sequences are first buffered in a List<T>, because their length is
            // unknown until they are enumerated.
            ICollection<T> asCollection = collection as ICollection<T>;
            int n;
            if (asCollection != null) {
                n = asCollection.Count;
                if (n > 0) {
                    T[] dest = new T[n];
                    asCollection.CopyTo(dest, 0);
                    return dest;
                }
            } else {
                List<T> list = new List<T>();
                list.AddRange(collection);
                n = list.Count;
                if (n > 0) {
                    return list.ToArray();
                }
            }
            // An empty source returns the caller's empty array when one is given, so callers can
            // share one zero-length instance; otherwise a new zero-length array is created.
            return empty ?? new T[0];
        }

        public static List<T> ToList<T>(IEnumerable<T> source, bool forceCopy) {
            // Without forceCopy, a List<T> source is returned as the same instance, so changes
            // made through the result also change the source. With forceCopy, a new list is always
            // built.
            if (!forceCopy) {
                List<T> list = source as List<T>;
                if (list != null) {
                    return list;
                }
            }
            return new List<T>(source);
        }

        public static int GetCountFast(IEnumerable collection) {
            Logging.ValidateArgumentIsNotNull(collection, "collection");

            // Only the non-generic ICollection is tested, so a type that implements just
            // ICollection<T> still gives -1 here, as does any lazy sequence.
            ICollection asCollection = collection as ICollection;
            if (asCollection != null) {
                return asCollection.Count;
            }
            return -1;
        }

        public static int GetCount(IEnumerable collection) {
            Logging.ValidateArgumentIsNotNull(collection, "collection");

            ICollection asCollection = collection as ICollection;
            if (asCollection != null) {
                return asCollection.Count;
            }
            int n = 0;
            // A sequence without a stored count is walked to its end, which runs any lazy query
            // once.
            foreach (object o in collection) {
                n++;
            }
            return n;
        }

        /// <summary>
        /// Ensure that the collection has at least this capacity.
        /// </summary>
        /// <remarks>
        /// This method only has an effect if the collection supports a Capacity property, 
        /// such as System.Collections.Generic.List&lt;T&gt;.
        /// </remarks>
        /// <param name="collection"></param>
        /// <param name="min"></param>
        public static void EnsureCapacity<T>(ICollection<T> collection, int min) {
            Logging.ValidateArgumentIsNotNull(collection, "collection");

            List<T> list = collection as List<T>;
            if (list != null) {
                int n = list.Capacity;
                if (n < min) {
                    // For example, capacity 0 with min 2 becomes max(4, 2) = 4. Capacity 10 with
                    // min 15 becomes max(20, 15) = 20, and capacity 10 with min 50 becomes 50.
                    n = Math.Max((n == 0) ? InitialCapacity : 2 * n, min);
                    list.Capacity = n;
                }
            }
        }

        public static void TrimExcess<T>(IList collection) {
            Logging.ValidateArgumentIsNotNull(collection, "collection");

            // T must be the list's exact element type: TrimExcess<object> on a List<int> finds no
            // List<object> and does nothing.
            List<T> list = collection as List<T>;
            if (list != null) {
                list.TrimExcess();
            }
        }

        /// <summary>
        /// Starting capacity that EnsureCapacity gives a list whose capacity is still zero.
        /// </summary>
        private const int InitialCapacity = 4;
    }

}
