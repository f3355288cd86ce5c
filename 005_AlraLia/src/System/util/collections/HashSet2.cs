/*
 * Implements a set on top of a Dictionary whose keys are the members and whose values are all
 * null. Membership, add and remove map straight to the dictionary's key operations, so duplicates
 * collapse silently and a null item is rejected by the dictionary. RetainAll collects the items to
 * drop before removing them, because changing the dictionary during enumeration throws.
 */
using System;
using System.Collections.Generic;

namespace System.util.collections
{
    public class HashSet2<T> : System.Collections.Generic.ICollection<T>
    {
        private System.Collections.Generic.Dictionary<T, object> @set;

        public HashSet2()
        {
            @set = new System.Collections.Generic.Dictionary<T, object>();
        }

        /// <summary>
        /// The parameter shadows the field; Add still writes to the field.
        /// </summary>
        public HashSet2(System.Collections.Generic.IEnumerable<T> @set) : this()
        {
            foreach (var item in @set)
            {
                Add(item);
            }
        }

        public virtual System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            return @set.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public virtual void Add(T item)
        {
            // The indexer overwrites, so adding an existing item changes nothing and does not
            // throw.
            @set[item] = null;
        }

        public virtual void AddAll(IEnumerable<T> @set)
        {
            foreach (T item in @set)
            {
                Add(item);
            }
        }

        public virtual void Clear()
        {
            @set.Clear();
        }

        public virtual bool Contains(T item)
        {
            return @set.ContainsKey(item);
        }

        /// <summary>
        /// Throws if the array lacks room for Count items from arrayIndex on.
        /// </summary>
        public virtual void CopyTo(T[] array, int arrayIndex)
        {
            @set.Keys.CopyTo(array, arrayIndex);
        }

        public virtual bool Remove(T item)
        {
            return @set.Remove(item);
        }

        public virtual int Count
        {
            get
            {
                return @set.Count;
            }
        }

        public virtual bool IsEmpty()
        {
            return @set.Count == 0;
        }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Returns true when anything was removed. Example: {1,2,3} retaining {2} removes 1 and 3
        /// and returns true.
        /// </summary>
        public virtual bool RetainAll(ICollection<T> collection)
        {
            bool result = false;
            List<T> remove = new List<T>();
            foreach (T item in this)
            {
                if (!collection.Contains(item))
                    remove.Add(item);
            }

            foreach (T item in remove)
            {
                Remove(item);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Exposes the backing dictionary itself, so changes through it change this set.
        /// </summary>
        internal virtual Dictionary<T, object> InternalSet
        {
            get
            {
                return @set;
            }
        }
    }
}
