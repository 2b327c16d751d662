/*
 * Wires the clipboard edit actions of this configuration version to its view model types, and
 * defines the two standstill actions. Initialize hands one action instance to ClipboardHandler for
 * both a list view model and its item view model, so copy and paste on either node go through the
 * same object. Each standstill action finds the target list from a copied item's mechanical unit
 * group, reserves a free id, and rebuilds the pasted data as a new view model. It converts between
 * the supervised and monitored standstill data types, so an entry copied from one list can be
 * pasted into the other.
 */
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.UI;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.Utilitites;
using SafeMove2AddIn.GUI.Utilitites.Extensions;
using SafeMoveCommon.Collections;
using SafeMoveConfigurations.Versions._1;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal static class EditActions
    {
        /// <summary>
        /// Until this runs, ClipboardHandler has no action registered for these types. Each pair of
        /// RegisterAction calls shares a single instance, so whatever state that action keeps is
        /// common to the list node and its item nodes.
        /// </summary>
        public static void Initialize()
        {
            //Tools
            var toolsEditAction = new ToolsEditAction();
            ClipboardHandler.RegisterAction(typeof(ToolViewModel), toolsEditAction);
            // The tool change node reuses the tools action rather than getting one of its own.
            ClipboardHandler.RegisterAction(typeof(ToolChangeViewModel), toolsEditAction);

            //Zones
            var toolZonesEditAction = new SupervisedToolZonesEditAction();
            ClipboardHandler.RegisterAction(typeof(SupervisedToolZoneViewModel), toolZonesEditAction);
            ClipboardHandler.RegisterAction(typeof(SupervisedToolZonesViewModel), toolZonesEditAction);

            var monitoredToolZonesEditAction = new MonitoredToolZonesEditAction();
            ClipboardHandler.RegisterAction(typeof(MonitoredToolZoneViewModel), monitoredToolZonesEditAction);
            ClipboardHandler.RegisterAction(typeof(MonitoredToolZonesViewModel), monitoredToolZonesEditAction);

            //AxesRange
            var supervisedAxesRangeEditAction = new SupervisedAxesRangeEditAction();
            ClipboardHandler.RegisterAction(typeof(SupervisedAxesRangeViewModel), supervisedAxesRangeEditAction);
            ClipboardHandler.RegisterAction(typeof(SupervisedAxesRangesViewModel), supervisedAxesRangeEditAction);

            var monitoredAxesRangeEditAction = new MonitoredAxesRangeEditAction();
            ClipboardHandler.RegisterAction(typeof(MonitoredAxesRangeViewModel), monitoredAxesRangeEditAction);
            ClipboardHandler.RegisterAction(typeof(MonitoredAxesRangesViewModel), monitoredAxesRangeEditAction);

            //Standstill
            var supervisedStandstillEditAction = new SupervisedStandstillEditAction();
            ClipboardHandler.RegisterAction(typeof(SupervisedStandstillsViewModel), supervisedStandstillEditAction);
            ClipboardHandler.RegisterAction(typeof(SupervisedStandstillViewModel), supervisedStandstillEditAction);

            var monitoredStandstillEditAction = new MonitoredStandstillEditAction();
            ClipboardHandler.RegisterAction(typeof(MonitoredStandstillsViewModel), monitoredStandstillEditAction);
            ClipboardHandler.RegisterAction(typeof(MonitoredStandstillViewModel), monitoredStandstillEditAction);
        }
    }

    /// <summary>
    /// Handles copy and paste for monitored standstills. The base constructor receives the
    /// StandstillSet and MLowspeedSet types, the two data models that CreateViewModel below can
    /// turn into an entry.
    /// </summary>
    internal class MonitoredStandstillEditAction : SafeFunctionEditActionBase<MonitoredStandstillsViewModel, MonitoredStandstillViewModel>
    {
        public MonitoredStandstillEditAction()
            : base(typeof(StandstillSet), typeof(MLowspeedSet))
        {
        }

        protected override ILimitedCollection<MonitoredStandstillViewModel> GetCollection(MonitoredStandstillsViewModel collection)
        {
            return collection.MonitoredStandstills;
        }

        protected override MonitoredStandstillsViewModel GetCollectionContainer(
            MonitoredStandstillViewModel child)
        {
            // The cast requires the child's group to be this version's
            // MechanicalUnitGroupViewModel; a group of another type throws InvalidCastException.
            return ((MechanicalUnitGroupViewModel)child.MechanicalUnitGroup).MonitoredStandstills;
        }

        protected override MonitoredStandstillViewModel CreateViewModel(
            MonitoredStandstillsViewModel targetCollection, ILimitedCollection<MonitoredStandstillViewModel> collection, object dataModel)
        {
            // The id is reserved first. When the target list has no free id, nothing is created
            // and null is returned, whatever the data.
            if (!targetCollection.MonitoredStandstills.TryGetAvailableId(out var id))
                return null;

            if (dataModel is MLowspeedSet model)
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateMonitoredStandstill(id, model);

            // A supervised standstill is converted: each joint's JointID, Supervision and
            // Tolerance are copied into an MLowspeed entry, Output_ID is set to 1 and ValueSetID
            // to the new id. For example, a StandstillSet with joints 1 and 2 becomes an
            // MLowspeedSet with two MLowspeed entries for joints 1 and 2.
            if (dataModel is StandstillSet standstill)
            {
                model = new MLowspeedSet()
                {
                    Output_ID = 1,
                    ValueSetID = id,
                    MLowspeed = standstill.Standstill.Select(m => new MLowspeed()
                    {
                        JointID = m.JointID,
                        Supervision = m.Supervision,
                        Tolerance = m.Tolerance
                    }).ToArray(),
                };
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateMonitoredStandstill(id, model);
            }

            // Any other data type yields null, so nothing is pasted.
            return null;
        }

        protected override object GetDataModel(MonitoredStandstillViewModel child)
        {
            return child.GetDataModel();
        }
    }

    /// <summary>
    /// Mirror of MonitoredStandstillEditAction for the supervised list: StandstillSet is taken as
    /// it is, and an MLowspeedSet is converted into one.
    /// </summary>
    internal class SupervisedStandstillEditAction : SafeFunctionEditActionBase<SupervisedStandstillsViewModel, SupervisedStandstillViewModel>
    {
        public SupervisedStandstillEditAction()
            : base(typeof(StandstillSet), typeof(MLowspeedSet))
        {
        }

        protected override ILimitedCollection<SupervisedStandstillViewModel> GetCollection(
            SupervisedStandstillsViewModel collection)
        {
            return collection.SupervisedStandstills;
        }

        protected override SupervisedStandstillsViewModel GetCollectionContainer(
            SupervisedStandstillViewModel child)
        {
            return ((MechanicalUnitGroupViewModel)child.MechanicalUnitGroup).SupervisedStandstills;
        }

        protected override SupervisedStandstillViewModel CreateViewModel(
            SupervisedStandstillsViewModel targetCollection, ILimitedCollection<SupervisedStandstillViewModel> collection, object dataModel)
        {
            // Same order as the monitored action: if the supervised list has no free id, nothing
            // is pasted.
            if (!targetCollection.SupervisedStandstills.TryGetAvailableId(out var id))
                return null;

            if (dataModel is StandstillSet model)
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateSupervisedStandstill(id, model);

            if (dataModel is MLowspeedSet lowspeed)
            {
                // The conversion from a monitored standstill keeps JointID, Tolerance and
                // Supervision for each joint, sets Input_ID to 1 and uses the new id as
                // ValueSetID.
                model = new StandstillSet()
                {
                    Input_ID = 1,
                    ValueSetID = id,
                    Standstill = lowspeed.MLowspeed.Select(m => new Standstill()
                    {
                        JointID = m.JointID,
                        Tolerance = m.Tolerance,
                        Supervision = m.Supervision
                    }).ToArray()
                };
                return ((ConfigurationFactory)targetCollection.MechanicalUnitGroup.ConfigurationFactory).CreateSupervisedStandstill(id, model);
            }

            return null;
        }

        protected override object GetDataModel(SupervisedStandstillViewModel child)
        {
            return child.GetDataModel();
        }
    }
}
