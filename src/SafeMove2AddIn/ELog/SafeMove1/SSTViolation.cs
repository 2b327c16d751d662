/*
 * Holds one SST violation, adding a standstill id and a joint id to ViolationBase. Instances come
 * from TryCreateFromMessage because the constructor is private.
 */
using ABB.Robotics.RobotStudio.Diagnostics;
using System;

namespace SafeMove2AddIn.ELog.SafeMove1
{
    /// <summary>
    /// SST violation
    /// </summary>
    internal class SSTViolation : ViolationBase
    {
        /// <summary>
        /// Gets standstill id that was violated
        /// </summary>
        public int StandstillId { get; private set; }

        /// <summary>
        /// Gets id of the joint that violated the standstill
        /// </summary>
        public int JointId { get; private set; }

        private SSTViolation(uint messageSequenceNumber, int driveModuleId, string mechanicalUnitName,
            string systemName, Guid systemId, DateTime timestamp, string description,
            int standstillId, int jointId) :
            base(messageSequenceNumber, driveModuleId, mechanicalUnitName, systemName, systemId, timestamp, description)
        {
            this.StandstillId = standstillId;
            this.JointId = jointId;
        }

        /// <summary>
        /// Argument 1 is the mechanical unit name, argument 2 is read as the joint id and argument
        /// 3 as the standstill id, so {"1","ROB_1","5","2"} yields joint 5 and standstill 2.
        /// </summary>
        public static bool TryCreateFromMessage(SafeMove2AddIn.ELog.RobEventLogMessageEx message,
            int driveModuleId, string systemName, Guid systemId, out SSTViolation result)
        {
            result = null;
            try
            {
                string mechanicalUnitName = message.OriginalMessage.Arguments[1];
                int standstillId = int.Parse(message.OriginalMessage.Arguments[3]);
                int jointId = int.Parse(message.OriginalMessage.Arguments[2]);
                result = new SSTViolation(message.OriginalMessage.SeqNo, driveModuleId,
                    mechanicalUnitName, systemName, systemId, message.OriginalMessage.TimeStamp,
                    message.Description, standstillId, jointId);

                return true;
            }
            catch (Exception exp)
            {
                // Parsing or indexing failures are logged here and reported as false, leaving
                // result null.
                ApplicationLogger.LogException(exp, false);
            }

            return false;
        }
    }
}
