/*
 * Extends the undoable-set behaviour by hooking OnChanged, which the base set calls after each
 * add, remove, replacement and clear. The hook first moves ContainingCollection links, then
 * records one SetChange holding the removed and added arrays, and last lets the base raise events.
 * Undo and redo replay through Remove and the indexer with recording suspended, so replay is not
 * recorded again. ChangeId does not call OnChanged, so id changes are not recorded here.
 */
using RobotStudio.API.Core;
using SafeMoveCommon.UndoRedo;

namespace SafeMoveCommon.Collections
{
    /// <summary>
    /// <see cref="SafeFunctionSet{T}"/> whose additions, removals, replacements and clearing are recorded into the host's undo
    /// history (unless undo of <c>undoRedoParent</c> is suspended). Items that are <see cref="IUndoableCollectionItem"/> get
    /// this set as their containing collection.
    /// </summary>
    public class UndoableSafeFunctionSet<T> : SafeFunctionSet<T>
        where T : class, ISafeFunctionSetItem
    {
        private readonly IUndoableObject undoRedoParent;
        /// <summary>
        /// True only while a SetChange replays, so those changes do not land in the undo history.
        /// </summary>
        private bool isRecordingSuspended;

        public UndoableSafeFunctionSet(IUndoableObject undoRedoParent, int maxCount, int idOffset, bool expandable)
            : base(maxCount, idOffset, expandable)
        {
            this.undoRedoParent = undoRedoParent;
        }

        protected override void OnChanged(T[] removed, T[] added)
        {
            foreach (T item in removed)
            {
                // The link is cleared only if it still points here, so an item already moved to
                // another collection keeps its link.
                if (item is IUndoableCollectionItem collectionItem && collectionItem.ContainingCollection == this)
                    collectionItem.ContainingCollection = null;
            }
            foreach (T item in added)
            {
                if (item is IUndoableCollectionItem collectionItem)
                    collectionItem.ContainingCollection = this;
            }
            // The change is recorded before any Added, Removed or CollectionChanged handler runs.
            if (!isRecordingSuspended && !UndoRedoHelper.IsRecordingSuspended(undoRedoParent))
                UndoManager.AddChange(new SetChange(this, removed, added));
            base.OnChanged(removed, added);
        }

        /// <summary>Undo takes the added items out and puts the removed ones back; redo does the opposite.</summary>
        private sealed class SetChange : IUndoChange
        {
            private readonly UndoableSafeFunctionSet<T> owner;
            private readonly T[] removed;
            private readonly T[] added;

            public SetChange(UndoableSafeFunctionSet<T> owner, T[] removed, T[] added)
            {
                this.owner = owner;
                this.removed = removed;
                this.added = added;
            }

            public void Undo()
            {
                Apply(added, removed);
            }

            public void Redo()
            {
                Apply(removed, added);
            }

            public void OnCloseDeltaState()
            {
            }

            public void OnReopenDeltaState()
            {
            }

            private void Apply(T[] takeOut, T[] putIn)
            {
                owner.isRecordingSuspended = true;
                try
                {
                    // Items are taken out by reference and put back under their current Id; replay
                    // passes through OnChanged again, so ContainingCollection links follow.
                    foreach (T item in takeOut)
                        owner.Remove(item);
                    foreach (T item in putIn)
                        owner[item.Id] = item;
                }
                finally
                {
                    // Reset in finally so a throwing Remove or indexer, such as an id out of
                    // range, does not leave recording off.
                    owner.isRecordingSuspended = false;
                }
            }
        }
    }
}
