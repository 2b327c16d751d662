/*
 * Single shared reference frame that follows whatever object is selected in SafeMove. Each
 * selection change resets the mechanism hookup, reattaches to the selected part's mechanism and,
 * if the part has one, its local matrix, then recomputes. The world matrix is the matrix of the
 * joint the selection is attached to, multiplied by the local adjustment, so edits to either
 * source flow through UpdateMatrix and out as GlobalMatrixChanged.
 */
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.ViewModels.Math;
using System;

namespace SafeMove2AddIn
{
    internal class LocalRefCoordSystemItem : MechanismAttachedRefCoordSystemItem
    {
        private MatrixViewModel localMatrixViewModel;

        /// <summary>
        /// Created once by the static constructor; the private constructor means every selector
        /// shares this one item.
        /// </summary>
        public static LocalRefCoordSystemItem Instance
        {
            get;
            private set;
        }

        static LocalRefCoordSystemItem()
        {
            LocalRefCoordSystemItem.Instance = new LocalRefCoordSystemItem();
        }

        private LocalRefCoordSystemItem() :
            base(TranslatableStrings.Instance.CAPTION_RefCoordSys_Local)
        {
            SafeMoveSelection.SelectionChanged += new EventHandler<SelectionChangedEventArgs>(SafeMoveSelection_SelectionChanged);
            // Runs the handler once so the frame matches a selection made before this item
            // existed.
            SafeMoveSelection_SelectionChanged(null, new SelectionChangedEventArgs(null, SafeMoveSelection.SelectedObject, ABB.Robotics.RobotStudio.SelectionReason.Local));
        }

        private void SafeMoveSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the previous mechanism and local matrix subscriptions first, so a selection
            // without a mechanism leaves nothing attached.
            Reset();

            var selection = SafeMoveSelection.SelectedObject;

            // Get the mechanism for the selection
            if (selection is MechanicalUnitGroupPartWpfTreeNode)
            {
                MechanicalUnitGroupPartWpfTreeNode node = (MechanicalUnitGroupPartWpfTreeNode)selection;
                if (node.AssociatedMechanism != null)
                {
                    Initialize(node.MechanicalUnitGroup.Controller.SystemId, node.AssociatedMechanism.MechanicalUnitName);
                    if (selection is IHasLocalMatrix)
                    {
                        var localMatrix = (IHasLocalMatrix)selection;
                        localMatrixViewModel = localMatrix.LocalMatrix;
                        if (localMatrixViewModel != null)
                        {
                            localMatrixViewModel.Changed += new EventHandler(localMatrixViewModel_Changed);
                        }
                    }
                }
            }
            // Runs even when nothing was initialized, so listeners learn of the new selection in
            // that case too.
            UpdateMatrix();
        }

        protected override void Reset()
        {
            base.Reset();
            if (localMatrixViewModel != null)
            {
                localMatrixViewModel.Changed -= new EventHandler(localMatrixViewModel_Changed);
            }
            localMatrixViewModel = null;
        }

        protected override void UpdateMatrix()
        {
            object selection = SafeMoveSelection.SelectedObject;
            Matrix4 matrixInMechanismCoordinates = Matrix4.Identity;
            if (selection is IIsAttachedToJoint)
            {
                matrixInMechanismCoordinates = ((IIsAttachedToJoint)SafeMoveSelection.SelectedObject).AttachedToJoint.GetMatrixInWorldCoordinates(mechanism);
            }

            var localAdjustment = localMatrixViewModel != null ? localMatrixViewModel.Matrix4 : Matrix4.Identity;

            // Without a joint attachment or a local matrix both factors stay identity and the
            // frame is the world origin; with both, the local offset is applied in the joint's
            // frame.
            globalMatrix = matrixInMechanismCoordinates * localAdjustment;

            RaiseGlobalMatrixChanged();
        }

        void localMatrixViewModel_Changed(object sender, EventArgs e)
        {
            UpdateMatrix();
        }
    }
}
