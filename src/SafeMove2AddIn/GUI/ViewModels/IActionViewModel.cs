using System.ComponentModel;

namespace SafeMove2AddIn.GUI.ViewModels
{
    /// <summary>
    /// Interface for an action
    /// </summary>
    internal interface IActionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the base type that this action can be applied to
        /// </summary>
        System.Type TargetBaseType { get; }

        /// <summary>
        /// Gets the object that this action has been applied to
        /// </summary>
        object Target { get; set; }

        /// <summary>
        /// Gets a caption for the action
        /// </summary>
        string Caption { get; }
    }
}
