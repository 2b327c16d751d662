/*
 * Drag handle that moves something along one fixed direction, which is an axis of the current
 * reference coordinate system, shown as a fixed-size arrow. During a drag, PerformResize projects
 * the mouse ray onto that axis in world space and converts the hit into the local attachment
 * frame. It then passes the distance moved along the axis since the previous mouse event to the
 * abstract PerformMove. BeginEdit resets the stored reference, so the first mouse event of a drag
 * only records a starting value.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Extensions;
using System.Drawing;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes
{
    abstract class FreehandLinearEditNodeBase<TViewModel> : FreehandEditNodeBase<TViewModel> where TViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode
    {
        /// <summary>
        /// Last projected coordinate along the axis, in the local frame; it is NaN between
        /// BeginEdit and the first usable mouse event.
        /// </summary>
        protected double moveReferenceValue;
        public Vector3 Direction { get; private set; }

        public FreehandLinearEditNodeBase(TViewModel viewModel, Color color, Color selectedColor, JointAttachmentInfo attachedToJoint, Vector3 direction) :
            base(viewModel, color, selectedColor, attachedToJoint)
        {
            Direction = direction;
        }

        public override void PerformResize(Point mousePos, AxisToMove axisToMove)
        {
            if (FreehandEditViewModel.CurrentRefCoordSys.Current == null) { return; } // jump over if no Tracker is available
            Ray rayFromClick = GraphicControl.ActiveGraphicControl.RayFromPoint(mousePos.X, mousePos.Y);

            Matrix4 localToWorld = GetLocalMatrixInWorldCoordinates();
            Matrix4 worldToLocal = localToWorld;
            worldToLocal.InvertRigid();

            // GetPosition is in local coordinates, so it is taken to world to make the axis ray
            // start at the handle.
            Vector3 localPosWorld = localToWorld.MultiplyPoint(GetPosition());

            // Direction is defined in the reference coordinate system, so that system's global
            // matrix rotates it into world.
            Vector3 directionWorld = FreehandEditViewModel.CurrentRefCoordSys.Current.GlobalMatrix.MultiplyVector(Direction);

            Ray selectedAxisInWorld = new Ray(localPosWorld, directionWorld);
            Vector3 a;
            Vector3 p;
            // ClosestPoint gives p, the point on the axis nearest the mouse ray; when it returns
            // false the event is ignored and the reference value is kept.
            if (rayFromClick.ClosestPoint(selectedAxisInWorld, out a, out p))
            {
                Vector3 pLocal = worldToLocal.MultiplyPoint(p);
                Vector3 directionLocal = worldToLocal.MultiplyVector(directionWorld);
                // Signed coordinate of p along the direction. Only differences are applied, so any
                // fixed offset between the grab point and the handle cancels. Example: a previous
                // value of 0.40 and a current one of 0.43 move the target by 0.03 along
                // directionLocal.
                double compare = directionLocal.Dot(pLocal);
                if (!double.IsNaN(moveReferenceValue))
                {
                    double diff = compare - moveReferenceValue;
                    PerformMove(diff, directionLocal);
                }
                moveReferenceValue = compare;
            }
        }

        public override void BeginEdit()
        {
            base.BeginEdit();
            moveReferenceValue = double.NaN;
        }

        public override void EndEdit()
        {
            base.EndEdit();
            // Once the drag ends, the arrow is put back on the handle at its final position.
            PositionGraphic();
        }

        protected virtual Matrix4 GetLocalMatrixInWorldCoordinates()
        {
            // By default the local frame is the joint attachment's matrix in world coordinates for
            // the current mechanism.
            return AttachedToJoint.GetMatrixInWorldCoordinates(Mechanism);
        }

        protected override void PositionGraphic()
        {
            if (Graphic == null) { return; }

            //Graphic is positioned at the RefCoordSys, the global graphic is transformed with same transformation as the node it is attached to.
            //A reverse transformation of the graphic ist therefore applied to put to the global system
            Matrix4 localGraphicTransformation = Matrix4.Identity;
            if (FreehandEditViewModel.CurrentRefCoordSys.Current != null)
                localGraphicTransformation = FreehandEditViewModel.CurrentRefCoordSys.Current.GlobalMatrix;
            Matrix4 attachedMatrix = GetLocalMatrixInWorldCoordinates();
            attachedMatrix.InvertRigid();
            Matrix4 offsetMatrix = AttachedToJoint.GetOffsetMatrixInLinkCoords(Mechanism);

            // The arrow should stay in the axis of its resizing, so not affected by specified additional resize offset

            Matrix4 total = attachedMatrix * localGraphicTransformation;

            // Rotation comes from the reference system relative to the attachment frame, but the
            // translation is replaced by the handle position. The arrow therefore sits on the
            // handle and points along the reference axes. The attachment offset matrix is applied
            // on the left.
            total.Translation = GetPosition();

            Graphic.Matrix = offsetMatrix * total;
        }

        protected override void CreateTemporaryGraphics()
        {
            //Fixed size arrow
            const double arrowLength = 0.06;
            // The arrow runs from −0.06 to +0.06 along Direction, with a head of 0.021 (0.06 ×
            // 0.35). FixedSize and Topmost are set on it.
            const double arrowHeadLength = arrowLength * 0.35;
            Graphic = TemporaryGraphicsGenerator.DrawArrow(Direction * arrowLength, Direction * -arrowLength, arrowHeadLength, 4,
                                                           OriginalColor);
            Graphic.FixedSize = true;
            Graphic.Topmost = true;
            // The base call makes the new arrow pickable.
            base.CreateTemporaryGraphics();
        }

        protected abstract void PerformMove(double diff, Vector3 directionInLocalCoords);
        protected abstract Vector3 GetPosition();
    }
}
