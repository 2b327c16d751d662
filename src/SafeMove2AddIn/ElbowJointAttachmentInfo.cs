/*
 * Builds a joint attachment on the robot's elbow joint, with the elbow matrix correction switched
 * on.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn
{
    internal class ElbowJointAttachmentInfo : JointAttachmentInfo
    {
        public ElbowJointAttachmentInfo(RobotViewModel robot)
            : base(robot, robot.ElbowJointId, true)
        {
        }
    }
}
