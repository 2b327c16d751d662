/*
 * Reference frame that follows the robot's elbow joint, recomputing its world matrix from the
 * elbow attachment each time the shared base class reports joint or attribute changes.
 */
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using System;

namespace SafeMove2AddIn
{
    internal class ElbowJointRefCoordSystemItem : MechanismAttachedRefCoordSystemItem
    {
        private int mechanismJointId;
        private RobotViewModel robot;
        private JointAttachmentInfo elbowJointAttachment;

        public ElbowJointRefCoordSystemItem(Guid systemId, RobotViewModel robot) :
            base(robot.MechanicalUnitName + "." + TranslatableStrings.Instance.Text_RefCoordSys_RobotElbow)
        {
            this.robot = robot;
            mechanismJointId = robot.GetMechanismJointId(robot.ElbowJointId);
            // The attachment must exist before Initialize, because Initialize can call
            // UpdateMatrix at once when a graphics window is already open and the mechanism is
            // found.
            elbowJointAttachment = new ElbowJointAttachmentInfo(robot);
            Initialize(systemId, robot.MechanicalUnitName);
        }

        protected override void UpdateMatrix()
        {
            globalMatrix = elbowJointAttachment.GetMatrixInWorldCoordinates(mechanism);
            RaiseGlobalMatrixChanged();
        }
    }
}
