using System.ComponentModel;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities
{
    internal interface IParameterValidator : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets you if the validator contains any validation problems
        /// </summary>
        bool Any { get; }
    }
}
