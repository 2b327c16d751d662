using SafeMove2AddIn.GUI.ViewModels.Math;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Interface for viewmodel that has a local matrix
    /// </summary>
    internal interface IHasLocalMatrix
    {
        /// <summary>
        /// Gets the local matrix
        /// </summary>
        MatrixViewModel LocalMatrix { get; }
    }
}
