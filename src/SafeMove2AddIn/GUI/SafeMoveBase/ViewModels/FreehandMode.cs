namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Different edit modes used by the interactive FreehandTools
    /// </summary>
    internal enum FreehandMode
    {
        /// <summary>
        /// The default value is Move, since None is last, not zero.
        /// </summary>
        Move,
        Rotate,
        Resize,
        None
    }
}
