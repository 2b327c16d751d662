/*
 * Base for view models that report property changes. Derived classes call RaisePropertyChanged
 * from their setters, and the all-properties form hands that same method to an extension.
 */
using System.ComponentModel;
using SafeMoveCommon.Extensions;

namespace SafeMoveCommon.GUI.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscriber the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Raises <see cref="PropertyChanged"/> for each public property (after undo or redo).</summary>
        protected void RaisePropertyChangedForAllProperties()
        {
            this.RaisePropertyChangedForAllProperties(RaisePropertyChanged);
        }
    }
}
