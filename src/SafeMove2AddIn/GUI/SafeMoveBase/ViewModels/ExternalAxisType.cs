namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Represents the different types of External Axis Joints
    /// </summary>
    internal enum ExternalAxisType
    {
        Single = 0,
        ErrorModel = 1,
        GeneralKinematics = 2,
        /// <summary>
        /// Robot shares the value 2 with GeneralKinematics, so the two compare equal and cannot be
        /// told apart after assignment.
        /// </summary>
        Robot = GeneralKinematics,
    }
}
