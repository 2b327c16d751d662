/*
 * Groups the visuals for a tool orientation view model. For each of the X and Z vector tolerances,
 * it holds a partial sphere and a line showing the tool's current axis. It draws no graphic of its
 * own: its graphics list is empty, ContainsGraphic always returns false, and creation and deletion
 * are left to the children. Both X visuals are 0.8 × 0.4 = 0.32 long, while both Z visuals use the
 * full 0.4, so the X shapes sit inside the Z shapes. Dispose disposes all four children after the
 * base.
 */
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System.Collections.Generic;
using System.Drawing;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    internal class ToolOrientationGeometry : SafetyGeometryBase
    {
        // data structures
        private ToolOrientationPartialSphereGeometry sphereX;
        private ToolOrientationPartialSphereGeometry sphereZ;
        private ToolOrientationAxisLine curAxisX;
        private ToolOrientationAxisLine curAxisZ;

        protected override IEnumerable<TemporaryGraphic> TemporaryGraphics
        {
            get { return new TemporaryGraphic[] { }; }
        }

        public ToolOrientationGeometry(ToolOrientationViewModel toolOrientationViewModel)
            : this(toolOrientationViewModel, DefaultColors.ToolOrientationXCone, DefaultColors.ToolOrientationZCone,
                   DefaultColors.ToolOrientationXArrow, DefaultColors.ToolOrientationZArrow)
        {

        }

        /// <summary>
        /// The Z sphere radius and Z line length. The X pair is scaled from this value.
        /// </summary>
        private const double radius = 0.4;

        public ToolOrientationGeometry(ToolOrientationViewModel toolOrientationViewModel, Color coneColorX, Color coneColorZ
            , Color angleXArrowColor, Color angleZArrowColor)
            : base(toolOrientationViewModel.MechanicalUnitGroup, toolOrientationViewModel.AssociatedMechanism, toolOrientationViewModel, JointAttachmentInfo.None)
        {
            double coneLength = radius * 0.8;
            sphereX = new ToolOrientationPartialSphereGeometry(toolOrientationViewModel.VectorToleranceX, coneColorX, coneLength);
            // The Z sphere uses the full radius, against 0.32 for the X sphere.
            sphereZ = new ToolOrientationPartialSphereGeometry(toolOrientationViewModel.VectorToleranceZ, coneColorZ, radius);

            curAxisX = new ToolOrientationAxisLine(toolOrientationViewModel.VectorToleranceX, new ABB.Robotics.Math.Vector3(1, 0, 0), coneLength, angleXArrowColor);
            curAxisZ = new ToolOrientationAxisLine(toolOrientationViewModel.VectorToleranceZ, new ABB.Robotics.Math.Vector3(0, 0, 1), radius, angleZArrowColor);
            AttachGeometry(sphereX);
            AttachGeometry(sphereZ);
            AttachGeometry(curAxisX);
            AttachGeometry(curAxisZ);
        }

        public override void Dispose()
        {
            // Disposes the base first, then the four children attached in the constructor.
            base.Dispose();
            sphereX.Dispose();
            curAxisX.Dispose();
            sphereZ.Dispose();
            curAxisZ.Dispose();
        }

        public override bool ContainsGraphic(TemporaryGraphic graphic)
        {
            return false;
        }
        protected override void DeleteTemporaryGraphics() { }

        protected override void CreateTemporaryGraphics()
        {
            // delegated to child geometries
        }
    }
}
