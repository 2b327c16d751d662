namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Interface for a viewmodel that contains joint ids
    /// </summary>
    internal interface IJointInfo
    {
        /// <summary>
        /// Gets the joint id
        /// </summary>
        int JointId { get; }
    }
}
