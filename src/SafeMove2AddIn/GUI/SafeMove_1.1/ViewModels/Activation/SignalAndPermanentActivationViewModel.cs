/*
 * Lets a safety function's activation be either an ordinary input signal or the permanent signal
 * with id 99, and exposes that choice as a bool for binding. The bool is derived from the current
 * signal. A change reported for SignalId is raised again as a change of IsPermanentlyActive, so
 * bound views refresh.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels.Activation
{
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
    using SafeMoveCommon.UndoRedo;

    /// <summary>
    /// View model for an activation change with permanent activation (input 99) being available.
    /// </summary>
    internal class SignalAndPermanentActivationViewModel : ActivationSignalConnectionViewModel
    {
        /// <summary>
        /// Gets or sets whether permanent activation (input 99) is used.
        /// </summary>
        public bool IsPermanentlyActive
        {
            // Reference comparison with the shared static instance, so only that object counts as
            // permanent.
            get { return Signal == ActivationSignalsViewModel.PermanentSignal;}
            set
            {
                if (value)
                {
                    Signal = ActivationSignalsViewModel.PermanentSignal;
                }
                else
                {
                    // Turning it off picks the first compatible signal. When none exists, the
                    // override below returns the permanent signal again, so the property stays
                    // true.
                    Signal = GetFirstCompatibleSignal(SignalsCollection);
                }
            }
        }

        public SignalAndPermanentActivationViewModel(IUndoableObject undoRedoParent, SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, SafetyFunctionInfo safetyFunctionInfo, int inputId)
            : this(undoRedoParent, mechanicalUnitGroup, safetyFunctionInfo, mechanicalUnitGroup.ActivationSignals.GetSignal(inputId))
        {
        }

        public SignalAndPermanentActivationViewModel(IUndoableObject undoRedoParent, SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, SafetyFunctionInfo safetyFunctionInfo, SignalBaseViewModel<SafetyFunctionInfo> signal) : base(undoRedoParent, mechanicalUnitGroup, safetyFunctionInfo, signal)
        {
            PropertyChanged += (o, a) =>
                               {
                                   if (a.PropertyName.Equals(nameof(SignalId)))
                                   {
                                       RaisePropertyChanged(nameof(IsPermanentlyActive));
                                   }
                               };
        }

        /// <summary>
        /// Choose a preferred initial value for the signal.
        /// </summary>
        protected override SignalBaseViewModel<SafetyFunctionInfo> GetFirstCompatibleSignal(SignalsBaseViewModel<SafetyFunctionInfo> signalsCollection)
        {
            // Null from the base means no ordinary signal fits. The permanent signal is used
            // instead, so this method never returns null.
            return base.GetFirstCompatibleSignal(signalsCollection) ?? ActivationSignalsViewModel.PermanentSignal;
        }
    }
}
