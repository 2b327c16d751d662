/*
 * Converts SafeMove 1 event-log messages into violation records added to the inherited violations
 * list. Each message must carry a numeric drive module id in argument 0. Its number then picks a
 * specific violation type, whose TryCreateFromMessage parses the remaining arguments, and any
 * other error-type message becomes a GeneralViolation. Every record gets the controller's system
 * name and id.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn.ELog.SafeMove1
{
    internal class SafeMove1ELogParser : ElogParser
    {
        public SafeMove1ELogParser(ElogProvider elogProvider, SafetyControllerConfigurationViewModel controller)
            : base(elogProvider, controller)
        {
        }

        protected override void ParseMessage(SafeMove2AddIn.ELog.RobEventLogMessageEx message)
        {
            // Messages with no arguments are dropped before any parsing, so later code can index
            // argument 0 and, in the default branch, test the length without null checks.
            if (message == null
                || message.OriginalMessage.Arguments == null
                || message.OriginalMessage.Arguments.Length == 0)
            {
                return;
            }

            if (!int.TryParse(message.OriginalMessage.Arguments[0], out int driveModuleId))
            {
                return;
            }

            var msgNo = message.OriginalMessage.Number;

            switch (msgNo)
            {
                case 465: // SAS violation
                    // When a creator returns false, for instance on a malformed argument, no
                    // record is added and the message does not fall back to the general case.
                    if (SASViolation.TryCreateFromMessage(message, driveModuleId,
                        controller.SystemName, controller.SystemId, out SASViolation sasViolation))
                    {
                        violations.Add(sasViolation);
                    }
                    break;
                case 467: // STS violation
                    if (STSViolation.TryCreateFromMessage(message, driveModuleId,
                        controller.SystemName, controller.SystemId, out STSViolation stsViolation))
                    {
                        violations.Add(stsViolation);
                    }
                    break;
                case 480: // SST violation
                    if (SSTViolation.TryCreateFromMessage(message, driveModuleId,
                        controller.SystemName, controller.SystemId, out SSTViolation sstViolation))
                    {
                        violations.Add(sstViolation);
                    }
                    break;
                case 468: // STZ violation
                    if (STZViolation.TryCreateFromMessage(message, driveModuleId,
                        controller.SystemName, controller.SystemId, out STZViolation stzViolation))
                    {
                        violations.Add(stzViolation);
                    }
                    break;
                case 469: // SAR violation
                    if (SARViolation.TryCreateFromMessage(message, driveModuleId,
                        controller.SystemName, controller.SystemId, out SARViolation sarViolation))
                    {
                        violations.Add(sarViolation);
                    }
                    break;

                default:
                    // Unknown numbers become general violations only when the message type is
                    // Error; warnings and other types with unknown numbers are dropped.
                    if (message.OriginalMessage.Type == RobotStudio.Services.RobApi.RobEventLogMessageType.Error)
                    {
                        string mechanicalUnitName = string.Empty;
                        // Argument 1 becomes the unit name only when there are at least two
                        // arguments and the number is not 455, 458 or 459. Otherwise the name
                        // stays empty; for example, number 458 with arguments {"1","X"} gives an
                        // empty name.
                        if (message.OriginalMessage.Arguments.Length >= 2
                            && message.OriginalMessage.Number != 455
                            && message.OriginalMessage.Number != 458
                            && message.OriginalMessage.Number != 459)
                        {
                            mechanicalUnitName = message.OriginalMessage.Arguments[1];
                        }

                        var violation = new GeneralViolation(message, driveModuleId,
                            mechanicalUnitName, controller.SystemName, controller.SystemId);

                        violations.Add(violation);
                    }
                    break;
            }
        }
    }
}
