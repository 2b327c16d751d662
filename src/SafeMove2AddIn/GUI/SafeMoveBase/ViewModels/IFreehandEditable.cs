namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Interface for viewmodel that can be manipulated using freehand
    /// </summary>
    internal interface IFreehandEditable
    {
        /// <summary>
        /// Move reference coordinate system
        /// </summary>
        RefCoordSysEx FreehandMoveRefCoordSystems { get; }

        /// <summary>
        /// Rotate reference coordinate system
        /// </summary>
        RefCoordSysEx FreehandRotateRefCoordSystems { get; }

        /// <summary>
        /// Resize reference coordinate system
        /// </summary>
        RefCoordSysEx FreehandResizeRefCoordSystems { get; }
    }
}
