/*
 * Freehand resize node, placed at the zone's 3D center in world coordinates, that turns each
 * change of its value into an expansion or contraction of the zone.
 */
using System;
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.Zone
{
    internal class ZoneExpandContractEditNode : FreehandResizeNodeBase<ZoneViewModel>
    {
        private double value = 1.0;
        protected override double Value
        {
            get { return value; }
            // Each assignment is applied as a relative step, and the value snaps back to 1.0.
            // Setting 0.8 calls Expand(0.2), setting 1.25 calls Expand(-0.25), and the next read
            // returns 1.0. Invalid zones and any exception from the check or from Expand are
            // skipped, and the value still resets.
            set
            {
                try
                {
                    if (ViewModel.IsValidZone)
                    {
                        ViewModel.Expand(1.0 - value);
                    }
                }
                catch (Exception)
                {
                }
                this.value = 1.0;
            }
        }
            
        public ZoneExpandContractEditNode(ZoneViewModel viewModel) : base(
            viewModel,
            System.Drawing.Color.White, 
            System.Drawing.Color.White, 
            JointAttachmentInfo.None,
            new Vector3(1,0,0),
            TranslatableStrings.Instance.UNDO_ZoneExpandContract)
        {
        }

        protected override Vector3 GetPosition()
        {
            // The center is computed in the task frame and then moved to world coordinates with
            // that frame's global matrix.
            return ViewModel.MechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrix.MultiplyPoint(ViewModel.GetCenter3D());
        }
    }
}
