using System.Collections.Generic;
using RobotStudio.API.Core;
using SafeMoveCommon.UndoRedo;

namespace SafeMoveCommon.Collections
{
    /// <summary>
    /// <see cref="NotificationList{T}"/> whose structural changes are recorded into the host's undo history (unless undo of
    /// <c>undoRedoParent</c> is suspended). Items that are <see cref="IUndoableCollectionItem"/> get this list as their
    /// containing collection. <c>maxCount</c> is the reported <see cref="NotificationList{T}.Capacity"/>: callers check it,
    /// the list itself does not refuse items (an invalid outline may hold too many vertices until it is mended).
    /// </summary>
    public class UndoableNotificationList<T> : NotificationList<T>
    {
        private readonly IUndoableObject undoRedoParent;
        private bool isRecordingSuspended;

        public UndoableNotificationList(IUndoableObject undoRedoParent)
            : this(undoRedoParent, int.MaxValue)
        {
        }

        public UndoableNotificationList(IUndoableObject undoRedoParent, int maxCount)
            : base(maxCount, true)
        {
            this.undoRedoParent = undoRedoParent;
        }

        public UndoableNotificationList(IUndoableObject undoRedoParent, IEnumerable<T> elements, int maxCount)
            : this(undoRedoParent, maxCount)
        {
            isRecordingSuspended = true;
            foreach (T element in elements)
                Add(element);
            isRecordingSuspended = false;
        }

        protected override void OnItemsAdded(int index, T[] items)
        {
            foreach (T item in items)
            {
                if (item is IUndoableCollectionItem collectionItem)
                    collectionItem.ContainingCollection = this;
            }
            RecordChange(index, items, true);
            base.OnItemsAdded(index, items);
        }

        protected override void OnItemsRemoved(int index, T[] items)
        {
            foreach (T item in items)
            {
                if (item is IUndoableCollectionItem collectionItem && collectionItem.ContainingCollection == this)
                    collectionItem.ContainingCollection = null;
            }
            RecordChange(index, items, false);
            base.OnItemsRemoved(index, items);
        }

        private void RecordChange(int index, T[] items, bool added)
        {
            if (isRecordingSuspended || UndoRedoHelper.IsRecordingSuspended(undoRedoParent))
                return;
            UndoManager.AddChange(new ListChange(this, index, items, added));
        }

        /// <summary>Insertion or removal of consecutive items; undo and redo go through the virtual Insert and RemoveAt.</summary>
        private sealed class ListChange : IUndoChange
        {
            private readonly UndoableNotificationList<T> owner;
            private readonly int index;
            private readonly T[] items;
            private readonly bool added;

            public ListChange(UndoableNotificationList<T> owner, int index, T[] items, bool added)
            {
                this.owner = owner;
                this.index = index;
                this.items = items;
                this.added = added;
            }

            public void Undo()
            {
                Apply(!added);
            }

            public void Redo()
            {
                Apply(added);
            }

            public void OnCloseDeltaState()
            {
            }

            public void OnReopenDeltaState()
            {
            }

            private void Apply(bool insert)
            {
                owner.isRecordingSuspended = true;
                try
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (insert)
                            owner.Insert(index + i, items[i]);
                        else
                            owner.RemoveAt(index);
                    }
                }
                finally
                {
                    owner.isRecordingSuspended = false;
                }
            }
        }
    }
}
