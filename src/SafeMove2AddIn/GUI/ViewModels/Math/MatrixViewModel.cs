/*
 * Edits a 4x4 transform as a translation vector plus a ZYX Euler orientation, each held in its own
 * Vector3ViewModel with the same undo parent, output reference item, reference system and undo
 * name. Matrix4 is rebuilt from both parts on every get and split back into them on set. A change
 * in either part raises Changed.
 */
using ABB.Robotics.Math;
using SafeMoveCommon.GUI.ViewModels;
using SafeMoveCommon.UndoRedo;
using System;

namespace SafeMove2AddIn.GUI.ViewModels.Math
{
    class MatrixViewModel
    {
        public Vector3ViewModel Translation { get; private set; }

        public OrientationViewModel EulerZYX { get; private set; }

        public Matrix4 Matrix4
        {
            get { return new Matrix4(Translation.Vector3, EulerZYX.Vector3); }
            set
            {
                // Translation is written before orientation, and each write raises Changed, so one
                // set raises Changed twice and the first handlers see the new translation with the
                // old orientation.
                Translation.Vector3 = value.Translation;
                EulerZYX.Vector3 = value.EulerZYX;
            }
        }

        public RefCoordSysEx RefCoordSys { get; private set; }

        public bool IsReadOnly { get; private set; }

        public event EventHandler Changed = (o, a) => { };

        public MatrixViewModel(IUndoableObject undoRedoParent, Matrix4 matrix, RefCoordSysItemEx outputRefCoordSysItem, RefCoordSysEx refCoordSys, string undoName = null, bool isReadOnly = false)
        {
            RefCoordSys = refCoordSys;

            // Both parts get false for showReferenceComboBox, so neither shows its own reference
            // combo box.
            Translation = new Vector3ViewModel(undoRedoParent, matrix.Translation, outputRefCoordSysItem, refCoordSys, undoName,false);
            EulerZYX = new OrientationViewModel(undoRedoParent, matrix.EulerZYX, outputRefCoordSysItem, refCoordSys, undoName,false);
            IsReadOnly = isReadOnly;

            EulerZYX.ValuesChanged += (o, a) => RaiseChanged();
            Translation.ValuesChanged += (o, a) => RaiseChanged();
        }

        protected void RaiseChanged()
        {
            Changed(this, EventArgs.Empty);
        }
    }
}
