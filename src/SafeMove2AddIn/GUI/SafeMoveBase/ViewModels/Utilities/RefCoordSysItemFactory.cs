/*
 * Chooses the reference coordinate system item for a joint attachment. At the free feature level
 * an identity item is returned. Otherwise a flange attachment takes precedence over an elbow
 * attachment, and any other case gets a joint item for JointId. Each of these items is built with
 * the group's controller SystemId.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView;
using SafeMoveCommon;
using ABB.Robotics.RobotStudio.ReferenceSystems;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities
{
    internal static class RefCoordSysItemFactory
    {
        public static RefCoordSysItemEx GetRefCoordSysItemForJointAttachment(MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel mechanism, JointAttachmentInfo jointAttachmentInfo)
        {
            if(ValleTia.GUISupport.AppConfiguration.FeatureLevel == ValleTia.GUISupport.FeatureLevel.Free)
            {
                return new IdentityRefCoordSystemItem("");
            }
            
            RefCoordSysItemEx refCoordSysItem = null;
            // When both flags are set, the flange is chosen.
            if (jointAttachmentInfo.AttachToFlange == true)
            {
                refCoordSysItem = new FlangeRefCoordSystemItem(mechanicalUnitGroup.Controller.SystemId, mechanism);
            }
            else if (jointAttachmentInfo.AttachToElbow == true)
            {
                // The elbow item is built from the group's robot rather than from the mechanism
                // argument.
                refCoordSysItem = new ElbowJointRefCoordSystemItem(mechanicalUnitGroup.Controller.SystemId, mechanicalUnitGroup.Robot);
            }
            else
            {
                // Used when neither flag is true; JointId selects the joint of the given
                // mechanism.
                refCoordSysItem = new JointRefCoordSystemItem(mechanicalUnitGroup.Controller.SystemId, mechanism, jointAttachmentInfo.JointId);
            }
            return refCoordSysItem;
        }
    }
}
