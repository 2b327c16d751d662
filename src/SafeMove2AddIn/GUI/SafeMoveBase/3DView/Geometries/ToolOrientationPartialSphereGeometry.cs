/*
 * Draws a spherical cap showing the cone of allowed tool directions: a vector from the view model,
 * plus a tolerance angle around it. The cap is turned from +Z onto the vector inside the task
 * frame and centred on the active tool's world TCP. It is redrawn when the view model changes. It
 * is moved, keeping its orientation in baseMatrix, when joint values or the active tool change.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    internal class ToolOrientationPartialSphereGeometry : SingleGraphicBase
    {
        private ToolOrientationVectorToleranceViewModel toolOrientationVectorTolerance;
        private System.Drawing.Color color;
        /// <summary>
        /// The orientation captured at draw time. Repositioning replaces only its translation.
        /// </summary>
        private Matrix4 baseMatrix;
        private double radius;

        public ToolOrientationPartialSphereGeometry(ToolOrientationVectorToleranceViewModel toolOrientationVectorTolerance,
            System.Drawing.Color color, double radius)
            : base(toolOrientationVectorTolerance.MechanicalUnitGroup, toolOrientationVectorTolerance.AssociatedMechanism, toolOrientationVectorTolerance, 
                  JointAttachmentInfo.None)
        {
            this.toolOrientationVectorTolerance = toolOrientationVectorTolerance;
            this.color = color;
            this.radius = radius;
            // Any property change triggers a full redraw, which rebuilds the cap with the new
            // vector and tolerance.
            toolOrientationVectorTolerance.PropertyChanged += toolOrientationVectorTolerance_PropertyChanged;
            MechanismChanged();
            DrawGraphic();
        }

        public override void Dispose()
        {
            base.Dispose();
            toolOrientationVectorTolerance.PropertyChanged -= toolOrientationVectorTolerance_PropertyChanged;
            if (HasMechanism)
            {
                Mechanism.JointValuesChanged -= PositionSphere;
                Mechanism.Task.ActiveToolChanged -= PositionSphere;
            }
        }

        protected override void MechanismChanged()
        {
            base.MechanismChanged();
            if (HasMechanism)
            {
                Mechanism.JointValuesChanged += PositionSphere;
                Mechanism.Task.ActiveToolChanged += PositionSphere;
            }
        }

        protected override void CreateTemporaryGraphics()
        {
            graphic = DrawPartialSphere(toolOrientationVectorTolerance.Vector, toolOrientationVectorTolerance.Tolerance, color);
            // Captured right after drawing, so later moves keep the orientation computed in
            // DrawPartialSphere.
            baseMatrix = graphic.Matrix;
            PositionSphere(graphic, baseMatrix);
        }

        private void toolOrientationVectorTolerance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DrawGraphic();
        }

        /// <summary>
        /// Finds a rotation r that takes +Z onto the normalized direction. When |dot| ≈ 1 without
        /// matching +Z, the vector is opposite +Z and the cross product would be zero, so the code
        /// turns by π about X instead. Otherwise the angle is acos(dot) and the axis is Z × dir.
        /// For example, (1,0,0) gives angle π/2 about (0,1,0), which takes Z to X.
        /// </summary>
        private TemporaryGraphic DrawPartialSphere(Vector3 directionVectorInTaskFrame, double tolerance, System.Drawing.Color color)
        {
            Matrix4 baseTransform = Mechanism.Task.Frame;
            Vector3 directionVec = directionVectorInTaskFrame;
            directionVec.Normalize();
            Vector3 defaultDirection = new Vector3(0, 0, 1);
            Matrix4 r = Matrix4.Identity;
            if (!directionVec.AlmostEquals(defaultDirection))
            {
                if (Math.Abs(Math.Abs(directionVec.Dot(defaultDirection)) - 1.0) <= 1e-10)
                {
                    r = new Matrix4(new Vector3(1, 0, 0), Math.PI);
                }
                else
                {
                    double rotationAngle = Math.Acos(directionVec.Dot(defaultDirection));
                    Vector3 rotationAxis = defaultDirection.Cross(directionVec);
                    rotationAxis.Normalize();
                    r.Rotate(rotationAxis, rotationAngle);
                }
            }
            Matrix4 m = baseTransform * r;

            // The angular range passed runs from π/2 − tolerance to π/2, so the tolerance sets the
            // cap's width. For example, 0.2 rad gives 1.371 to 1.571. The mesh uses 15 × 15
            // subdivisions and is double-sided.
            MeshBody meshBody = new MeshBody(MeshBuilder.CreatePartialSphere(new Vector3(), radius,
                0, 2 * Math.PI, Math.PI / 2 - tolerance, Math.PI / 2, 15, 15, new Material(color), MeshFlags.DoubleSided, true));

          
            MeshPart meshPart = new MeshPart(new MeshBody[] { meshBody });

            return TemporaryGraphicsGenerator.DrawMesh(m, meshPart);
        }

        private void PositionSphere(object sender, EventArgs e)
        {
            PositionSphere(graphic, baseMatrix);
        }

        /// <summary>
        /// Moves the cap to the active tool's global TCP position while keeping the stored
        /// orientation. Does nothing before a graphic exists or without a mechanism.
        /// </summary>
        private void PositionSphere(TemporaryGraphic cone, Matrix4 baseMatrix)
        {
            if (cone == null || !HasMechanism)
            {
                return;
            }

            Vector3 translation = Mechanism.Task.ActiveTool.Frame.GlobalMatrix.Translation;
            Matrix4 matrix = (baseMatrix);
            matrix.Translation = translation;
            cone.Matrix = matrix;
        }
    }
}
