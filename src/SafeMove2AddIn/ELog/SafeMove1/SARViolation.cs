/*
 * Holds one SAR violation, adding an axes range id and a joint id to ViolationBase. Instances are
 * created through TryCreateFromMessage because the constructor is private.
 */
using ABB.Robotics.RobotStudio.Diagnostics;
using System;

namespace SafeMove2AddIn.ELog.SafeMove1
{
    /// <summary>
    /// SAR violation
    /// </summary>
    internal class SARViolation : ViolationBase
    {
        /// <summary>
        /// Gets axes range id that was violated
        /// </summary>
        public int AxesRangeId { get; private set; }

        /// <summary>
        /// Gets id of axis that violated the axes range
        /// </summary>
        public int JointId { get; private set; }

        private SARViolation(uint messageSequenceNumber, int driveModuleId, string robotName, string systemName,
            Guid systemId, DateTime timestamp, string description, int axesRangeId,
            int jointId) : base(messageSequenceNumber, driveModuleId, robotName,
                systemName, systemId, timestamp, description)
        {
            this.AxesRangeId = axesRangeId;
            this.JointId = jointId;
        }

        /// <summary>
        /// Reads argument 1 as the robot name, argument 2 as the axes range id and argument 3 as
        /// the joint id; for example, {"1","ROB_1","3","6"} gives range 3 and joint 6.
        /// </summary>
        public static bool TryCreateFromMessage(SafeMove2AddIn.ELog.RobEventLogMessageEx message,
            int driveModuleId, string systemName, Guid systemId, out SARViolation result)
        {
            result = null;
            try
            {
                string robotName = message.OriginalMessage.Arguments[1];
                int axesRangeId = int.Parse(message.OriginalMessage.Arguments[2]);
                int jointId = int.Parse(message.OriginalMessage.Arguments[3]);
                result = new SARViolation(message.OriginalMessage.SeqNo, driveModuleId, robotName,
                    systemName, systemId,
                    message.OriginalMessage.TimeStamp, message.Description, axesRangeId,
                    jointId);

                return true;
            }
            catch (Exception exp)
            {
                // Too few arguments, or an id that does not parse into an int, ends here: the
                // exception is logged and the method returns false with result null.
                ApplicationLogger.LogException(exp, false);
            }

            return false;
        }
    }
}
