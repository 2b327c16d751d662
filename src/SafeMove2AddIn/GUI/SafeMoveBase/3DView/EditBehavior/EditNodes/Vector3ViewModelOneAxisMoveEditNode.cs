/*
 * Single-axis move handle for one point held in a Vector3ViewModel. Dragging along the arrow adds
 * the movement to that point as a vector along the local direction, and the arrow is placed at the
 * point. A change to the point or to the owning view model calls DrawGraphic. Dispose removes the
 * point's subscription before base disposal.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.ViewModels.Math;
using SafeMoveCommon.Math;
using System;
using System.ComponentModel;
using System.Drawing;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes
{
    internal class Vector3ViewModelOneAxisMoveEditNode<TViewModel> : FreehandLinearEditNodeBase<TViewModel> where TViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode
    {
        private Vector3ViewModel vector3ViewModel;
        private string undoName;

        public Vector3ViewModelOneAxisMoveEditNode(TViewModel viewModel, Color color, Color selectedColor,
                                                   Vector3 direction, Vector3ViewModel vector3ViewModel, JointAttachmentInfo attachedToJoint, string undoName) :
            base(viewModel, color, selectedColor, attachedToJoint, direction)
        {
            this.vector3ViewModel = vector3ViewModel;
            this.undoName = undoName;
            vector3ViewModel.ValuesChanged += vector3ViewModel_ValuesChanged;

            DrawGraphic();
        }

        public override void Dispose()
        {
            vector3ViewModel.ValuesChanged -= vector3ViewModel_ValuesChanged;
            base.Dispose();
        }

        protected override void PerformMove(double diff, Vector3 directionInLocalCoords)
        {
            // Example: with unit direction (0, 0, 1) and diff 0.05, the point moves from (1, 2, 3)
            // to (1, 2, 3.05).
            vector3ViewModel.Vector3 += directionInLocalCoords * diff;
        }

        protected override Vector3 GetPosition()
        {
            // The point is read as local coordinates of the attachment frame, the same space
            // PerformResize and PositionGraphic use for GetPosition.
            return this.vector3ViewModel.Vector3;
        }

        public override string UndoName
        {
            get { return undoName; }
        }

        public override string RemoveUndoRedoName
        {
            get { return string.Empty; }
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DrawGraphic();
        }

        private void vector3ViewModel_ValuesChanged(object sender, EventArgs e)
        {
            DrawGraphic();
        }
    }
}
