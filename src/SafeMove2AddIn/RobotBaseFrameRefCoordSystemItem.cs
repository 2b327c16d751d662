/*
 * Reference frame at the robot base frame of a mechanical unit group, computed on each read as the
 * group's task frame matrix times the robot base frame matrix; task frame changes are forwarded as
 * this item's change events until Dispose.
 */
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using System;

namespace SafeMove2AddIn
{
    class RobotBaseFrameRefCoordSystemItem : RefCoordSysItemEx
    {
        private MechanicalUnitGroupViewModel mechanicalUnitGroup;

        public RobotBaseFrameRefCoordSystemItem(MechanicalUnitGroupViewModel mechanicalUnitGroup) :
            base("")
        {
            // The translated caption replaces the empty text passed to the base constructor.
            this.Text = TranslatableStrings.Instance.Text_RefCoordSys_RobotBaseFrame;
            this.mechanicalUnitGroup = mechanicalUnitGroup;
            mechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrixChanged += new EventHandler(TaskFrameRefCoordSys_GlobalMatrixChanged);
        }

        public override Matrix4 GlobalMatrix
        {
            get
            {
                return mechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrix * mechanicalUnitGroup.Robot.BaseFrame.Matrix4;
            }
        }

        public override void Dispose()
        {
            mechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrixChanged -= new EventHandler(TaskFrameRefCoordSys_GlobalMatrixChanged);
        }

        void TaskFrameRefCoordSys_GlobalMatrixChanged(object sender, EventArgs e)
        {
            RaiseGlobalMatrixChanged();
        }
    }
}
