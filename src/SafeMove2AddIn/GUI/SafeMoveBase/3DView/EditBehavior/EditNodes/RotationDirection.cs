namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes
{
    /// <summary>
    /// Rotation direction mainly used in circular edit nodes
    /// </summary>
    internal enum RotationDirection
    {
        /// <summary>
        /// The default value is X, since it is declared first.
        /// </summary>
        X, Y, Z
    }
}
