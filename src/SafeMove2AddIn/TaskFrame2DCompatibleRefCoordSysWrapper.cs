/*
 * Wrapper that presents another reference frame unchanged but flags whether it is usable alongside
 * the group's task frame. Its matrix and change events come from the wrapped item, while changes
 * of either the wrapped matrix or the task frame rerun a check that compares their z vectors. The
 * result is exposed through IsValid and by appending a translated notice to the caption. The
 * wrapper owns the wrapped item and disposes it.
 */
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using System;
using System.ComponentModel;

namespace SafeMove2AddIn
{
    class TaskFrame2DCompatibleRefCoordSysWrapper : RefCoordSysItemEx
    {
        private MechanicalUnitGroupViewModel mechanicalUnitGroup;
        private RefCoordSysItemEx wrappedRefCoordSys;
        private bool isValid;

        public override bool IsValid
        {
            get
            {
                return isValid;
            }
        }

        public override Matrix4 GlobalMatrix
        {
            get
            {
                return wrappedRefCoordSys.GlobalMatrix;
            }
        }

        public TaskFrame2DCompatibleRefCoordSysWrapper(MechanicalUnitGroupViewModel mechanicalUnitGroup, RefCoordSysItemEx wrappedRefCoordSys) :
            base(wrappedRefCoordSys.Text)
        {
            this.mechanicalUnitGroup = mechanicalUnitGroup;
            this.wrappedRefCoordSys = wrappedRefCoordSys;

            wrappedRefCoordSys.GlobalMatrixChanged += new EventHandler(wrappedRefCoordSys_GlobalMatrixChanged);
            wrappedRefCoordSys.PropertyChanged += new PropertyChangedEventHandler(wrappedRefCoordSys_PropertyChanged);
            mechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrixChanged += new EventHandler(TaskFrameRefCoordSys_GlobalMatrixChanged);
            // Runs the check once so IsValid and the caption are correct before any change event
            // arrives.
            ValidateRefCoordSys();
        }

        public override void Dispose()
        {
            mechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrixChanged -= new EventHandler(TaskFrameRefCoordSys_GlobalMatrixChanged);
            wrappedRefCoordSys.GlobalMatrixChanged -= new EventHandler(wrappedRefCoordSys_GlobalMatrixChanged);
            wrappedRefCoordSys.PropertyChanged -= new PropertyChangedEventHandler(wrappedRefCoordSys_PropertyChanged);
            // The wrapped item is disposed here, so callers must not keep using it after the
            // wrapper is disposed.
            wrappedRefCoordSys.Dispose();
        }

        void TaskFrameRefCoordSys_GlobalMatrixChanged(object sender, EventArgs e)
        {
            ValidateRefCoordSys();
        }

        void wrappedRefCoordSys_GlobalMatrixChanged(object sender, EventArgs e)
        {
            RaiseGlobalMatrixChanged();
            ValidateRefCoordSys();
        }

        void wrappedRefCoordSys_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Text changes are rebuilt through UpdateText so the notice suffix survives; every
            // other property change is passed on under the same name.
            if (e.PropertyName.Equals("Text"))
            {
                UpdateText();
            }
            else
            {
                RaisePropertyChanged(e.PropertyName);
            }
        }

        private void UpdateText()
        {
            if (IsValid)
            {
                Text = wrappedRefCoordSys.Text;
            }
            else
            {
                Text = wrappedRefCoordSys.Text + " " + TranslatableStrings.Instance.INFO_RefCoordSysNotCompatibleWithOutputRefCoordSys;
            }
        }

        private void ValidateRefCoordSys()
        {
            // A frame whose z vector matches the task frame's within AlmostEquals tolerance
            // passes, for example one rotated only about the task frame's z axis; a frame tilted
            // away from it fails.
            var zVectOfHighlighted = new Vector3(wrappedRefCoordSys.GlobalMatrix.z);
            var zVectOfTaskFrame = new Vector3(mechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrix.z);
            isValid = zVectOfHighlighted.AlmostEquals(zVectOfTaskFrame);
            RaisePropertyChanged("IsValid");
            UpdateText();
        }
    }
}
