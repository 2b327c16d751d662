/*
 * Ties the tool-change safety function to this activation signal whenever either of the two
 * tool-change signal ids equals this signal's id, and re-checks that on every tool-change property
 * change.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels.Activation
{
    using System.ComponentModel;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;

    /// <summary>
    /// SafeMove 1.1 activation signal.
    /// </summary>
    internal class ActivationSignalViewModel : SafeMove_1._0.ViewModels.Activation.ActivationSignalViewModel
    {
        public ActivationSignalViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int signalId, int numberOfSlots = 5) 
            : base(mechanicalUnitGroup, signalId, numberOfSlots)
        {
            mechanicalUnitGroup.Tools.PropertyChanged += ToolChange_PropertyChanged;
            // Runs the handler once with null event args so that a matching tool change is
            // connected at construction, before any change event fires.
            ToolChange_PropertyChanged(mechanicalUnitGroup.Tools, null);
        }

        private void ToolChange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var toolChange = (ToolChangeViewModel) sender;

            // Disconnecting first means a tool change moved to another signal is dropped here
            // rather than left connected to this one.
            DisconnectFunction(toolChange.SafetyFunctionInfo);

            if (toolChange.ToolChangeSignal.SignalId == SignalId || toolChange.ToolChangeSignal.SignalId2 == SignalId)
            {
                ConnectFunction(toolChange.SafetyFunctionInfo, true);
            }
        }
    }
}
