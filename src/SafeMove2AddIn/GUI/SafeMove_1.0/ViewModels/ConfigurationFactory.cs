/*
 * Creates the version 1 view models for tools, tool zones, axes ranges, standstills and joint
 * limits, each bound to the mechanical unit group passed to the constructor. Overloads that take a
 * configuration record without an id read the id from the record (ZoneID or ValueSetID). They then
 * forward to the virtual overload that takes an explicit id, so a subclass overriding that
 * overload changes both paths. Methods typed against the base ToolViewModel cast to or construct
 * the version 1 ToolViewModel, so shared code can work with base types while the data model stays
 * the version 1 Flange_Super_Pose.
 */
using System.Collections.Generic;

using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;

using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;


using SafeMoveCommon.Math;

using TranslationStrings = SafeMove2AddIn.GUI.Translation.TranslatableStrings;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal class ConfigurationFactory: ISafeMoveConfigurationFactory, SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.IConfigurationFactory
    {
        /// <summary>
        /// Every created view model shares this group, which is set once in the constructor and
        /// handed to each of them.
        /// </summary>
        protected MechanicalUnitGroupViewModel mechanicalUnitGroup;

        public SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.JointLimitViewModel CreateJointLimit(int jointId, double lowerBound, double upperBound)
        {
            return new JointLimitViewModel(jointId, lowerBound, upperBound);
        }

        /// <summary>
        /// The new tool starts with identity orientation and a zero TCP, as set up by the
        /// ToolViewModel constructor chain.
        /// </summary>
        public virtual SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.ToolViewModel CreateEmptyTool(int id)
        {
            return new ToolViewModel(mechanicalUnitGroup, id);
        }

        /// <summary>
        /// Orientation and TCP come from the quaternion and translation of toolData's TCP matrix.
        /// </summary>
        public virtual SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.ToolViewModel EncapsulateTool(int id, Mechanism toolMechanism,
            Matrix4 offset, ToolDataViewModel toolData)
        {
            return new ToolViewModel(mechanicalUnitGroup, id, toolData.TCPMatrix.Quaternion, toolData.TCPMatrix.Translation);
        }

        public virtual object GetDataModel(SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.ToolViewModel tool)
        {
            // The cast needs a version 1 ToolViewModel, and the result is that tool's
            // Flange_Super_Pose record.
            return ((ToolViewModel)tool).GetDataModel();
        }


        public virtual SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.ToolViewModel CreateTool(object dataModel)
        {
            // A dataModel of any other type makes the cast throw InvalidCastException.
            return new ToolViewModel(mechanicalUnitGroup, (SafeMoveConfigurations.Versions._1.Flange_Super_Pose)dataModel);
        }

        public virtual SupervisedToolZoneViewModel CreateSupervisedToolZone(int zoneId, double top, double bottom, IEnumerable<Vector2D> points, bool includeElbow = false)
        {
            return new SupervisedToolZoneViewModel(mechanicalUnitGroup, zoneId, top, bottom, points);
        }

        public virtual MonitoredToolZoneViewModel CreateMonitoredToolZone(int zoneId, double top, double bottom, IEnumerable<Vector2D> points, bool includeElbow = false)
        {
            // The monitored zone is built with false as its last argument, both here and in the
            // record-based overload.
            return new MonitoredToolZoneViewModel(mechanicalUnitGroup, zoneId, top, bottom, points, false);
        }


        public virtual SupervisedToolZoneViewModel CreateSupervisedToolZone(int id, SafeMoveConfigurations.Versions._1.Zone zone)
        {
            return new SupervisedToolZoneViewModel(mechanicalUnitGroup, id, zone);
        }

        public SupervisedToolZoneViewModel CreateSupervisedToolZone(SafeMoveConfigurations.Versions._1.Zone zone)
        {
            // For example, a zone record with ZoneID 4 becomes a zone view model with id 4.
            return CreateSupervisedToolZone(zone.ZoneID, zone);
        }

        public MonitoredToolZoneViewModel CreateMonitoredToolZone(SafeMoveConfigurations.Versions._1.MZone zone)
        {
            return CreateMonitoredToolZone(zone.ZoneID, zone);
        }

        public virtual MonitoredToolZoneViewModel CreateMonitoredToolZone(int id, SafeMoveConfigurations.Versions._1.MZone zone)
        {
            return new MonitoredToolZoneViewModel(mechanicalUnitGroup, id, zone, false);
        }

        public virtual SupervisedAxesRangeViewModel CreateSupervisedAxesRange(int id, SafeMoveConfigurations.Versions._1.ToolZoneValueSet axesRange)
        {
            return new SupervisedAxesRangeViewModel(mechanicalUnitGroup, id, axesRange);
        }

        public SupervisedAxesRangeViewModel CreateSupervisedAxesRange(SafeMoveConfigurations.Versions._1.ToolZoneValueSet axesRange)
        {
            return CreateSupervisedAxesRange(axesRange.ValueSetID, axesRange);
        }

        public virtual SupervisedAxesRangeViewModel CreateSupervisedAxesRange(int id)
        {
            // The id-only overloads pass true to the view model constructor in place of a
            // configuration record.
            return new SupervisedAxesRangeViewModel(mechanicalUnitGroup, id, true);
        }

        public virtual MonitoredAxesRangeViewModel CreateMonitoredAxesRange(int id, SafeMoveConfigurations.Versions._1.MValueSet axesRange)
        {
            return new MonitoredAxesRangeViewModel(mechanicalUnitGroup, id, axesRange);
        }

        public MonitoredAxesRangeViewModel CreateMonitoredAxesRange(SafeMoveConfigurations.Versions._1.MValueSet axesRange)
        {
            return CreateMonitoredAxesRange(axesRange.ValueSetID, axesRange);
        }

        public virtual MonitoredAxesRangeViewModel CreateMonitoredAxesRange(int id)
        {
            return new MonitoredAxesRangeViewModel(mechanicalUnitGroup, id, true);
        }

        public virtual ToolViewModel CreateTool(int id, SafeMoveConfigurations.Versions._1.Flange_Super_Pose dataModel)
        {
            // The tool id in the result comes from the ToolViewModel constructor, which uses 1.
            return new ToolViewModel(this.mechanicalUnitGroup, dataModel);
        }

        internal SupervisedStandstillViewModel CreateSupervisedStandstill(int id, SafeMoveConfigurations.Versions._1.StandstillSet standstill)
        {
            // The standstill creators are internal and have no overload without an id, unlike the
            // zone and range creators.
            return new SupervisedStandstillViewModel(mechanicalUnitGroup, id, standstill);
        }

        internal MonitoredStandstillViewModel CreateMonitoredStandstill(int id, SafeMoveConfigurations.Versions._1.MLowspeedSet mStandstill)
        {
            return new MonitoredStandstillViewModel(mechanicalUnitGroup, id, mStandstill);
        }

        public ConfigurationFactory(MechanicalUnitGroupViewModel mechanicalUnitGroupViewModel)
        {
            this.mechanicalUnitGroup = mechanicalUnitGroupViewModel;
        }
    }
}
