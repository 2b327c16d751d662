namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Interface for viewmodel that has a spatial constraint
    /// </summary>
    internal interface IHasSpatialConstraint
    {
        /// <summary>
        /// Gets the spatial constraint
        /// </summary>
        SpatialConstraint SpatialConstraint { get; }
    }
}
