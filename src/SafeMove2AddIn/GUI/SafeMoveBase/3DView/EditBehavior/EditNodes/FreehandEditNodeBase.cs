/*
 * Base for freehand handles that can never be removed and that reposition their graphic when the
 * current reference coordinate system changes, when the mechanism's joint values change, or after
 * a draw. The constructor subscribes to the reference system. Each call of MechanismChanged
 * subscribes to joint changes if a mechanism is present. Dispose drops both subscriptions.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System;
using System.Drawing;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes
{
    abstract class FreehandEditNodeBase<TViewModel> : EditNodeBase<TViewModel> where TViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode
    {
        public FreehandEditNodeBase(TViewModel viewModel, Color color, Color selectedColor, JointAttachmentInfo attachedToJoint) :
            base(viewModel, color, selectedColor, attachedToJoint)
        {
            FreehandEditViewModel.CurrentRefCoordSysGlobalMatrixChanged += FreehandEditViewModel_CurrentRefCoordSysGlobalMatrixChanged;
        }
        public override void Dispose()
        {
            base.Dispose();
            FreehandEditViewModel.CurrentRefCoordSysGlobalMatrixChanged -= FreehandEditViewModel_CurrentRefCoordSysGlobalMatrixChanged;
            if (HasMechanism)
            {
                Mechanism.JointValuesChanged -= Mechanism_JointValuesChanged;
            }
        }

        public override bool CanBeRemoved
        {
            get { return false; }
        }

        /// <summary>
        /// Callers should check CanBeRemoved first: it is always false here, and Remove throws
        /// InvalidOperationException.
        /// </summary>
        public override bool Remove()
        {
            throw new InvalidOperationException();
        }

        public override string RemoveUndoRedoName
        {
            get { return string.Empty; }
        }

        void FreehandEditViewModel_CurrentRefCoordSysGlobalMatrixChanged(object sender, EventArgs e)
        {
            PositionGraphic();
        }

        void Mechanism_JointValuesChanged(object sender, EventArgs e)
        {
            PositionGraphic();
        }

        /// <summary>
        /// The subscription is made only after the base has handled the change, and only when a
        /// mechanism exists, which matches the HasMechanism check in Dispose.
        /// </summary>
        protected override void MechanismChanged()
        {
            base.MechanismChanged();

            if (HasMechanism)
            {
                Mechanism.JointValuesChanged += Mechanism_JointValuesChanged;
            }
        }

        protected abstract void PositionGraphic();

        /// <summary>
        /// Freehand nodes ignore view model property changes unless a subclass overrides this.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //Get called when a property changes on the view model that belongs to this editnode
        }

        /// <summary>
        /// Positioning runs after the base draw step, so a graphic that was just created is placed
        /// at the current reference frame.
        /// </summary>
        protected override void AfterDraw()
        {
            base.AfterDraw();
            PositionGraphic();
        }
    }
}
