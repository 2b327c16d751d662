namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Interface for a viewmodel that is a child of mechanicalUnitGroup
    /// </summary>
    internal interface IMechanicalUnitGroupChild
    {
        /// <summary>
        /// Gets the mechanicalUnitGroup
        /// </summary>
        MechanicalUnitGroupViewModel MechanicalUnitGroup { get; }
    }
}
