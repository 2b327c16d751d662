namespace SafeMoveCommon.GUI
{
    /// <summary>Delete, copy and paste of one kind of object; <see cref="Copy"/> returns the data model put on the clipboard.</summary>
    public interface IEditAction
    {
        string CanNotPasteReason { get; }

        bool CanDelete(object objectToDelete);

        void Delete(object objectToDelete);

        bool CanCopy(object objectToCopy);

        object Copy(object objectToCopy);

        bool CanPaste(object objectToPaste, object pasteTarget);

        void Paste(object objectToPaste, object pasteTarget);
    }
}
