/*
 * Describes an STS violation by its cause, which TryCreateFromMessage parses from the event-log
 * message's arguments.
 */
using ABB.Robotics.RobotStudio.Diagnostics;
using System;

namespace SafeMove2AddIn.ELog.SafeMove1
{
    /// <summary>
    /// Cause codes as sent in argument 2 of the message: 1 for Tool0, 2 for Elbow and 3 for Tool.
    /// </summary>
    internal enum STSViolationCause
    {
        Tool0 = 1,
        Elbow = 2,
        Tool = 3
    }

    /// <summary>
    /// STS violation
    /// </summary>
    internal class STSViolation : ViolationBase
    {
        /// <summary>
        /// Gets cause of the violation
        /// </summary>
        public STSViolationCause Cause { get; private set; }

        private STSViolation(uint messageSequenceNumber, int driveModuleId, string mechanicalUnitName,
            string systemName, Guid systemId, DateTime timestamp, string description,
            STSViolationCause cause) :
            base(messageSequenceNumber, driveModuleId, mechanicalUnitName, systemName, systemId, timestamp, description)
        {
            this.Cause = cause;
        }

        public static bool TryCreateFromMessage(SafeMove2AddIn.ELog.RobEventLogMessageEx message,
            int driveModuleId, string systemName, Guid systemId, out STSViolation result)
        {
            result = null;
            try
            {
                string mechanicalUnitName = message.OriginalMessage.Arguments[1];
                // The cast accepts any int, so a code such as 7 is stored as an unnamed
                // STSViolationCause value rather than rejected.
                STSViolationCause cause = (STSViolationCause)int.Parse(message.OriginalMessage.Arguments[2]);
                result = new STSViolation(message.OriginalMessage.SeqNo, driveModuleId,
                    mechanicalUnitName, systemName, systemId, message.OriginalMessage.TimeStamp,
                    message.Description, cause);

                return true;
            }
            catch (Exception exp)
            {
                // Too few arguments or a non-numeric cause is logged here, and the method returns
                // false with a null result.
                ApplicationLogger.LogException(exp, false);
            }

            return false;
        }
    }
}
