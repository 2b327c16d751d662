/*
 * Records an event-log message that matches no specific violation type, keeping only the data that
 * ViolationBase stores.
 */
using System;

namespace SafeMove2AddIn.ELog.SafeMove1
{
    /// <summary>
    /// General violation, not any specific violation
    /// </summary>
    internal class GeneralViolation : ViolationBase
    {
        /// <summary>
        /// Takes the sequence number, timestamp and description straight from the message; the
        /// caller supplies the unit name.
        /// </summary>
        public GeneralViolation(SafeMove2AddIn.ELog.RobEventLogMessageEx message, int driveModuleId,
            string mechanicalUnitName, string systemName, Guid systemId) :
            base(message.OriginalMessage.SeqNo, driveModuleId, mechanicalUnitName, systemName,
                systemId, message.OriginalMessage.TimeStamp,
                message.Description)
        {
        }
    }
}
