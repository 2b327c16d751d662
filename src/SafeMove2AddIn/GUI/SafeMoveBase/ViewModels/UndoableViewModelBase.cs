/*
 * View model base that takes part in undo/redo. Undo suspension is inherited from the parent
 * chain. OnUndoRedo re-raises change notifications for every property. Backup records a named undo
 * step through an extension method, using this object's own delta state.
 */
using ABB.Robotics.RobotStudio.Environment;
using SafeMoveCommon.GUI.ViewModels;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    internal class UndoableViewModelBase : ViewModelBase, IUndoableObject
    {
        private IUndoableObject undoRedoParent;

        private bool isUndoRedoSuspended;
        public bool IsUndoRedoSuspended
        {
            get
            {
                // The object counts as suspended if its own flag is set or any ancestor reports
                // suspension. Setting false therefore cannot override a suspended parent.
                return this.isUndoRedoSuspended || (this.undoRedoParent != null && this.undoRedoParent.IsUndoRedoSuspended);
            }
            set
            {
                this.isUndoRedoSuspended = value;
            }
        }


        /// <summary>
        /// Starts at -1 and is passed by ref, so each Backup call can advance this object's undo
        /// delta state.
        /// </summary>
        int curUndoDeltaState = -1;

        protected UndoableViewModelBase(IUndoableObject undoRedoParent)
        {
            this.undoRedoParent = undoRedoParent;

            this.isUndoRedoSuspended = false;            
        }

        public virtual void OnUndoRedo()
        {
            RaisePropertyChangedForAllProperties();
        }

        protected void Backup(string undoStepName)
        {
            this.Backup(ref curUndoDeltaState, undoStepName);
            
        }
    }
}
