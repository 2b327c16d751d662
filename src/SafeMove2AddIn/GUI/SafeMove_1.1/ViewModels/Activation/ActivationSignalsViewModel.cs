/*
 * Adds a shared permanent activation signal with id 99 to the SafeMove 1.1 signal collection, and
 * makes the collection build 1.1 signal view models. Lookups of id 99 return that single static
 * instance instead of reaching the base collection.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels.Activation
{
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;

    /// <summary>
    /// SafeMove 1.1 activation signals
    /// </summary>
    internal class ActivationSignalsViewModel : SafeMove_1._0.ViewModels.Activation.ActivationSignalsViewModel
    {
        #region Special Signals

        /// <summary>
        /// A single instance, created once in the static constructor and shared by every
        /// collection.
        /// </summary>
        public static readonly SignalBaseViewModel<SafetyFunctionInfo> PermanentSignal;

        static ActivationSignalsViewModel()
        {
            PermanentSignal = new PermanentSignalViewModel();
        }

        private class PermanentSignalViewModel : SignalBaseViewModel<SafetyFunctionInfo>
        {
            public PermanentSignalViewModel()
                : base(99, int.MaxValue)
            {
            }
        }

        #endregion

        public ActivationSignalsViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup) : base(mechanicalUnitGroup)
        {
        }

        protected override SignalBaseViewModel<SafetyFunctionInfo> CreateSignal(int signalId)
        {
            // Builds the 1.1 subclass, which follows the tool-change settings. The group is cast
            // to the group type that constructor takes.
            return new ActivationSignalViewModel((MechanicalUnitGroupViewModel) mechanicalUnitGroup, signalId);
        }

        public override SignalBaseViewModel<SafetyFunctionInfo> GetSignal(int signalId)
        {
            // Checked before the base lookup, so id 99 is never passed to it.
            if (signalId == PermanentSignal.SignalId)
            {
                return PermanentSignal;
            }
            else
            {
                return base.GetSignal(signalId);
            }
        }
    }
}
