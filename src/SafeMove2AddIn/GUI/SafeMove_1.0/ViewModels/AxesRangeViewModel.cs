/*
 * Adds an undoable AllowInside flag to the shared axes-range view model, and the flag also
 * switches geometry visibility. The constructor always passes true, true to the base and sets the
 * flag inside a SuspendUndoRedoGuard.
 */
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.UndoRedo;
using RobotStudio.API.Core;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal abstract class AxesRangeViewModel : SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.AxesRangeViewModel
    {
        [UndoableAttribute]
        private bool allowInside = false;
        public bool AllowInside
        {
            get { return allowInside; }
            // Backup runs before the field changes, so the saved undo state holds the old value.
            // IsGeometryVisible follows the flag, so clearing AllowInside also hides the geometry.
            set { Backup(TranslatableStrings.Instance.UNDO_Edit_AllowInside); allowInside = value; IsGeometryVisible = value; OnPropertyChanged("AllowInside"); }
        }

        public AxesRangeViewModel(IUndoableObject undoRedoParent, SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup,
            int id, bool allowInside = true) : base(undoRedoParent, mechanicalUnitGroup, id, true, true)
        {
            using (new SuspendUndoRedoGuard(this))
            {
                this.AllowInside = allowInside;
            }
        }
    }
}
