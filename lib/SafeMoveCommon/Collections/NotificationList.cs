/*
 * Keeps items in a plain List<T> and reports each structural change: Add, Insert, RemoveAt,
 * AddRange and Clear update the list and then call OnItemsAdded or OnItemsRemoved. Those raise
 * Added or Removed first, then CollectionChanged, as an Add or Remove with index for one item or a
 * Reset for several. Capacity is checked before the list changes, so a refused add leaves items
 * and events untouched. Subclasses hook the two protected methods to see every change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace SafeMoveCommon.Collections
{
    /// <summary>
    /// Ordered list that raises <see cref="NotificationEnumerable{T}.Added"/>, <see cref="NotificationEnumerable{T}.Removed"/>
    /// and <see cref="CollectionChanged"/>. All single-item changes go through the virtual Add, Insert and RemoveAt.
    /// </summary>
    public class NotificationList<T> : NotificationEnumerable<T>, IList<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// Subclasses can reach the storage, but writing to it directly raises no events.
        /// </summary>
        protected List<T> list = new List<T>();

        private readonly int maxCount;
        private readonly bool expandable;

        /// <summary>
        /// With int.MaxValue and expandable set, CheckCapacity never throws.
        /// </summary>
        public NotificationList()
            : this(int.MaxValue, true)
        {
        }

        /// <param name="maxCount">The maximum number of items (<see cref="Capacity"/>).</param>
        /// <param name="expandable">When true the list may grow beyond <paramref name="maxCount"/>, which is then only reported; otherwise adding beyond it throws.</param>
        public NotificationList(int maxCount, bool expandable = false)
        {
            this.maxCount = maxCount;
            this.expandable = expandable;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Capacity => maxCount;

        public override int Count => list.Count;

        /// <summary>
        /// The public indexer only reads; writing goes through the explicit IList setter.
        /// </summary>
        public T this[int index] => list[index];

        T IList<T>.this[int index]
        {
            get { return list[index]; }
            set
            {
                // Replacing is a removal then an insertion, so handlers see Removed before Added,
                // and a full non-expandable list can still replace because the count drops first.
                RemoveAt(index);
                Insert(index, value);
            }
        }

        bool ICollection<T>.IsReadOnly => false;

        public override IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public virtual void Add(T item)
        {
            CheckCapacity(1);
            list.Add(item);
            // The reported index is the new last position: adding to 3 items reports index 3.
            OnItemsAdded(list.Count - 1, new[] { item });
        }

        public virtual void Insert(int index, T item)
        {
            CheckCapacity(1);
            list.Insert(index, item);
            OnItemsAdded(index, new[] { item });
        }

        public virtual void RemoveAt(int index)
        {
            T item = list[index];
            list.RemoveAt(index);
            OnItemsRemoved(index, new[] { item });
        }

        /// <summary>
        /// Only the first equal item is removed, through the virtual RemoveAt.
        /// </summary>
        public bool Remove(T item)
        {
            int index = list.IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void AddRange(IEnumerable<T> items)
        {
            // The array fixes the sequence, so it is enumerated once and events get a stable copy;
            // an empty range raises nothing.
            T[] added = items.ToArray();
            if (added.Length == 0)
                return;
            // The whole range is checked at once: with maxCount 5 and 4 items, adding 2 throws and
            // adds none.
            CheckCapacity(added.Length);
            int index = list.Count;
            list.AddRange(added);
            OnItemsAdded(index, added);
        }

        public void Clear()
        {
            // Clearing an empty list raises no events.
            if (list.Count == 0)
                return;
            T[] removed = list.ToArray();
            list.Clear();
            // Clear bypasses RemoveAt, so an override of RemoveAt does not see it; OnItemsRemoved
            // does.
            OnItemsRemoved(0, removed);
        }

        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public void Sort(IComparer<T> comparer)
        {
            list.Sort(comparer);
            // Sorting changes order but not membership, so only a Reset is raised, without Added
            // or Removed.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Called after <paramref name="items"/> were inserted at <paramref name="index"/>.</summary>
        protected virtual void OnItemsAdded(int index, T[] items)
        {
            RaiseAdded(items);
            CollectionChanged?.Invoke(this, items.Length == 1
                ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items[0], index)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Called after <paramref name="items"/> were removed from <paramref name="index"/> on.</summary>
        protected virtual void OnItemsRemoved(int index, T[] items)
        {
            RaiseRemoved(items);
            CollectionChanged?.Invoke(this, items.Length == 1
                ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items[0], index)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void CheckCapacity(int addedCount)
        {
            // Expandable lists skip the check entirely; Capacity is then only reported.
            if (!expandable && list.Count + addedCount > maxCount)
                throw new InvalidOperationException($"The list can not hold more than {maxCount} items.");
        }
    }
}
