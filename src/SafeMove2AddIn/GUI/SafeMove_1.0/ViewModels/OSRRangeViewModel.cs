using RobotStudio.API.Core;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    /// <summary>
    /// Joint range with an added tolerance. Both base flags are always passed as true.
    /// </summary>
    internal class OSRRangeViewModel : JointRangeViewModel
    {
        [Undoable]
        private double tolerance;

        public double Tolerance
        {
            get { return tolerance; }
            set
            {
                // The backup is taken before the assignment, so undo restores the previous
                // tolerance.
                Backup(TranslatableStrings.Instance.UNDO_Edit_Tolerance);
                tolerance = value;
                OnPropertyChanged("Tolerance");
            }
        }

        public OSRRangeViewModel(IUndoableObject undoRedoParent, SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int jointId, double lowerLimit, double upperLimit)
            : base(undoRedoParent, mechanicalUnitGroup, jointId, lowerLimit, upperLimit, true, true)
        {
        }

        public OSRRangeViewModel(IUndoableObject undoRedoParent, SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int jointId, double lowerLimit, double upperLimit, double tolerance)
            : this(undoRedoParent, mechanicalUnitGroup, jointId, lowerLimit, upperLimit)
        {
            // Assigned to the field directly, so construction records no undo step and raises no
            // change notification.
            this.tolerance = tolerance;
        }
    }
}
