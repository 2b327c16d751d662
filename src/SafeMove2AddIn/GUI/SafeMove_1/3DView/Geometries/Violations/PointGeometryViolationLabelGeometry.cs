/*
 * Places a violation label at a point view model's position and redraws it each time that
 * position's values change.
 */
using System;

namespace SafeMove2AddIn.GUI.SafeMove_1._3DView.Geometries.Violations
{
    using ABB.Robotics.Math;

    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

    internal class PointGeometryViolationLabelGeometry : ViolationLabelGeometry
    {
        private PointGeometryViewModel point;

        public PointGeometryViolationLabelGeometry(MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel associatedMechanism, PointGeometryViewModel point, JointAttachmentInfo attachedToJoint, string localizedText)
            : base(mechanicalUnitGroup, associatedMechanism, point, attachedToJoint, localizedText)
        {
            this.point = point;
            point.Position.ValuesChanged += Position_ValuesChanged;

            // DrawGraphic runs only after point is assigned, because the position getter reads
            // point to place the label.
            DrawGraphic();
        }

        public override void Dispose()
        {
            base.Dispose();
            point.Position.ValuesChanged -= Position_ValuesChanged;
        }

        private void Position_ValuesChanged(object sender, EventArgs e)
        {
            DrawGraphic();
        }

        /// <summary>
        /// Read at each draw, so the label follows the point's current position.
        /// </summary>
        protected override Vector3 position
        {
            get
            {
                return point.Position.Vector3;
            }
        }
    }
}
