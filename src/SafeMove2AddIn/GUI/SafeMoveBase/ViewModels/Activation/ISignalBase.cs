namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Activation
{
    /// <summary>
    /// Interface for a signal base
    /// </summary>
    internal interface ISignalBase
    {
        /// <summary>
        /// Gets whether the signal is full
        /// </summary>
        bool IsFull { get; }
    }
}
