/*
 * Tree-node counterpart of UndoableViewModelBase. It has the same parent-inherited undo
 * suspension, notification of every property after undo/redo, and named Backup steps that track a
 * per-node delta state.
 */
using ABB.Robotics.RobotStudio.UI;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    internal class UndoableWpfTreeNode : WpfTreeNode, IUndoableObject
    {
        private IUndoableObject undoRedoParent;

        private bool isUndoRedoSuspended;
        public bool IsUndoRedoSuspended
        {
            get
            {
                // The node is suspended if its own flag or any ancestor's flag is set.
                return this.isUndoRedoSuspended || (this.undoRedoParent != null && this.undoRedoParent.IsUndoRedoSuspended);
            }
            set
            {
                this.isUndoRedoSuspended = value;
            }
        }

        int curUndoDeltaState = -1;



        protected UndoableWpfTreeNode(IUndoableObject undoRedoParent)
        {
            this.undoRedoParent = undoRedoParent;

            this.isUndoRedoSuspended = false;            
        }

        public virtual void OnUndoRedo()
        {
            // Passes OnPropertyChanged as a callback because the extension needs a way to raise
            // notifications on a WpfTreeNode.
            this.RaisePropertyChangedForAllProperties(p => this.OnPropertyChanged(p));
        }

        protected void Backup(string undoStepName)
        {
            this.Backup(ref curUndoDeltaState, undoStepName);
        }
    }
}
