/*
 * Shows a supervised-axes-range violation as a text label at the violated joint of the mechanism.
 * Only when the group has an axes range whose Id equals violation.AxesRangeId does it build a
 * point view model on that joint, with a zero offset, and attach a violation label to it carrying
 * the description; otherwise the geometry shows nothing. It draws no graphics of its own, and
 * Dispose disposes the label and then the point view model this class created.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMove_1._3DView.Geometries.Violations
{
    using SafeMove2AddIn.ELog.SafeMove1;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

    using ABB.Robotics.RobotStudio.Stations;
    using ABB.Robotics.RobotStudio.Stations.Forms;

    using MechanicalUnitGroupViewModel = SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel;

    internal class SARViolationGeometry : SafetyGeometryBase
    {
        private PointGeometryViolationLabelGeometry jointLabel;
        private PointGeometryViewModel point;

        public SARViolationGeometry(MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel mechanism, SARViolation violation)
            : base(mechanicalUnitGroup, mechanism, violation, JointAttachmentInfo.None)
        {
            // With no matching axes range, jointLabel and point stay null, and Dispose skips them.
            if (mechanicalUnitGroup.SupervisedAxesRanges.AxesRanges.FirstOrDefault(a => a.Id == violation.AxesRangeId) != null)
            {
                JointAttachmentInfo info = new JointAttachmentInfo(mechanism, violation.JointId);
                // default(Vector3) is the zero vector, so the label sits at the joint's own
                // origin.
                point = new PointGeometryViewModel(null, mechanicalUnitGroup, info, default(ABB.Robotics.Math.Vector3), violation.Description);
                jointLabel = new PointGeometryViolationLabelGeometry(mechanicalUnitGroup, mechanism, point, info, violation.Description);
                AttachGeometry(jointLabel);
            }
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
            // Fields are set to null after disposal, so a second Dispose call does not dispose
            // them again.
            base.Dispose();

            if (jointLabel != null)
            {
                jointLabel.Dispose();
            }

            jointLabel = null;

            if (point != null)
            {
                point.Dispose();
            }

            point = null;
        }
    }
}
