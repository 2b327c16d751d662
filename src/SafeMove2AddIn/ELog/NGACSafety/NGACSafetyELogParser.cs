/*
 * Turns event-log messages from an NGAC safety controller into violation records. Argument 0 must
 * parse as the drive module id. Message number 800 is handed to PTSViolation, and its result is
 * added to the inherited violations list; other message numbers are ignored.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn.ELog.NGACSafety
{
    internal class NGACSafetyELogParser : ElogParser
    {
        public NGACSafetyELogParser(ElogProvider provider, SafetyControllerConfigurationViewModel controller)
            : base(provider, controller)
        {
        }

        protected override void ParseMessage(SafeMove2AddIn.ELog.RobEventLogMessageEx message)
        {
            if (message == null
                || message.OriginalMessage.Arguments == null
                || message.OriginalMessage.Arguments.Length == 0)
            {
                return;
            }

            // A missing or non-numeric drive module id drops the message; for example, argument
            // "2" gives drive module 2.
            if (!int.TryParse(message.OriginalMessage.Arguments[0], out int driveModuleId))
            {
                return;
            }

            var msgNo = message.OriginalMessage.Number;

            switch (msgNo)
            {
                case 800: // PTS violation
                    if (PTSViolation.TryCreateFromMessage(message, driveModuleId,
                       controller.SystemName, controller.SystemId, out PTSViolation ptsViolation))
                    {
                        violations.Add(ptsViolation);
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
