/*
 * Shows a supervised-tool-zone violation as up to two text labels: one above the violated zone
 * carrying the violation description, and one where the robot caused it. Zone and tool are looked
 * up by Id in the mechanical unit group; a missing zone skips the zone label, and a missing tool
 * skips the cause label entirely, including the elbow case. The cause picks where the second label
 * goes: the tool's first point for speed, position and orientation causes, the robot's elbow
 * offset for the elbow cause, or one of the tool's additional points for the numbered tool-point
 * causes. No graphics of its own are drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMove_1._3DView.Geometries.Violations
{
    using ABB.Robotics.Math;
    using ABB.Robotics.RobotStudio.Stations;
    using ABB.Robotics.RobotStudio.Stations.Forms;

    using SafeMove2AddIn.ELog.SafeMove1;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels;
    using SafeMove2AddIn.GUI.SafeMoveBase;
    using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
    using SafeMove2AddIn.GUI.Translation;

    using MechanicalUnitGroupViewModel = SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel;
    using SupervisedToolZoneViewModel = SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.SupervisedToolZoneViewModel;
    using ToolViewModel = SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.ToolViewModel;

    internal class STZViolationGeometry : SafetyGeometryBase
    {
        private ZoneViolationLabelGeometry zoneLabel;
        private ViolationLabelGeometry causeLabel;

        public STZViolationGeometry(MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel mechanism, STZViolation violation)
            : base(mechanicalUnitGroup, mechanism, violation, JointAttachmentInfo.None)
        {
            // FirstOrDefault yields null when no zone has the violation's ZoneId.
            SupervisedToolZoneViewModel zone = mechanicalUnitGroup.SupervisedToolZones.Zones.FirstOrDefault(z => z.Id == violation.ZoneId);
            // Searched as the base ToolViewModel type and then cast with as, so a tool of another
            // derived type gives null, just like a missing Id.
            ToolViewModel tool = mechanicalUnitGroup.Tools.Items.FirstOrDefault<SafeMoveBase.ViewModels.ToolViewModel>(t => t.Id == violation.ToolId) as ToolViewModel;

            if (zone != null)
            {
                zoneLabel = new ZoneViolationLabelGeometry(mechanicalUnitGroup, mechanism, zone, JointAttachmentInfo.None, violation.Description);
                AttachGeometry(zoneLabel);
            }

            if (tool != null)
            {
                // Stays null for any cause not listed in the switch, so no cause label is
                // attached.
                causeLabel = null;

                switch (violation.Cause)
                {
                    case STZViolationCause.SpeedExceeded:
                        // First throws InvalidOperationException if the tool has no points.
                        causeLabel = new PointGeometryViolationLabelGeometry(mechanicalUnitGroup, mechanism, tool.Points.First(), JointAttachmentInfo.Flange(tool.AssociatedMechanism), TranslatableStrings.Instance.VIOLATION_STZ_SpeedExceeded);
                        break;
                    case STZViolationCause.WrongToolPosition:
                        causeLabel = new PointGeometryViolationLabelGeometry(mechanicalUnitGroup, mechanism, tool.Points.First(), JointAttachmentInfo.Flange(tool.AssociatedMechanism), TranslatableStrings.Instance.VIOLATION_STZ_WrongToolPosition);
                        break;
                    case STZViolationCause.WrongToolOrientation:
                        causeLabel = new PointGeometryViolationLabelGeometry(mechanicalUnitGroup, mechanism, tool.Points.First(), JointAttachmentInfo.Flange(tool.AssociatedMechanism), TranslatableStrings.Instance.VIOLATION_STZ_WrongToolOrientation);
                        break;
                    case STZViolationCause.WrongElbowPosition:
                        // Anchored to the elbow attachment instead of the flange, since the label
                        // marks the robot's elbow offset rather than a tool point.
                        causeLabel = new PointGeometryViolationLabelGeometry(mechanicalUnitGroup, mechanism, mechanicalUnitGroup.Robot.ElbowOffset, new ElbowJointAttachmentInfo(mechanicalUnitGroup.Robot), TranslatableStrings.Instance.VIOLATION_STZ_WrongElbowPosition);
                        break;
                    case STZViolationCause.WrongToolPointPosition_1:
                        // Each WrongToolPointPosition_N maps to zero-based index N-1 in
                        // AdditionalPoints; for example WrongToolPointPosition_3 uses index 2.
                        causeLabel = CreateToolPointLabel(mechanicalUnitGroup, mechanism, tool as SafeMove_1._1.ViewModels.ToolViewModel, 0, TranslatableStrings.Instance.VIOLATION_STZ_WrongToolPointPosition_Format);
                        break;
                    case STZViolationCause.WrongToolPointPosition_2:
                        causeLabel = CreateToolPointLabel(mechanicalUnitGroup, mechanism, tool as SafeMove_1._1.ViewModels.ToolViewModel, 1, TranslatableStrings.Instance.VIOLATION_STZ_WrongToolPointPosition_Format);
                        break;
                    case STZViolationCause.WrongToolPointPosition_3:
                        causeLabel = CreateToolPointLabel(mechanicalUnitGroup, mechanism, tool as SafeMove_1._1.ViewModels.ToolViewModel, 2, TranslatableStrings.Instance.VIOLATION_STZ_WrongToolPointPosition_Format);
                        break;
                    case STZViolationCause.WrongToolPointPosition_4:
                        causeLabel = CreateToolPointLabel(mechanicalUnitGroup, mechanism, tool as SafeMove_1._1.ViewModels.ToolViewModel, 3, TranslatableStrings.Instance.VIOLATION_STZ_WrongToolPointPosition_Format);
                        break;
                    case STZViolationCause.WrongToolPointPosition_5:
                        causeLabel = CreateToolPointLabel(mechanicalUnitGroup, mechanism, tool as SafeMove_1._1.ViewModels.ToolViewModel, 4, TranslatableStrings.Instance.VIOLATION_STZ_WrongToolPointPosition_Format);
                        break;
                    case STZViolationCause.WrongToolPointPosition_6:
                        causeLabel = CreateToolPointLabel(mechanicalUnitGroup, mechanism, tool as SafeMove_1._1.ViewModels.ToolViewModel, 5, TranslatableStrings.Instance.VIOLATION_STZ_WrongToolPointPosition_Format);
                        break;
                    case STZViolationCause.WrongToolPointPosition_7:
                        causeLabel = CreateToolPointLabel(mechanicalUnitGroup, mechanism, tool as SafeMove_1._1.ViewModels.ToolViewModel, 6, TranslatableStrings.Instance.VIOLATION_STZ_WrongToolPointPosition_Format);
                        break;
                    case STZViolationCause.WrongToolPointPosition_8:
                        causeLabel = CreateToolPointLabel(mechanicalUnitGroup, mechanism, tool as SafeMove_1._1.ViewModels.ToolViewModel, 7, TranslatableStrings.Instance.VIOLATION_STZ_WrongToolPointPosition_Format);
                        break;
                }

                // Null here means either a cause the switch does not handle or
                // CreateToolPointLabel finding no usable point.
                if (causeLabel != null)
                {
                    AttachGeometry(causeLabel);
                }
            }
        }

        /// <summary>
        /// Returns null when the tool is not the SafeMove 1.1 ToolViewModel or has too few
        /// additional points; for toolPoint 2 with two additional points, 2 &lt;= 2 holds, so no
        /// label is made.
        /// </summary>
        private ViolationLabelGeometry CreateToolPointLabel(MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel mechanism, SafeMove_1._1.ViewModels.ToolViewModel tool, int toolPoint, string localizedTextFormat)
        {
            if (tool == null || tool.AdditionalPoints.Count <= toolPoint)
            {
                return null;
            }

            // The format string receives the zero-based index, so WrongToolPointPosition_3 formats
            // {0} as 2.
            return new PointGeometryViolationLabelGeometry(mechanicalUnitGroup, mechanism, tool.AdditionalPoints[toolPoint], JointAttachmentInfo.Flange(tool.AssociatedMechanism), String.Format(localizedTextFormat, toolPoint));
        }

        protected override IEnumerable<TemporaryGraphic> TemporaryGraphics
        {
            get
            {
                return new TemporaryGraphic[0];
            }
        }

        public override bool ContainsGraphic(TemporaryGraphic graphic)
        {
            return false;
        }

        protected override void DeleteTemporaryGraphics()
        {
        }

        protected override void CreateTemporaryGraphics()
        {
        }

        public override void Dispose()
        {
            // The base is torn down before the two labels are disposed; both fields are then
            // cleared, so a repeat call skips them.
            base.Dispose();

            if (zoneLabel != null)
            {
                zoneLabel.Dispose();
            }

            zoneLabel = null;

            if (causeLabel != null)
            {
                causeLabel.Dispose();
            }

            causeLabel = null;
        }
    }
}
