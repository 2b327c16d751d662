/*
 * Adds an exclusion switch to an activation signal connection. A connection counts as excluded
 * when it holds the NO_SIGNAL id, and the switch follows SignalId through the object's own change
 * notifications.
 */
using SafeMoveCommon.UndoRedo;
using System.ComponentModel;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation
{
    internal class ActivationSignalConnectionWithExcludeViewModel : ActivationSignalConnectionViewModel
    {
        public bool IsExcluded
        {
            get
            {
                return SignalId == NO_SIGNAL;
            }
            set
            {
                if (value)
                {
                    SignalId = NO_SIGNAL;
                }
                else
                {
                    // Clearing exclusion picks the first compatible entry from SignalsCollection
                    // rather than restoring an earlier signal.
                    Signal = GetFirstCompatibleSignal(SignalsCollection);
                }
            }
        }

        public ActivationSignalConnectionWithExcludeViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup,
            SafetyFunctionInfo safeFunctionInfo)
            : base(undoRedoParent, mechanicalUnitGroup, safeFunctionInfo, false)
        {
            this.PropertyChanged += SignalActivationWithExcludeViewModel_PropertyChanged;
        }

        void SignalActivationWithExcludeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsExcluded is computed from SignalId, so it needs its own notification whenever
            // SignalId changes.
            if(e.PropertyName.Equals("SignalId"))
            {
                RaisePropertyChanged("IsExcluded");
            }
        }
    }
}
