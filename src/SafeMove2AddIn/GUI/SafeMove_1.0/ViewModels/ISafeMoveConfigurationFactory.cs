using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Math;
using SafeMoveConfigurations.Versions._1;
using System.Collections.Generic;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    /// <summary>
    /// Version 1 factory that adds zone and axes-range creators to IConfigurationFactory. Each kind
    /// has two overloads: one builds a new item from an id and values, the other wraps a version 1
    /// data model. Supervised kinds take Zone and ToolZoneValueSet, and monitored kinds take MZone
    /// and MValueSet. Zone overloads also take top, bottom, 2D points and includeElbow.
    /// </summary>
    internal interface ISafeMoveConfigurationFactory : IConfigurationFactory
    {
        /// <summary>
        /// Creates a new SupervisedToolZone and returns it
        /// </summary>
        SupervisedToolZoneViewModel CreateSupervisedToolZone(int zoneId, double top, double bottom,
            IEnumerable<Vector2D> points, bool includeElbow);

        /// <summary>
        /// Creates a new SupervisedToolZone given the dataModel and returns it
        /// </summary>
        SupervisedToolZoneViewModel CreateSupervisedToolZone(SafeMoveConfigurations.Versions._1.Zone zone);

        /// <summary>
        /// Creates a new MonitoredToolZone and returns it
        /// </summary>
        MonitoredToolZoneViewModel CreateMonitoredToolZone(int zoneId, double top, double bottom,
            IEnumerable<Vector2D> points, bool includeElbow);

        /// <summary>
        /// Creates a new MonitoredToolZone given the dataModel and returns it
        /// </summary>
        MonitoredToolZoneViewModel CreateMonitoredToolZone(SafeMoveConfigurations.Versions._1.MZone zone);

        /// <summary>
        /// Creates a new SuperviseAxesRangeViewModel given the dataModel and returns it
        /// </summary>
        SupervisedAxesRangeViewModel CreateSupervisedAxesRange(ToolZoneValueSet axesRange);

        /// <summary>
        /// Creates a new SupervisedAxesRange and returns it
        /// </summary>
        SupervisedAxesRangeViewModel CreateSupervisedAxesRange(int id);

        /// <summary>
        /// Creates a new MonitoredAxesRangeViewModel given the dataModel and returns it
        /// </summary>
        MonitoredAxesRangeViewModel CreateMonitoredAxesRange(MValueSet axesRange);

        /// <summary>
        /// Creates a new MonitoredAxesRangeViewModel and returns it
        /// </summary>
        MonitoredAxesRangeViewModel CreateMonitoredAxesRange(int id);
    }
}
