/*
 * Lets a geometry editor switch between move, rotate and resize handles, and holding R, H or M
 * switches the mode only while the key is down. KeyDown sets the held-key mode through
 * SetTemporaryFreehandMode, whose flag tells the mode-changed handler not to record it, so KeyUp
 * can restore the mode that was last chosen any other way. Every mode change, temporary or not,
 * redraws the edit nodes, and DrawEditNodesInternal hands the drawing to the subclass method for
 * the current mode. CreateXYZMoveNodes gives subclasses a ready set of per-axis move handles.
 */
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.ViewModels.Math;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior
{
    internal abstract class FreehandEditBehaviorBase<TViewModel> : EditBehaviorBase<TViewModel> where TViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode
    {
        /// <summary>
        /// Mode to restore on key release; it is updated by every mode change made outside
        /// SetTemporaryFreehandMode.
        /// </summary>
        private FreehandMode previousFreehandMode;
        /// <summary>
        /// True only while SetTemporaryFreehandMode assigns the mode, so the change handler can
        /// tell a key-held switch from a user choice.
        /// </summary>
        private bool isSettingTemporaryFreehandMode;

        public FreehandEditBehaviorBase(TViewModel viewModel, SafetyGeometryBase geometry) : base(viewModel, geometry)
        {
            previousFreehandMode = FreehandEditViewModel.FreehandMode;
            isSettingTemporaryFreehandMode = false;

            // Subscribed here and removed in Dispose; every mode change redraws the handles.
            FreehandEditViewModel.FreehandModeChanged += FreehandEditViewModel_FreehandModeChanged;

            DrawEditNodes();
        }

        public override void Dispose()
        {
            base.Dispose();

            FreehandEditViewModel.FreehandModeChanged -= FreehandEditViewModel_FreehandModeChanged;
        }

        public override void KeyDown(object sender, KeyEventArgs e)
        {
            base.KeyDown(sender, e);

            // Each key switches only when its mode is not already active. For example, with Move
            // selected, holding R sets Resize while previousFreehandMode stays Move.
            if (e.KeyCode == Keys.R &&
                FreehandEditViewModel.FreehandMode != FreehandMode.Resize)
            {
                SetTemporaryFreehandMode(FreehandMode.Resize);
                return;
            }

            if (e.KeyCode == Keys.H &&
                 FreehandEditViewModel.FreehandMode != FreehandMode.Rotate)
            {
                SetTemporaryFreehandMode(FreehandMode.Rotate);
                return;
            }

            if (e.KeyCode == Keys.M &&
                FreehandEditViewModel.FreehandMode != FreehandMode.Move)
            {
                SetTemporaryFreehandMode(FreehandMode.Move);
                return;
            }
        }

        public override void KeyUp(object sender, KeyEventArgs e)
        {
            base.KeyUp(sender, e);

            // Releasing any of the three keys restores the recorded mode, even if another of them
            // is still held. The assignment goes through the change handler with the flag cleared,
            // so that same mode is recorded again.
            if (e.KeyCode == Keys.M ||
                e.KeyCode == Keys.R ||
                e.KeyCode == Keys.H)
            {
                FreehandEditViewModel.FreehandMode = previousFreehandMode;
            }
        }

        protected override void DrawEditNodesInternal()
        {
            switch (FreehandEditViewModel.FreehandMode)
            {
                // None and any unlisted mode draw no handles.
                default:
                case FreehandMode.None:
                    break;

                case FreehandMode.Move:
                    DrawMoveNodes();
                    break;

                case FreehandMode.Rotate:
                    DrawRotateNodes();
                    break;

                case FreehandMode.Resize:
                    DrawResizeNodes();
                    break;
            }
        }

        protected abstract void DrawMoveNodes();

        protected abstract void DrawResizeNodes();

        protected abstract void DrawRotateNodes();

        /// <summary>
        /// Adds three single-axis handles on one vector: X red, Y green and Z blue. They share the
        /// undo name and joint attachment, so dragging any of them edits the same Vector3ViewModel.
        /// </summary>
        protected void CreateXYZMoveNodes(Vector3ViewModel vector3ViewModel, string undoName, JointAttachmentInfo attachedToJoint)
        {
            CreateXYMoveNodes(vector3ViewModel, undoName, attachedToJoint);

            Vector3ViewModelOneAxisMoveEditNode<TViewModel> zNode =
                new Vector3ViewModelOneAxisMoveEditNode<TViewModel>(
                    this.viewModel,
                    Color.Blue,
                    Color.Blue,
                    new Vector3(0, 0, 1),
                    vector3ViewModel,
                    attachedToJoint,
                    undoName);
            this.editNodes.Add(zNode);
        }

        private void CreateXYMoveNodes(Vector3ViewModel vector3ViewModel, string undoName, JointAttachmentInfo attachedToJoint)
        {
            Vector3ViewModelOneAxisMoveEditNode<TViewModel> xNode =
                new Vector3ViewModelOneAxisMoveEditNode<TViewModel>(
                    this.viewModel,
                    Color.Red,
                    Color.Red,
                    new Vector3(1, 0, 0),
                    vector3ViewModel,
                    attachedToJoint,
                    undoName);
            this.editNodes.Add(xNode);

            Vector3ViewModelOneAxisMoveEditNode<TViewModel> yNode =
                new Vector3ViewModelOneAxisMoveEditNode<TViewModel>(
                    this.viewModel,
                    Color.Green,
                    Color.Green,
                    new Vector3(0, 1, 0),
                    vector3ViewModel,
                    attachedToJoint,
                    undoName);
            this.editNodes.Add(yNode);
        }

        /// <summary>
        /// The finally block clears the flag even if the assignment or a handler it triggers
        /// throws, so later changes are not mistaken for temporary ones.
        /// </summary>
        private void SetTemporaryFreehandMode(FreehandMode freehandMode)
        {
            try
            {
                this.isSettingTemporaryFreehandMode = true;
                FreehandEditViewModel.FreehandMode = freehandMode;
            }
            finally
            {
                this.isSettingTemporaryFreehandMode = false;
            }
        }

        private void FreehandEditViewModel_FreehandModeChanged(object sender, EventArgs e)
        {
            // A change raised while the flag is set is a key-held switch and leaves the restore
            // target untouched.
            if (!this.isSettingTemporaryFreehandMode)
            {
                this.previousFreehandMode = FreehandEditViewModel.FreehandMode;
            }

            DrawEditNodes();
        }
    }
}
