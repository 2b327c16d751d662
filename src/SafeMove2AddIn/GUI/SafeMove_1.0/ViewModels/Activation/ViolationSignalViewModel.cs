/*
 * Keeps a violation signal's set of connected safety functions in step with the monitored axes
 * ranges, standstills and tool zones of one mechanical unit group. Items arriving through the
 * collections' Added events are checked against this signal's id and then watched for property
 * changes. Removed events disconnect them and drop the watch. A function counts as connected
 * whenever its connection's SignalId equals this signal's SignalId.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;

using SafeMoveCommon.Events;

using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation
{
    internal class ViolationSignalViewModel : SignalBaseViewModel<SafetyFunctionInfo>
    {
        private MechanicalUnitGroupViewModel mechanicalUnitGroup;
        
        public ViolationSignalViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int signalId, int numberOfSlots = 5)
            : base(signalId, numberOfSlots)
        {
            this.mechanicalUnitGroup = mechanicalUnitGroup;

            
            // Only items announced through these events are tracked, because the constructor adds
            // nothing up front.
            this.mechanicalUnitGroup.MonitoredAxesRanges.AxesRanges.Added += (o, a) =>
            {
                this.Add(a.Items.Select((i) => { return i.ViolationFunction; }));
            };
            this.mechanicalUnitGroup.MonitoredAxesRanges.AxesRanges.Removed += (o, a) =>
            {
                this.Remove(a.Items.Select((i) => { return i.ViolationFunction; }));
            };

            this.mechanicalUnitGroup.MonitoredStandstills.MonitoredStandstills.Added += (o, a) =>
            {
                this.Add(a.Items.Select((i) => { return i.ViolationFunction; }));
            };
            this.mechanicalUnitGroup.MonitoredStandstills.MonitoredStandstills.Removed += (o, a) =>
            {
                this.Remove(a.Items.Select((i) => { return i.ViolationFunction; }));
            };

            this.mechanicalUnitGroup.MonitoredToolZones.Zones.Added += (o, a) =>
            {
                this.Add(a.Items.Select((i) => { return i.ViolationFunction; }));
            };
            this.mechanicalUnitGroup.MonitoredToolZones.Zones.Removed += (o, a) =>
            {
                this.Remove(a.Items.Select((i) => { return i.ViolationFunction; }));
            };
        }

        /// <summary>
        /// Re-checks a watched connection after any property change on it, so moving it to or from
        /// this signal updates the connected set.
        /// </summary>
        private void ActivationFunction_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ViolationSignalConnectionViewModel vs = sender as ViolationSignalConnectionViewModel;

            if (vs == null)
                return;

            UpdateConnections(vs);
        }

        protected void Remove(IEnumerable<ViolationSignalConnectionViewModel> list)
        {
            foreach (ViolationSignalConnectionViewModel vs in list)
            {
                // Disconnects first, so a removed function does not stay listed under this signal
                // once its change notifications stop arriving here.
                DisconnectFunction(vs.SafetyFunctionInfo);
                vs.PropertyChanged -= ActivationFunction_PropertyChanged;
            }
        }

        protected void Add(IEnumerable<ViolationSignalConnectionViewModel> list)
        {
            foreach (ViolationSignalConnectionViewModel vs in list)
            {
                // The current SignalId is applied at once, because the handler only reacts to
                // later changes.
                UpdateConnections(vs);
                vs.PropertyChanged += ActivationFunction_PropertyChanged;
            }
        }

        protected void UpdateConnections(ViolationSignalConnectionViewModel signalActivationViewModel)
        {
            // When the ids match, the function is connected with the flag false. Any other id,
            // including a different signal's, disconnects it.
            if (signalActivationViewModel.SignalId == this.SignalId)
                ConnectFunction(signalActivationViewModel.SafetyFunctionInfo, false);
            else
                DisconnectFunction(signalActivationViewModel.SafetyFunctionInfo);
        }
    }
}
