/*
 * Holds one PTS violation from an event-log message, adding zone, tool and tool geometry ids to
 * the data ViolationBase keeps. Instances are built through TryCreateFromMessage because the
 * constructor is private.
 */
using ABB.Robotics.RobotStudio.Diagnostics;
using System;

namespace SafeMove2AddIn.ELog.NGACSafety
{
    /// <summary>
    /// PTS violation
    /// </summary>
    internal class PTSViolation : ViolationBase
    {
        /// <summary>
        /// Gets the id of the violated safe tool zone
        /// </summary>
        public int SafeToolZoneId { get; private set; }

        /// <summary>
        /// Gets the id of the tool that violated the safe tool zone
        /// </summary>
        public int ToolId { get; private set; }

        /// <summary>
        /// Gets the id of the violating tool geometry
        /// </summary>
        public int ToolGeometryId { get; private set; }

        private PTSViolation(uint messageSequenceNumber, int driveModuleId,
            string mechanicalUnitName, string systemName, Guid systemId, DateTime timestamp, string description,
            int tpsId, int toolId, int toolGeometryId)
            : base(messageSequenceNumber, driveModuleId, mechanicalUnitName, systemName, systemId, timestamp,
                  description)
        {
            this.SafeToolZoneId = tpsId;
            this.ToolId = toolId;
            this.ToolGeometryId = toolGeometryId;
        }

        /// <summary>
        /// Reads argument 1 as the mechanical unit name and arguments 2, 3 and 4 as the zone, tool
        /// and tool geometry ids; argument 0 is parsed by the caller and passed in as
        /// driveModuleId. For arguments {"1","ROB_1","4","2","1"} the result has zone 4, tool 2 and
        /// geometry 1.
        /// </summary>
        public static bool TryCreateFromMessage(SafeMove2AddIn.ELog.RobEventLogMessageEx message,
            int driveModuleId, string systemName, Guid systemId, out PTSViolation result)
        {
            result = null;
            try
            {
                string mechanicalUnitName = message.OriginalMessage.Arguments[1];
                int zoneId = int.Parse(message.OriginalMessage.Arguments[2]);
                int toolId = int.Parse(message.OriginalMessage.Arguments[3]);
                int toolGeometryId = int.Parse(message.OriginalMessage.Arguments[4]);

                result = new PTSViolation(message.OriginalMessage.SeqNo, driveModuleId,
                    mechanicalUnitName, systemName, systemId, message.OriginalMessage.TimeStamp,
                    message.Description,
                    zoneId, toolId, toolGeometryId);

                return true;
            }
            catch (Exception exp)
            {
                // Fewer than five arguments, or an id that is non-numeric or outside the int
                // range, lands here: the exception is logged, result stays null and false is
                // returned.
                ApplicationLogger.LogException(exp, false);
            }

            return false;
        }
    }
}
