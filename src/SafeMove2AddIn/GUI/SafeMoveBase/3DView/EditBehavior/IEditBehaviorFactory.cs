namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior
{
    /// <summary>
    /// Interface for an edit behaviour factory
    /// </summary>
    internal interface IEditBehaviorFactory
    {
        /// <summary>
        /// Check if it is possible to create an edit behavior for the specified object
        /// </summary>
        /// <param name="obj">The object which should be edited</param>
        /// <returns></returns>
        bool CanEdit(object obj);

        /// <summary>
        /// Create an edit behavior for the specified object
        /// </summary>
        /// <param name="obj">The object which should be edited</param>
        /// <returns></returns>
        IEditBehavior CreateEditBehavior(object obj);
    }
}
