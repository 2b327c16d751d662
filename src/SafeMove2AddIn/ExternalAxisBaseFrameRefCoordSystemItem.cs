/*
 * Reference frame at an external axis's base frame, placed relative to its group's task frame. The
 * matrix is recomputed on each read, task frame changes are forwarded to this item's listeners,
 * and Dispose unsubscribes.
 */
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System;

namespace SafeMove2AddIn
{
    class ExternalAxisBaseFrameRefCoordSystemItem : RefCoordSysItemEx
    {
        private ExternalAxisViewModel externalAxis;

        public ExternalAxisBaseFrameRefCoordSystemItem(ExternalAxisViewModel externalAxis) :
            base("")
        {
            this.externalAxis = externalAxis;
            // The caption is the axis name, replacing the empty text given to the base
            // constructor.
            this.Text = externalAxis.Name;
            externalAxis.MechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrixChanged += new EventHandler(TaskFrameRefCoordSys_GlobalMatrixChanged);
        }

        public override Matrix4 GlobalMatrix
        {
            get
            {
                // The base frame matrix is applied in task frame coordinates, so moving the task
                // frame moves this frame with it; swapping the factors would give a different
                // frame.
                return externalAxis.MechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrix * externalAxis.BaseFrame.Matrix4;
            }
        }

        public override void Dispose()
        {
            externalAxis.MechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrixChanged -= new EventHandler(TaskFrameRefCoordSys_GlobalMatrixChanged);
        }

        void TaskFrameRefCoordSys_GlobalMatrixChanged(object sender, EventArgs e)
        {
            RaiseGlobalMatrixChanged();
        }
    }
}
