/*
 * Copies SafeMove event-log messages from an ElogProvider into the RobotStudio logger. It first
 * logs the messages the provider already holds, then each batch raised by the provider's Added
 * event. Dispose detaches the handler, so later batches no longer reach this object.
 */
using ABB.Robotics.RobotStudio;
using SafeMoveCommon.Events;
using System;
using System.Collections.Generic;

namespace SafeMove2AddIn.ELog.SafeMove1
{
    internal class ELogLogger : IDisposable
    {
        private readonly ElogProvider elogProvider;

        public ELogLogger(ElogProvider elogProvider)
        {
            this.elogProvider = elogProvider;
            // The messages already present are logged before subscribing, and later batches arrive
            // through the handler.
            this.LogMessages(elogProvider.SafeMoveELogMessages);
            elogProvider.SafeMoveELogMessages.Added += this.SafeMoveELogMessages_Added;
        }

        public void Dispose()
        {
            this.elogProvider.SafeMoveELogMessages.Added -= this.SafeMoveELogMessages_Added;
        }

        private void SafeMoveELogMessages_Added(object sender, ListEventArgs<SafeMove2AddIn.ELog.RobEventLogMessageEx> e)
        {
            this.LogMessages(e.Items);
        }

        private void LogMessages(IEnumerable<SafeMove2AddIn.ELog.RobEventLogMessageEx> messages)
        {
            foreach (SafeMove2AddIn.ELog.RobEventLogMessageEx message in messages)
            {
                this.LogMessage(message);
            }
        }

        private void LogMessage(SafeMove2AddIn.ELog.RobEventLogMessageEx message)
        {
            // While the provider's connection is not connected, messages are skipped rather than
            // queued. Error and Warning types keep their severity, and every other type is logged
            // as Information.
            if (this.elogProvider.Connection.IsConnected)
            {
                if (message.OriginalMessage.Type == RobotStudio.Services.RobApi.RobEventLogMessageType.Error)
                {
                    Logger.AddMessage(new LogMessage(message.Description, LogMessageSeverity.Error));
                }
                else if (message.OriginalMessage.Type == RobotStudio.Services.RobApi.RobEventLogMessageType.Warning)
                {
                    Logger.AddMessage(new LogMessage(message.Description, LogMessageSeverity.Warning));
                }
                else
                {
                    Logger.AddMessage(new LogMessage(message.Description, LogMessageSeverity.Information));
                }
            }
        }
    }
}
