namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Activation
{
    /// <summary>
    /// Interface for a signal connection base
    /// </summary>
    internal interface ISignalConnectionBase
    {
        /// <summary>
        /// Checks if a signal is compatible with this signal connection
        /// </summary>
        /// <param name="signal"></param>
        /// <returns></returns>
        bool IsSignalCompatible(ISignalBase signal);
    }
}
