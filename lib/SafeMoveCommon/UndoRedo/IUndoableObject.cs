namespace SafeMoveCommon.UndoRedo
{
    /// <summary>An object whose [Undoable] fields are recorded into the host's undo history by <see cref="UndoableObjectExtensions.Backup"/>.</summary>
    public interface IUndoableObject
    {
        /// <summary>While true, changes of the object are not recorded.</summary>
        bool IsUndoRedoSuspended { get; set; }

        /// <summary>Called after undo or redo changed the object's fields.</summary>
        void OnUndoRedo();
    }
}
