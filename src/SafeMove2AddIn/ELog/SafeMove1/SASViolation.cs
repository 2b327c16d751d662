/*
 * Turns an event-log message about a joint violation into a violation record, taking the
 * mechanical unit name from the message's second argument and the joint number from its third. The
 * private constructor means records are built only through TryCreateFromMessage, which returns
 * false instead of throwing when the message cannot be read.
 */
using ABB.Robotics.RobotStudio.Diagnostics;
using System;

namespace SafeMove2AddIn.ELog.SafeMove1
{
    /// <summary>
    /// SAS Violation
    /// </summary>
    internal class SASViolation : ViolationBase
    {
        /// <summary>
        /// Gets id of the joint for the violated axis
        /// </summary>
        public int JointId { get; private set; }

        private SASViolation(uint messageSequenceNumber, int driveModuleId, string mechanicalUnitName, string systemName, Guid systemId,
            DateTime timestamp, string description, int jointId) :
            base(messageSequenceNumber, driveModuleId, mechanicalUnitName, systemName, systemId, timestamp, description)
        {
            this.JointId = jointId;
        }

        public static bool TryCreateFromMessage(SafeMove2AddIn.ELog.RobEventLogMessageEx message,
            int driveModuleId, string systemName, Guid systemId, out SASViolation result)
        {
            result = null;
            try
            {
                // A message with fewer than three arguments throws here and ends in the catch
                // block.
                string mechanicalUnitName = message.OriginalMessage.Arguments[1];

                // A text such as "3" gives 3; text that is not a number or does not fit in an int
                // throws.
                int jointId = int.Parse(message.OriginalMessage.Arguments[2]);

                result = new SASViolation(message.OriginalMessage.SeqNo, driveModuleId,
                    mechanicalUnitName, systemName, systemId, message.OriginalMessage.TimeStamp, message.Description,
                    jointId);

                return true;
            }
            catch (Exception exp)
            {
                ApplicationLogger.LogException(exp, false);
            }

            // Reached only after an exception is logged, so the result is still null.
            return false;
        }
    }
}
