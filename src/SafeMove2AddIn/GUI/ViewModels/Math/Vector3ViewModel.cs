/*
 * Undoable view model for a three-component vector, used for both the translation and orientation
 * parts of MatrixViewModel. The whole Vector3 is the only writable entry, also reached through
 * SetValues. Its setter may record an undo step, then stores the value, refreshes X, Y, Z and
 * Vector3 bindings and raises ValuesChanged. OnUndoRedo also raises ValuesChanged, so listeners
 * learn of values restored by undo or redo. The reference system and output item are only stored
 * here for views.
 */
using ABB.Robotics.Math;
using RobotStudio.API.Core;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.UndoRedo;
using System;
using System.Windows;

namespace SafeMove2AddIn.GUI.ViewModels.Math
{
    class Vector3ViewModel : UndoableViewModelBase
    {
        [Undoable]
        private Vector3 vector3;

        private string undoName;

        public double X
        {
            get { return vector3.x; }
        }

        public double Y
        {
            get { return vector3.y; }
        }

        public double Z
        {
            get { return vector3.z; }
        }

        public Vector3 Vector3
        {
            get
            {
                return vector3;
            }
            set
            {
                // A null or empty undoName skips Backup, so such edits are not recorded as undo
                // steps.
                if (!string.IsNullOrEmpty(undoName))
                    Backup(undoName);

                vector3 = value;
                RaisePropertyChanged("X");
                RaisePropertyChanged("Y");
                RaisePropertyChanged("Z");
                RaisePropertyChanged("Vector3");

                // Raised on every set, even when the new value equals the old one.
                RaiseValueChanged();
            }
        }

        /// <summary>
        /// Starts with an empty handler so RaiseValueChanged can invoke it without a null check.
        /// </summary>
        public event EventHandler ValuesChanged = (o, a) => { };

        public RefCoordSysEx RefCoordSys { get; private set; }

        public RefCoordSysItemEx OutputRefCoordSysItem { get; private set; }

        public Visibility ReferenceComboBoxVisibility { get; set; }

        /// <summary>
        /// Passes a null reference system, so this overload always collapses the combo box.
        /// </summary>
        public Vector3ViewModel(IUndoableObject undoRedoParent,
                                 Vector3 value,
                                 RefCoordSysItemEx outputRefCoordSysItem,
                                 string undoName = null) : this(undoRedoParent, value, outputRefCoordSysItem, null, undoName, false)
        {

        }

        public Vector3ViewModel(IUndoableObject undoRedoParent,
                                 Vector3 value,
                                 RefCoordSysItemEx outputRefCoordSysItem,
                                 RefCoordSysEx refCoordSys,
                                 string undoName = null,
                                 bool showReferenceComboBox = true) : base(undoRedoParent)
        {
            this.undoName = undoName;
            // Assigned to the field directly, so construction raises no notifications and records
            // no undo step.
            this.vector3 = value;
            this.OutputRefCoordSysItem = outputRefCoordSysItem;
            this.RefCoordSys = refCoordSys;

            // The combo box is visible only when a reference system exists and the caller asked
            // for it: a non-null refCoordSys with false, or null with true, both give Collapsed.
            if (this.RefCoordSys == null || showReferenceComboBox == false)
                this.ReferenceComboBoxVisibility = Visibility.Collapsed;
            else
                this.ReferenceComboBoxVisibility = Visibility.Visible;
        }

        public void SetValues(double x, double y, double z)
        {
            this.Vector3 = new Vector3(x, y, z);
        }

        protected void RaiseValueChanged()
        {
            ValuesChanged(this, EventArgs.Empty);
        }

        public override void OnUndoRedo()
        {
            // The base undo/redo handling runs first, so ValuesChanged listeners read the restored
            // vector.
            base.OnUndoRedo();
            RaiseValueChanged();
        }
    }
}
