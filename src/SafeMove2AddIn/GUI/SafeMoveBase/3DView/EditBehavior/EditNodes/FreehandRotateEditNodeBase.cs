/*
 * Ring handle that rotates a geometry about one axis (X, Y or Z) of the current reference
 * coordinate system. During a drag, each mouse ray is intersected with the plane through the
 * reference origin that is normal to that axis. The unit vector from the origin to the hit is
 * compared with the previous one to get a signed angle, which is passed to the abstract Rotate as
 * an incremental rotation matrix. BeginEdit marks the next event as the first, and that event only
 * records the starting direction. The ring is built in its local XY plane, and PositionGraphic
 * turns it onto the chosen axis.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System;
using System.Drawing;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes
{
    internal abstract class FreehandRotateEditNodeBase<TViewModel> : FreehandEditNodeBase<TViewModel> where TViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode
    {
        private RotationDirection rotationDirection;
        private readonly Vector3 rotationAxis;
        /// <summary>
        /// prevBase1 is the previous unit vector from the rotation point to the hit. prevBase2 is
        /// axis × prevBase1, the in-plane direction of positive rotation, and is used only to get
        /// the sign.
        /// </summary>
        private Vector3 prevBase1;
        private Vector3 prevBase2;
        private bool editJustBegun;

        public FreehandRotateEditNodeBase(TViewModel viewModel, Color color, Color selectedColor, RotationDirection rotationDirection) :
            base(viewModel, color, selectedColor, JointAttachmentInfo.None)
        {
            this.rotationDirection = rotationDirection;

            // A RotationDirection without a case below leaves this as the zero vector.
            rotationAxis = new Vector3();

            switch (rotationDirection)
            {
                case RotationDirection.X:
                    rotationAxis = new Vector3(1, 0, 0);
                    break;
                case RotationDirection.Y:
                    rotationAxis = new Vector3(0, 1, 0);
                    break;
                case RotationDirection.Z:
                    rotationAxis = new Vector3(0, 0, 1);
                    break;
            }

            DrawGraphic();
        }

        public override void BeginEdit()
        {
            base.BeginEdit();
            editJustBegun = true;
        }

        public override void PerformResize(Point mousePos, AxisToMove axisToMove)
        {
            if (FreehandEditViewModel.CurrentRefCoordSys == null || FreehandEditViewModel.CurrentRefCoordSys.Current == null) { return; } // jump over if no Tracker is available
            Ray rayFromClick = GraphicControl.ActiveGraphicControl.RayFromPoint(mousePos.X, mousePos.Y);

            Vector3 rotationPoint = FreehandEditViewModel.CurrentRefCoordSys.Current.GlobalMatrix.Translation;
            Vector3 rotationAxisInWorld = FreehandEditViewModel.CurrentRefCoordSys.Current.GlobalMatrix.MultiplyVector(rotationAxis);
            Plane rotationPlane = new Plane(rotationAxisInWorld, rotationPoint);

            Vector3 intersectionPoint;
            // The plane is tested against a segment 1000 units long along the click ray; if there
            // is no hit, the event is ignored.
            if (rotationPlane.Intersect(rayFromClick.origin, rayFromClick.origin + (rayFromClick.direction * 1000), out intersectionPoint))
            {
                Vector3 vecBase1 = intersectionPoint - rotationPoint;
                vecBase1.Normalize();

                if (!editJustBegun)
                {
                    // An unchanged direction returns early and leaves the previous bases as they
                    // are.
                    if (vecBase1.AlmostEquals(prevBase1))
                    {
                        return;
                    }

                    double cos = vecBase1.Dot(prevBase1);
                    // Rounding can push the dot product just past ±1, where Acos returns NaN, so
                    // it is clamped first.
                    cos = Math.Min(1, Math.Max(-1, cos));
                    double angle = Math.Acos(cos);

                    // Acos only gives 0 to π, so the sign comes from the side of the previous
                    // direction the new one lies on, read from prevBase2; a zero counts as
                    // positive. Example: axis Z and previous (1, 0, 0) give prevBase2 (0, 1, 0). A
                    // new direction of (0.707, 0.707, 0) then gives +π/4, and (0.707, −0.707, 0)
                    // gives −π/4.
                    int sign = Math.Sign(vecBase1.Dot(prevBase2));
                    sign = sign == 0 ? 1 : sign;

                    double signAngle = angle * sign;

                    Matrix4 localRotation = Matrix4.Identity;
                    // The angle is measured in world about rotationAxisInWorld but applied about
                    // the local rotationAxis. Each event passes only the step since the previous
                    // event.
                    localRotation.Rotate(rotationAxis, signAngle);
                    Rotate(localRotation);
                }
                else
                {
                    editJustBegun = false;
                }

                // Every event with a hit that gets this far, including the first, stores the bases
                // for the next comparison.
                prevBase1 = vecBase1;
                prevBase2 = rotationAxisInWorld.Cross(vecBase1);
                prevBase2.Normalize();
            }
        }

        protected override void PositionGraphic()
        {
            // The ring lies in XY; the X and Y matrices swap Z with that axis so the ring is
            // normal to it. Z needs no change.
            Matrix4 localToWorld = Matrix4.Identity;

            switch (rotationDirection)
            {
                case RotationDirection.X:
                    localToWorld = new Matrix4(new Vector3(0, 0, 1),
                                                                  new Vector3(0, 1, 0),
                                                                  new Vector3(1, 0, 0), new Vector3());
                    break;
                case RotationDirection.Y:
                    localToWorld = new Matrix4(new Vector3(1, 0, 0),
                                                                  new Vector3(0, 0, 1),
                                                                  new Vector3(0, 1, 0), new Vector3());
                    break;
                case RotationDirection.Z:
                    localToWorld = Matrix4.Identity;
                    break;
            }

            localToWorld.CleanRigid();

            if (Graphic != null)
            {
                Graphic.Matrix = FreehandEditViewModel.CurrentRefCoordSys.Current.GlobalMatrix * localToWorld;
            }
        }

        protected override void CreateTemporaryGraphics()
        {
            // A full circle from 0 to 2π with radius 0.1 around the identity frame. It is set
            // pickable here instead of through the base call.
            Graphic = TemporaryGraphicsGenerator.DrawArc(Matrix4.Identity, 0.1, 0, Math.PI * 2, 5, OriginalColor);
            Graphic.Topmost = true;
            Graphic.Pickable = true;
            Graphic.FixedSize = true;
        }

        protected abstract void Rotate(Matrix4 localRotationMatrix);
    }
}
