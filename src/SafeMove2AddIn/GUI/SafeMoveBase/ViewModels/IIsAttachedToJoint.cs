namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Something thats attached to a joint
    /// </summary>
    internal interface IIsAttachedToJoint
    {
        /// <summary>
        /// Gets info about the joint that this is attached to
        /// </summary>
        JointAttachmentInfo AttachedToJoint { get; }
    }
}
