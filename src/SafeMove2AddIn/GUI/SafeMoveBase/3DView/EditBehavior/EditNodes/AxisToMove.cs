namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes
{
    /// <summary>
    /// Which axis is going to be used when moving
    /// </summary>
    public enum AxisToMove
    {
        /// <summary>
        /// MOVEXY is declared first, so a default value moves both axes.
        /// </summary>
        MOVEXY,
        MOVEX,
        MOVEY
    }
}
