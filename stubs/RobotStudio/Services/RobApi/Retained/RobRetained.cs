// Stand-in for RobotStudio's SDK: retained controller data (localized event-log texts).
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi.Retained
{
    public class RobRetained
    {
        internal RobRetained(RobEventLogDomain eventLog) { LocalizedTexts = new RobLocalizedTexts(eventLog); }

        public RobLocalizedTexts LocalizedTexts { get; }
    }

    public class RobLocalizedTexts
    {
        private readonly RobEventLogDomain eventLog;

        internal RobLocalizedTexts(RobEventLogDomain eventLog) { this.eventLog = eventLog; }

        public Task<RobElogTexts> ElogTexts => Task.FromResult(new RobElogTexts(eventLog));
    }

    public class RobElogTexts
    {
        private readonly RobEventLogDomain eventLog;

        internal RobElogTexts(RobEventLogDomain eventLog) { this.eventLog = eventLog; }

        /// <summary>The message's text from RobEventLogDomain.Texts with its arguments filled in.</summary>
        public Task<RobElogMessageText> GetMessageBody(RobEventLogMessage message)
        {
            if (!eventLog.Texts.TryGetValue(message.Domain * 10000 + message.Number, out string text))
                throw new RobApiException($"No text for event log message {message.Domain * 10000 + message.Number}.");
            return Task.FromResult(new RobElogMessageText { Description = string.Format(text, message.Arguments ?? new object[0]) });
        }
    }

    public class RobElogMessageText
    {
        public object Description { get; internal set; }
    }
}
