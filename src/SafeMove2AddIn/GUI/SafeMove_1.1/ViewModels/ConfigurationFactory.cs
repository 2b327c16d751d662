/*
 * Creates the SafeMove 1.1 versions of the tool, tool-zone and axes-range view models for one
 * mechanical unit group, overriding the 1.0 factory. A tool can be built empty, from a stored
 * Flange_Super_Pose data model, or from a station mechanism. In the last case the mechanism's
 * bounding-box corners become the tool's monitoring points. Lengths cross between the station's
 * meters and the data model's millimeters. Most zone and axes-range methods only pass their
 * arguments on to the matching 1.1 constructor.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using ABB.Robotics.Math;
    using ABB.Robotics.RobotStudio.Stations;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
    using SafeMoveConfigurations.Versions._1;
    using SafeMoveCommon.Math;

    /// <summary>
    /// Class responsible for creating ConfigurationParts.
    /// </summary>
    internal class ConfigurationFactory : SafeMove_1._0.ViewModels.ConfigurationFactory
    {
        #region Construction

        public ConfigurationFactory(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup)
        {
        }

        #endregion

        #region Factory methods

        public override SafeMoveBase.ViewModels.ToolViewModel CreateEmptyTool(int id)
        {
            return new ToolViewModel(this.mechanicalUnitGroup, id);
        }

        /// <summary>
        /// Builds a Flange_Super_Pose in memory and hands it to the data-model constructor, so an
        /// encapsulated tool takes the same path as a loaded one.
        /// </summary>
        public override SafeMoveBase.ViewModels.ToolViewModel EncapsulateTool(int id, Mechanism toolMechanism, Matrix4 offset, ToolDataViewModel toolData)
        {
            var bb = toolMechanism.GetBoundingBox(false);

            // Each bounding-box corner is transformed by offset before conversion, so the stored
            // points include that offset.
            var bbpoints = bb.Corners().Select(p => offset.MultiplyPoint(p)).ToArray();
            var internalPoints = new Pos[bbpoints.Length];

            for (int i = 0; i < bbpoints.Length; i++)
            {
                // Point ids here start at 0. A corner at x = 0.1 m is stored as Pos_X = 100 mm.
                internalPoints[i] = new Pos()
                {
                    Pos_X = UnitConverter.ConvertMeterToMilliMeter(bbpoints[i].x),
                    Pos_Y = UnitConverter.ConvertMeterToMilliMeter(bbpoints[i].y),
                    Pos_Z = UnitConverter.ConvertMeterToMilliMeter(bbpoints[i].z),
                    PosID = i
                };
            }

            // The TCP translation is converted to millimeters. The quaternion parts have no unit
            // and are copied unchanged.
            var internalTool = new Flange_Super_Pose()
            {
                x_0 = UnitConverter.ConvertMeterToMilliMeter(toolData.TCPMatrix.Translation.x),
                y_0 = UnitConverter.ConvertMeterToMilliMeter(toolData.TCPMatrix.Translation.y),
                z_0 = UnitConverter.ConvertMeterToMilliMeter(toolData.TCPMatrix.Translation.z),
                q_1 = toolData.TCPMatrix.Quaternion.q1,
                q_2 = toolData.TCPMatrix.Quaternion.q2,
                q_3 = toolData.TCPMatrix.Quaternion.q3,
                q_4 = toolData.TCPMatrix.Quaternion.q4,
                ToolID = id.ToString(),
                PosCount = bbpoints.Count(),
                Pos = internalPoints
            };

            return new ToolViewModel(this.mechanicalUnitGroup, id, internalTool);
        }

        public override object GetDataModel(SafeMoveBase.ViewModels.ToolViewModel tool)
        {
            // The cast expects a 1.1 tool; any other ToolViewModel subtype throws
            // InvalidCastException.
            return ((SafeMove_1._1.ViewModels.ToolViewModel)tool).GetDataModel();
        }

        public override SafeMove_1._0.ViewModels.ToolViewModel CreateTool(int id, Flange_Super_Pose dataModel)
        {
            return new ToolViewModel(this.mechanicalUnitGroup, id, dataModel);
        }

        public override SafeMoveBase.ViewModels.ToolViewModel CreateTool(object dataModel)
        {
            // dataModel must be a Flange_Super_Pose. The tool id comes from parsing its ToolID
            // string in the ToolViewModel constructor.
            return new ToolViewModel(this.mechanicalUnitGroup, (Flange_Super_Pose)dataModel);
        }


        public override SafeMove_1._0.ViewModels.MonitoredToolZoneViewModel CreateMonitoredToolZone(int zoneId, double top, double bottom, IEnumerable<Vector2D> points, bool includeElbow = false)
        {
            // Only the point-list zone constructors get the group cast to a more specific group
            // type. The data-model overloads below pass the field as it is.
            return new  MonitoredToolZoneViewModel((MechanicalUnitGroupViewModel)this.mechanicalUnitGroup, zoneId, top, bottom, points, includeElbow);
        }

        public override SafeMove_1._0.ViewModels.SupervisedToolZoneViewModel CreateSupervisedToolZone(int zoneId, double top, double bottom, IEnumerable<Vector2D> points, bool includeElbow = false)
        {
            return new SupervisedToolZoneViewModel((MechanicalUnitGroupViewModel)this.mechanicalUnitGroup, zoneId, top, bottom, points, includeElbow);
        }

        public override SafeMove_1._0.ViewModels.SupervisedToolZoneViewModel CreateSupervisedToolZone(int id, Zone zone)
        {
            return new SupervisedToolZoneViewModel(this.mechanicalUnitGroup, id, zone);
        }

        public override SafeMove_1._0.ViewModels.MonitoredToolZoneViewModel CreateMonitoredToolZone(int id, MZone zone)
        {
            return new MonitoredToolZoneViewModel(this.mechanicalUnitGroup, id, zone);
        }

        public override SafeMove_1._0.ViewModels.SupervisedAxesRangeViewModel CreateSupervisedAxesRange(int id, ToolZoneValueSet axesRange)
        {
            return new SupervisedAxesRangeViewModel(this.mechanicalUnitGroup, id, axesRange);
        }

        public override SafeMove_1._0.ViewModels.SupervisedAxesRangeViewModel CreateSupervisedAxesRange(int id)
        {
            return new SupervisedAxesRangeViewModel(this.mechanicalUnitGroup, id);
        }

        #endregion
    }
}
