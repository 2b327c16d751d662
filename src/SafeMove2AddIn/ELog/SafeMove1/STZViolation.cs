/*
 * Builds STZ violation records from event-log arguments: the unit name, the zone id, a cause code
 * mapped onto STZViolationCause, and a tool id that TryParseToolId must accept before any record
 * is made.
 */
using ABB.Robotics.RobotStudio.Diagnostics;
using System;

namespace SafeMove2AddIn.ELog.SafeMove1
{
    /// <summary>
    /// Cause of STZ violation
    /// </summary>
    public enum STZViolationCause
    {
        /// <summary>
        /// Codes 1 to 4 are single causes; the tool point causes start at 11 and count up, so
        /// WrongToolPointPosition_8 is 18.
        /// </summary>
        SpeedExceeded = 1,
        WrongToolPosition,
        WrongToolOrientation,
        WrongElbowPosition,
        WrongToolPointPosition_1 = 11,
        WrongToolPointPosition_2,
        WrongToolPointPosition_3,
        WrongToolPointPosition_4,
        WrongToolPointPosition_5,
        WrongToolPointPosition_6,
        WrongToolPointPosition_7,
        WrongToolPointPosition_8
    }

    /// <summary>
    /// STZ Violation
    /// </summary>
    internal class STZViolation : ViolationBase
    {
        /// <summary>
        /// Gets the id of the violated zone
        /// </summary>
        public int ZoneId { get; private set; }

        /// <summary>
        /// Gets the cause of the violation
        /// </summary>
        public STZViolationCause Cause { get; private set; }

        /// <summary>
        /// Gets the id of the tool that violated the zone
        /// </summary>
        public int ToolId { get; private set; }

        private STZViolation(uint messageSequenceNumber, int driveModuleId,
            string mechanicalUnitName, string systemName, Guid systemId, DateTime timestamp, string description,
            int zoneId, STZViolationCause cause, int toolId) :
            base(messageSequenceNumber, driveModuleId, mechanicalUnitName, systemName, systemId, timestamp, description)
        {
            this.ZoneId = zoneId;
            this.Cause = cause;
            this.ToolId = toolId;
        }

        /// <summary>
        /// For example, arguments {"1","ROB_1","2","11",...} give zone 2 with cause
        /// WrongToolPointPosition_1.
        /// </summary>
        public static bool TryCreateFromMessage(SafeMove2AddIn.ELog.RobEventLogMessageEx message,
            int driveModuleId, string systemName, Guid systemId, out STZViolation result)
        {
            result = null;
            try
            {
                string mechanicalUnitName = message.OriginalMessage.Arguments[1];
                int zoneId = int.Parse(message.OriginalMessage.Arguments[2]);
                // The cast does not check the code, so an unlisted number such as 5 is kept as an
                // unnamed cause.
                STZViolationCause cause = (STZViolationCause)int.Parse(message.OriginalMessage.Arguments[3]);

                // When TryParseToolId rejects argument 4, no exception is raised and the method
                // falls through to return false with result still null.
                if (TryParseToolId(message.OriginalMessage.Arguments[4], out int toolId))
                {
                    result = new STZViolation(message.OriginalMessage.SeqNo, driveModuleId,
                        mechanicalUnitName, systemName, systemId, message.OriginalMessage.TimeStamp,
                        message.Description,
                        zoneId, cause, toolId);

                    return true;
                }
            }
            catch (Exception exp)
            {
                // Missing arguments or non-numeric zone and cause values are logged here before
                // false is returned.
                ApplicationLogger.LogException(exp, false);
            }

            return false;
        }
    }
}
