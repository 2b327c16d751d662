/*
 * Blue handle that rotates a zone's footprint about the Z axis through its center. Each rotation
 * step rewrites the vertices while undo recording and matrix updates are suspended. The zone's
 * local matrix is brought up to date once, when the drag ends.
 */
using System.Collections.Generic;
using System.Windows;
using ABB.Robotics.Math;
using RobotStudio.API.Core;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Math;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.Zone
{
    internal class ZoneRotateEditNode : FreehandRotateEditNodeBase<ZoneViewModel>
    {
        // This handles the node that rotates the zone freely around the z axis
        public ZoneRotateEditNode(ZoneViewModel viewModel) : base(
            viewModel,
            System.Drawing.Color.Blue,
            System.Drawing.Color.Blue,
            RotationDirection.Z)
        {
        }

        public override void EndEdit()
        {
            base.EndEdit();
            // Matrix updates are suspended during Rotate, so the local matrix is refreshed here
            // after the base has ended the edit.
            ViewModel.ZoneLocalMatrix.UpdateMatrix();
        }

        // Rotate the vertices around the center of the zone
        protected override void Rotate(Matrix4 localRotationMatrix)
        {
            var heightCenter = ViewModel.GetCenter3D();
            var newVertices = new List<Vector2D>();
            foreach (var v2d in ViewModel.Vertices)
            {
                var v2dAsV3d = v2d.Vector2D;

                var v3dAsPoint = new Vector3(v2dAsV3d.X, v2dAsV3d.Y, 0.0);
                // Subtracting and then re-adding the center rotates about it. With center (1,1)
                // and a 90° Z rotation, vertex (2,1) has offset (1,0), which rotates to (0,1) and
                // ends at (1,2). Only x and y are kept.
                v3dAsPoint = localRotationMatrix.MultiplyPoint(v3dAsPoint - heightCenter) + heightCenter;
                newVertices.Add(new Vector2D(v3dAsPoint.x, v3dAsPoint.y));
            }
            ViewModel.ZoneLocalMatrix.PerformActionWithMatrixUpdateSuspended(() =>
            {
                // The guard keeps each intermediate step out of the undo history; EditBehaviorBase
                // records one change for the whole drag on MouseUp.
                using (new SuspendUndoRedoGuard(ViewModel))
                {
                    ViewModel.SetVertices(newVertices, UndoName);
                }
            });
        }

        public override string UndoName
        {
            get { return TranslatableStrings.Instance.UNDO_Rotate; }
        }
    }
}
