using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace SafeMoveCommon.Collections
{
    /// <summary>
    /// Set of safety functions stored under their ids, enumerated in id order. The ids of the numbering system are
    /// [idOffset, idOffset + maxCount).
    /// </summary>
    public class SafeFunctionSet<T> : NotificationEnumerable<T>, ILimitedCollection<T>, INotifyCollectionChanged
        where T : class, ISafeFunctionSetItem
    {
        private readonly SortedList<int, T> items = new SortedList<int, T>();
        private readonly int maxCount;
        private readonly int idOffset;
        private readonly bool expandable;

        /// <param name="expandable">When true items with ids outside the numbering range are accepted; otherwise adding one throws.</param>
        public SafeFunctionSet(int maxCount, int idOffset, bool expandable = false)
        {
            this.maxCount = maxCount;
            this.idOffset = idOffset;
            this.expandable = expandable;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Capacity => maxCount;

        public override int Count => items.Count;

        /// <summary>Gets the item with the id (null when there is none); setting adds the item or replaces the one with the id.</summary>
        public T this[int id]
        {
            get
            {
                items.TryGetValue(id, out T item);
                return item;
            }
            set
            {
                T old = this[id];
                if (ReferenceEquals(old, value))
                    return;
                if (old == null)
                    CheckId(id);
                else
                    items.Remove(id);
                if (value != null)
                    items.Add(id, value);
                OnChanged(old == null ? new T[0] : new[] { old }, value == null ? new T[0] : new[] { value });
            }
        }

        public override IEnumerator<T> GetEnumerator()
        {
            return items.Values.GetEnumerator();
        }

        public bool Contains(int id)
        {
            return items.ContainsKey(id);
        }

        public bool Contains(T item)
        {
            return items.IndexOfValue(item) >= 0;
        }

        /// <summary>Adds the item under its id; throws when the id is taken.</summary>
        public void Add(T item)
        {
            if (items.ContainsKey(item.Id))
                throw new ArgumentException($"An item with id {item.Id} is already in the set.", nameof(item));
            this[item.Id] = item;
        }

        public bool Remove(T item)
        {
            int index = items.IndexOfValue(item);
            if (index < 0)
                return false;
            return Remove(items.Keys[index]);
        }

        public bool Remove(int id)
        {
            if (!items.ContainsKey(id))
                return false;
            this[id] = null;
            return true;
        }

        public void Clear()
        {
            if (items.Count == 0)
                return;
            T[] removed = items.Values.ToArray();
            items.Clear();
            OnChanged(removed, new T[0]);
        }

        /// <summary>Gets the lowest id of the numbering range that no item has; false when all are taken.</summary>
        public bool TryGetAvailableId(out int id)
        {
            for (id = idOffset; id < idOffset + maxCount; id++)
            {
                if (!items.ContainsKey(id))
                    return true;
            }
            id = 0;
            return false;
        }

        /// <summary>Stores the item with <paramref name="oldId"/> under <paramref name="newId"/> (called by an item before it changes its id); nothing when there is no such item.</summary>
        public void ChangeId(int oldId, int newId)
        {
            if (oldId == newId || !items.TryGetValue(oldId, out T item))
                return;
            if (items.ContainsKey(newId))
                throw new ArgumentException($"An item with id {newId} is already in the set.", nameof(newId));
            CheckId(newId);
            items.Remove(oldId);
            items.Add(newId, item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Called after items were removed and/or added.</summary>
        protected virtual void OnChanged(T[] removed, T[] added)
        {
            if (removed.Length > 0)
                RaiseRemoved(removed);
            if (added.Length > 0)
                RaiseAdded(added);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void CheckId(int id)
        {
            if (!expandable && (id < idOffset || id >= idOffset + maxCount))
                throw new ArgumentOutOfRangeException(nameof(id), id, $"The id must lie in [{idOffset}, {idOffset + maxCount}).");
        }
    }
}
