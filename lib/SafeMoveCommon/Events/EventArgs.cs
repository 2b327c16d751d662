/*
 * Event payloads for a single value, a sequence of collection items, or a set of changed items.
 */
using System;
using System.Collections.Generic;

namespace SafeMoveCommon.Events
{
    public class ValueEventArgs<T> : EventArgs
    {
        public ValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    /// <summary>The items added to or removed from a collection.</summary>
    public class ListEventArgs<T> : EventArgs
    {
        public ListEventArgs(IEnumerable<T> items)
        {
            // The sequence is kept as given: a lazy one would be enumerated again by each handler.
            Items = items;
        }

        public IEnumerable<T> Items { get; private set; }
    }

    /// <summary>A set of changed items (duplicates removed).</summary>
    public class SetEventArgs<T> : EventArgs
    {
        public SetEventArgs(IEnumerable<T> items)
        {
            // The HashSet copy uses default equality, so items {a, a, b} become a set of two.
            Items = new HashSet<T>(items);
        }

        public SetEventArgs(T item)
            : this(new[] { item })
        {
        }

        public ISet<T> Items { get; private set; }
    }
}
