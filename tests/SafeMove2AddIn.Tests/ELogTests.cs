/*
 * Covers reading SafeMove event-log messages. SafeMove 1 messages are parsed into typed violation
 * objects, and messages with the wrong arguments are refused. ElogProvider collects messages from
 * a controller connection's event log, and ELogLogger copies them into the shared Logger. Debug
 * messages that the provider creates parse back into violations.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.ELog;
using SafeMove2AddIn.ELog.SafeMove1;
using Xunit;

namespace SafeMove2AddIn.Tests
{
    public class ELogTests
    {
        /// <summary>
        /// The fixed timestamp lets Timestamp be asserted exactly. The random SystemId is only
        /// passed through and compared.
        /// </summary>
        static readonly DateTime Time = new DateTime(2021, 3, 4, 5, 6, 7);
        static readonly Guid SystemId = Guid.NewGuid();

        /// <summary>
        /// Builds an error in domain 2 whose SeqNo equals its number and whose text is "Text n".
        /// That is why MessageSequenceNumber is asserted as the message number.
        /// </summary>
        static RobEventLogMessageEx Message(int number, params string[] args) => new RobEventLogMessageEx(
            new RobEventLogMessage { Domain = 2, Number = number, SeqNo = (uint)number, Type = RobEventLogMessageType.Error, TimeStamp = Time, Arguments = args },
            "Text " + number);

        static RobEventLogMessage Logged(int domain, int number, RobEventLogMessageType type, params string[] args) =>
            new RobEventLogMessage { Domain = domain, Number = number, Type = type, Arguments = args };

        [Fact]
        public void SafeMove1MessagesBecomeViolationsWithIdsAndCausesFromTheirArguments()
        {
            Assert.True(SASViolation.TryCreateFromMessage(Message(465, "1", "ROB_1", "4"), 1, "System1", SystemId, out var sas));
            Assert.True(STSViolation.TryCreateFromMessage(Message(467, "1", "ROB_1", "2"), 1, "System1", SystemId, out var sts));
            Assert.True(STZViolation.TryCreateFromMessage(Message(468, "1", "ROB_1", "5", "12", "10"), 1, "System1", SystemId, out var stz));
            Assert.True(SARViolation.TryCreateFromMessage(Message(469, "2", "ROB_2", "3", "6"), 2, "System1", SystemId, out var sar));
            Assert.True(SSTViolation.TryCreateFromMessage(Message(480, "1", "STN_1", "7", "1"), 1, "System1", SystemId, out var sst));
            var general = new GeneralViolation(Message(456, "1"), 1, string.Empty, "System1", SystemId);

            Assert.Equal(new object[] { 465u, 1, "ROB_1", SystemId, Time, "Text 465" },
                new object[] { sas.MessageSequenceNumber, sas.DriveModuleId, sas.MechanicalUnitName, sas.SystemId, sas.Timestamp, sas.Description });
            Assert.Equal(4, sas.JointId);
            Assert.Equal(STSViolationCause.Elbow, sts.Cause);
            // Arguments "5", "12" and "10" parse into zone 5, cause WrongToolPointPosition_2 and
            // tool 2.
            Assert.Equal((5, STZViolationCause.WrongToolPointPosition_2, 2), (stz.ZoneId, stz.Cause, stz.ToolId));
            Assert.Equal((2, "ROB_2", 3, 6), (sar.DriveModuleId, sar.MechanicalUnitName, sar.AxesRangeId, sar.JointId));
            Assert.Equal(("STN_1", 7, 1), (sst.MechanicalUnitName, sst.JointId, sst.StandstillId));
            Assert.Equal((456u, "Text 456"), (general.MessageSequenceNumber, general.Description));
        }

        [Fact]
        public void MalformedViolationMessagesAreRefused()
        {
            // The same STZ message shape with "1" and "2" in the last two places is refused, as is
            // an SAR message with only three arguments. In both cases the out value is null.
            Assert.False(STZViolation.TryCreateFromMessage(Message(468, "1", "ROB_1", "5", "1", "2"), 1, "System1", SystemId, out var stz));
            Assert.False(SARViolation.TryCreateFromMessage(Message(469, "1", "ROB_1", "3"), 1, "System1", SystemId, out var sar));
            Assert.Null(stz);
            Assert.Null(sar);
        }

        [Fact]
        public async Task SafeMoveMessagesSinceTheLastRestartAreCollectedAndCopiedToTheOutput()
        {
            var connection = new RobControllerConnection(Path.GetTempPath());
            var log = connection.EventLog;
            string tag = Guid.NewGuid().ToString();
            // Registers a text for the 468 messages whose {2} placeholder takes the third
            // argument. The unique tag lets the shared Logger be filtered down to this test's
            // lines.
            log.Texts[20468] = "Zone {2} violated " + tag;
            log.AddMessage(Logged(2, 468, RobEventLogMessageType.Error, "1", "ROB_1", "1", "2", "00"));
            log.AddMessage(Logged(1, 45, RobEventLogMessageType.Information));
            log.AddMessage(Logged(2, 468, RobEventLogMessageType.Warning, "1", "ROB_1", "2", "2", "00"));
            log.AddMessage(Logged(2, 465, RobEventLogMessageType.Error, "1", "ROB_1", "3"));
            log.AddMessage(Logged(2, 500, RobEventLogMessageType.Error, "1"));
            log.AddMessage(Logged(3, 468, RobEventLogMessageType.Error, "1"));

            // The provider is created after six messages are already in the log. Sequence numbers
            // follow the order in which messages are added, so those six are 1 to 6.
            var provider = await ElogProvider.Create(connection, 2, 450u, 494u);
            using (new ELogLogger(provider))
            {
                log.AddMessage(Logged(2, 468, RobEventLogMessageType.Error, "1", "ROB_1", "3", "2", "00"));
                connection.IsConnected = false;
                log.AddMessage(Logged(2, 468, RobEventLogMessageType.Information, "1", "ROB_1", "4", "2", "00"));

                // Of the eight logged messages, only 3, 4, 7 and 8 are collected. The domain-1,
                // number-500 and domain-3 messages are left out, and so is the first one.
                Assert.Equal(new uint[] { 3, 4, 7, 8 }, provider.SafeMoveELogMessages.Select(m => m.OriginalMessage.SeqNo));
                // No text is registered for 465, so its description says it could not be read and
                // names the number and sequence number.
                Assert.Equal("Unable to read event log message 465 (sequence number 4).", provider.SafeMoveELogMessages.ElementAt(1).Description);
                // Only the warning (sequence 3) and the error (sequence 7) reach the Logger. The
                // message added while disconnected (sequence 8) is collected but not written.
                Assert.Equal(new[] { "[Warning] Zone 2 violated " + tag, "[Error] Zone 3 violated " + tag },
                    Logger.Messages.ToArray().Where(m => m.Text.Contains(tag)).Select(m => m.ToString()));

                connection.IsConnected = true;
                // After reconnecting and restarting, the collected list is empty.
                await connection.Restart();
                Assert.Empty(provider.SafeMoveELogMessages);
            }
        }

        [Fact]
        public async Task DebugViolationsReachTheMessageListAsParsableMessages()
        {
            var provider = await ElogProvider.Create(new RobControllerConnection(Path.GetTempPath()), 2, 450u, 494u);

            // The created debug messages go into the same list and must parse like real ones. STZ
            // gives zone 6, WrongToolOrientation and tool 3, and SAR gives range 2 and joint 5.
            // The two messages get different sequence numbers.
            await provider.AddDebugMessages(new[] { provider.CreateSTZDebugMessage(6, "11", 3, Time), provider.CreateSARDebugMessage(2, 5, Time) });

            var messages = provider.SafeMoveELogMessages.ToArray();
            Assert.True(STZViolation.TryCreateFromMessage(messages[0], 1, "System1", SystemId, out var stz));
            Assert.True(SARViolation.TryCreateFromMessage(messages[1], 1, "System1", SystemId, out var sar));
            Assert.Equal((6, STZViolationCause.WrongToolOrientation, 3, Time), (stz.ZoneId, stz.Cause, stz.ToolId, stz.Timestamp));
            Assert.Equal((2, 5), (sar.AxesRangeId, sar.JointId));
            Assert.NotEqual(messages[0].OriginalMessage.SeqNo, messages[1].OriginalMessage.SeqNo);
        }
    }
}
