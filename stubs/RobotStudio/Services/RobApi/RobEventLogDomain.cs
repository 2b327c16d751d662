// Stand-in for RobotStudio's SDK: the controller's event log and its messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    public enum RobEventLogMessageType
    {
        Information,
        Warning,
        Error
    }

    public class RobEventLogMessage
    {
        public int Domain { get; set; }
        public int Number { get; set; }
        public uint SeqNo { get; set; }
        public RobEventLogMessageType Type { get; set; }
        public DateTime TimeStamp { get; set; }
        public string[] Arguments { get; set; } = new string[0];
    }

    public class RobEventLogDomain
    {
        private readonly List<RobEventLogMessage> messages = new List<RobEventLogMessage>();
        private readonly List<Action<uint>> subscribers = new List<Action<uint>>();
        private uint lastSeqNo;

        /// <summary>Message texts keyed by domain * 10000 + number (e.g. 20468); {0}, {1}, ... stand for the arguments.</summary>
        public Dictionary<int, string> Texts { get; } = new Dictionary<int, string>();

        public void Subscribe(Action<uint> callback) => subscribers.Add(callback);

        /// <summary>Messages of the category (0 = all domains) with SeqNo >= fromSeqNo.</summary>
        public Task<RobEventLogMessage[]> GetMessages(int category, uint fromSeqNo)
        {
            lock (messages)
                return Task.FromResult(messages.Where(m => (category == 0 || m.Domain == category) && m.SeqNo >= fromSeqNo).ToArray());
        }

        /// <summary>Host side: logs a message (SeqNo and TimeStamp are filled in when unset) and notifies the subscribers.</summary>
        public void AddMessage(RobEventLogMessage message)
        {
            lock (messages)
            {
                if (message.SeqNo == 0)
                    message.SeqNo = lastSeqNo + 1;
                lastSeqNo = Math.Max(lastSeqNo, message.SeqNo);
                if (message.TimeStamp == default(DateTime))
                    message.TimeStamp = DateTime.Now;
                messages.Add(message);
            }
            foreach (var callback in subscribers.ToArray())
                callback(message.SeqNo);
        }
    }
}
