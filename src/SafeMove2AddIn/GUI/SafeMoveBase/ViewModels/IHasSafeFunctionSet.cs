using SafeMoveCommon.Collections;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Interface for viewmodel which contains a safe function set
    /// </summary>
    internal interface IHasSafeFunctionSet<T> where T : class, ISafeFunctionSetItem
    {
        /// <summary>
        /// Gets the safe function set
        /// </summary>
        SafeFunctionSet<T> Items { get; }
    }
}
