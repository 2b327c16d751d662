/*
 * Holds a quaternion for editing through four component properties and one whole-value property,
 * with undo support from UndoableViewModelBase. Each setter first calls Backup when an undo step
 * name was given, then writes the value and raises PropertyChanged. It raises for the edited
 * component and for Quaternion, so bindings to either refresh. A null or empty name means no
 * setter calls Backup.
 */
using ABB.Robotics.Math;
using RobotStudio.API.Core;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.ViewModels.Math
{
    class QuaternionViewModel : UndoableViewModelBase
    {
        [Undoable]
        private Quaternion quaternion;

        private string undoStepName;

        public double Q1
        {
            get { return quaternion.q1; }
            set
            {
                // Backup runs before the write, while the field still holds the value being
                // replaced.
                if (!string.IsNullOrEmpty(undoStepName))
                    Backup(undoStepName);

                quaternion.q1 = value;
                RaisePropertyChanged("Q1");
                // Quaternion is raised as well, so bindings to the whole value see a component
                // edit.
                RaisePropertyChanged("Quaternion");
            }
        }

        public double Q2
        {
            get { return quaternion.q2; }
            set
            {
                if (!string.IsNullOrEmpty(undoStepName))
                    Backup(undoStepName);

                quaternion.q2 = value;
                RaisePropertyChanged("Q2");
                RaisePropertyChanged("Quaternion");
            }
        }

        public double Q3
        {
            get { return quaternion.q3; }
            set
            {
                if (!string.IsNullOrEmpty(undoStepName))
                    Backup(undoStepName);

                quaternion.q3 = value;
                RaisePropertyChanged("Q3");
                RaisePropertyChanged("Quaternion");
            }
        }

        public double Q4
        {
            get { return quaternion.q4; }
            set
            {
                if (!string.IsNullOrEmpty(undoStepName))
                    Backup(undoStepName);

                quaternion.q4 = value;
                RaisePropertyChanged("Q4");
                RaisePropertyChanged("Quaternion");
            }
        }

        public Quaternion Quaternion
        {
            get
            {
                return quaternion;
            }
            set
            {
                if (!string.IsNullOrEmpty(undoStepName))
                    Backup(undoStepName);

                // Replacing the whole value can change every component, so all four components and
                // Quaternion are raised.
                quaternion = value;
                RaisePropertyChanged("Q1");
                RaisePropertyChanged("Q2");
                RaisePropertyChanged("Q3");
                RaisePropertyChanged("Q4");
                RaisePropertyChanged("Quaternion");
            }
        }

        public QuaternionViewModel(IUndoableObject undoRedoParent,
                                 Quaternion quaternion,
                                 string undoStepName)
          : base(undoRedoParent)
        {
            // Stored directly, without Backup or notifications, so the starting value is not an
            // undo step.
            this.quaternion = quaternion;
            this.undoStepName = undoStepName;
        }
    }
}
