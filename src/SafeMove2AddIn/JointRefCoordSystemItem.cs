/*
 * Reference frame attached to one numbered joint of a mechanism, captioned as the unit name, a dot
 * and the joint number, so for joint 3 the caption ends in ".3".
 */
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System;

namespace SafeMove2AddIn
{
    internal class JointRefCoordSystemItem : MechanismAttachedRefCoordSystemItem
    {
        private int mechanismJointId;
        private JointAttachmentInfo jointAttachment;

        public JointRefCoordSystemItem(Guid systemId, MechanismViewModel mechanismVM, int jointId) :
            base(mechanismVM.MechanicalUnitName + "." + jointId)
        {
            mechanismJointId = mechanismVM.GetMechanismJointId(jointId);
            // Built before Initialize, since Initialize can trigger UpdateMatrix immediately and
            // that reads this attachment.
            jointAttachment = new JointAttachmentInfo(mechanismVM, jointId);
            Initialize(systemId, mechanismVM.MechanicalUnitName);
        }

        protected override void UpdateMatrix()
        {
            globalMatrix = jointAttachment.GetMatrixInWorldCoordinates(mechanism);
            RaiseGlobalMatrixChanged();
        }
    }
}
