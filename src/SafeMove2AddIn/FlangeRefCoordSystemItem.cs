/*
 * Reference frame on a mechanism's flange, whose world matrix is recomputed from a flange joint
 * attachment whenever the base class reports joint or attribute changes.
 */
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using System;

namespace SafeMove2AddIn
{
    internal class FlangeRefCoordSystemItem : MechanismAttachedRefCoordSystemItem
    {
        private JointAttachmentInfo flangeJointAttachment;

        /// <summary>
        /// Leaves the attachment unset so a subclass can call Initialize later, once it knows which
        /// mechanism to use.
        /// </summary>
        protected FlangeRefCoordSystemItem() :
            base(TranslatableStrings.Instance.CAPTION_RefCoordSys_Flange)
        {
        }

        public FlangeRefCoordSystemItem(Guid systemId, MechanismViewModel mechanismVM) :
            this()
        {
            Initialize(systemId, mechanismVM);
        }

        protected void Initialize(Guid systemId, MechanismViewModel mechanismVM)
        {
            // Assigned before the base Initialize, which may call UpdateMatrix synchronously;
            // until an attachment exists, UpdateMatrix returns early.
            flangeJointAttachment = JointAttachmentInfo.Flange(mechanismVM);
            Initialize(systemId, mechanismVM.MechanicalUnitName);
        }

        protected override void UpdateMatrix()
        {
            if (flangeJointAttachment == null)
                return;

            globalMatrix = flangeJointAttachment.GetMatrixInWorldCoordinates(mechanism);
            RaiseGlobalMatrixChanged();
        }
    }
}
