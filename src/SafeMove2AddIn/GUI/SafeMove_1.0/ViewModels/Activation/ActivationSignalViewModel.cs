/*
 * Gathers the activation connections of one mechanical unit group under a single signal. The two
 * global speed functions are added once at construction. Axes ranges, standstills and tool zones
 * are added and removed through their collections' Added and Removed events, so the signal follows
 * the group's contents as they change.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;

using SafeMoveCommon.Events;

using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation
{
    internal class ActivationSignalViewModel : SignalBaseViewModel<SafetyFunctionInfo>
    {
        private MechanicalUnitGroupViewModel mechanicalUnitGroup;

        public ActivationSignalViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int signalId, int numberOfSlots = 5)
            : base(signalId, numberOfSlots)
        {
            this.mechanicalUnitGroup = mechanicalUnitGroup;
            // The global tool speed and axes speed functions are not in the watched collections,
            // so they are registered directly here.
            this.Add(new ActivationSignalConnectionViewModel[]
            {
                mechanicalUnitGroup.GlobalSafeToolSpeed.ActivationFunction,
                mechanicalUnitGroup.GlobalSafeAxesSpeed.ActivationFunction
            });
            
            // Each event carries the changed items. Their ActivationFunction connections are
            // projected lazily and passed to Add or Remove as one batch, and the same pattern
            // repeats for standstills and tool zones.
            this.mechanicalUnitGroup.SupervisedAxesRanges.AxesRanges.Added += (o, a) =>
            {
                this.Add(a.Items.Select((i) => { return i.ActivationFunction; }));
            };
            this.mechanicalUnitGroup.SupervisedAxesRanges.AxesRanges.Removed += (o, a) =>
            {
                this.Remove(a.Items.Select((i) => { return i.ActivationFunction; }));
            };

            this.mechanicalUnitGroup.SupervisedStandstills.SupervisedStandstills.Added += (o, a) =>
            {
                this.Add(a.Items.Select((i) => { return i.ActivationFunction; }));
            };
            this.mechanicalUnitGroup.SupervisedStandstills.SupervisedStandstills.Removed += (o, a) =>
            {
                this.Remove(a.Items.Select((i) => { return i.ActivationFunction; }));
            };

            this.mechanicalUnitGroup.SupervisedToolZones.Zones.Added += (o, a) =>
            {
                this.Add(a.Items.Select((i) => { return i.ActivationFunction; }));
            };
            this.mechanicalUnitGroup.SupervisedToolZones.Zones.Removed += (o, a) =>
            {
                this.Remove(a.Items.Select((i) => { return i.ActivationFunction; }));
            };
        }
    }
}
