/*
 * Base for read-only collections that report their own changes: subclasses supply Count and the
 * enumerator and call RaiseAdded or RaiseRemoved once their storage has changed, so handlers read
 * the new contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SafeMoveCommon.Events;

namespace SafeMoveCommon.Collections
{
    /// <summary>Read-only view of a collection that tells when items were added or removed.</summary>
    public abstract class NotificationEnumerable<T> : IEnumerable<T>
    {
        public event EventHandler<ListEventArgs<T>> Added;

        public event EventHandler<ListEventArgs<T>> Removed;

        public abstract int Count { get; }

        public abstract IEnumerator<T> GetEnumerator();

        /// <summary>
        /// The non-generic enumerator hands back the generic one, so both kinds of enumeration walk
        /// the same sequence.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected void RaiseAdded(IEnumerable<T> items)
        {
            // Handlers get the items sequence exactly as passed; nothing is raised when no handler
            // is attached.
            Added?.Invoke(this, new ListEventArgs<T>(items));
        }

        protected void RaiseRemoved(IEnumerable<T> items)
        {
            Removed?.Invoke(this, new ListEventArgs<T>(items));
        }
    }
}
