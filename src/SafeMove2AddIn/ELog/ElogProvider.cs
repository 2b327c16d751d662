/*
 * Keeps a notification list of controller event-log messages whose domain matches and whose number
 * lies in an inclusive range, each paired with a localized description. Create runs the
 * constructor, which subscribes to event-log updates, then Initialize finds the latest restart
 * message and loads earlier matching messages in sequence order. On each later update the handler
 * looks up the message with the notified sequence number: a restart message records its sequence
 * number and clears the list, while a matching message is appended. Debug helpers build synthetic
 * messages and add them through the same add path.
 */
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;
using SafeMoveCommon.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SafeMove2AddIn.ELog
{
	class ElogProvider : IDisposable
	{
		private RobotStudio.Services.RobApi.RobControllerConnection connection;

		/// <summary>
		/// Filled only through AddMessage and cleared on restart or reload; outside code sees it
		/// read-only through SafeMoveELogMessages.
		/// </summary>
		private SafeMoveCommon.Collections.NotificationList<RobEventLogMessageEx> safeMoveElogMessages;

		private bool prevIsConnected;

		/// <summary>
		/// Sequence number of the newest restart message seen, or 0 if none was found;
		/// IsSafeMoveEvent accepts only messages with a greater SeqNo.
		/// </summary>
		private uint lastRestartSequenceNumber;

		private int domain;
		private uint startMessageNumber;
		/// <summary>
		/// Bounds are inclusive, so equal start and end numbers accept exactly one message number.
		/// </summary>
		private uint endMessageNumber;

		/// <summary>
		/// Each Create*DebugMessage call takes the current value as SeqNo and then increments it,
		/// so synthetic messages get distinct, increasing numbers.
		/// </summary>
		private uint debugMessageSequenceNumber = 53434;

		/// <summary>
		/// A factory is used because the constructor can't await Initialize; Initialize logs its
		/// exceptions, so a provider is returned even when the initial read fails.
		/// </summary>
		public static async Task<ElogProvider> Create(RobotStudio.Services.RobApi.RobControllerConnection connection, 
			int domain, uint startMessageNumber, uint endMessageNumber)
		{
			ElogProvider elogProvider = new ElogProvider(connection, domain, startMessageNumber, endMessageNumber);
			await elogProvider.Initialize();
			return elogProvider;
		}

		public SafeMoveCommon.Collections.NotificationEnumerable<RobEventLogMessageEx> SafeMoveELogMessages => safeMoveElogMessages;

		public RobotStudio.Services.RobApi.RobControllerConnection Connection => connection;

		private ElogProvider(RobotStudio.Services.RobApi.RobControllerConnection connection,
			int domain, uint startMessageNumber, uint endMessageNumber)
		{
			this.connection = connection;
			prevIsConnected = connection.IsConnected;
			this.domain = domain;
			this.startMessageNumber = startMessageNumber;
			this.endMessageNumber = endMessageNumber;

			// The subscription starts before Initialize runs, so updates can arrive while the
			// initial load is in progress.
			connection.EventLog.Subscribe(EventLogUpdated);

			safeMoveElogMessages = new SafeMoveCommon.Collections.NotificationList<RobEventLogMessageEx>(int.MaxValue, true);
		}

		public void Dispose()
		{
		}

		private async void EventLogUpdated(UInt32 sequenceNumber)
		{
			try
			{
				// Fetches messages up to one before the notified number, then looks for the exact
				// SeqNo; if it isn't in the result, the handler returns without changing anything.
				var newMessages = await connection.EventLog.GetMessages(0, sequenceNumber-1);

				if (newMessages != null && newMessages.Length != 0)
				{
					var msg = newMessages.FirstOrDefault(m => m.SeqNo == sequenceNumber);

					if (msg == null)
						return;

					// The restart check comes first, so a restart message is never added to the
					// list, even when it matches the SafeMove filter.
					if  (IsRestartEvent(msg))
					{
						lastRestartSequenceNumber = msg.SeqNo;
						safeMoveElogMessages.Clear();
					}
					else if(IsSafeMoveEvent(msg))
					{
						await AddMessage(msg);
					}
				}
			}
			catch(Exception ex)
			{
				// Exceptions from the fetch or the text lookup are logged here and do not escape
				// the handler.
				ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
			}
		}

		private bool IsSafeMoveEvent(RobEventLogMessage msg)
		{
			// All four conditions must hold: a message from before the last restart is rejected
			// even if its domain and number match; with lastRestartSequenceNumber at 0, any
			// positive SeqNo passes.
			return msg.Domain == domain && msg.SeqNo > lastRestartSequenceNumber
				&& msg.Number >= startMessageNumber && msg.Number <= endMessageNumber;
		}

		private bool IsRestartEvent(RobEventLogMessage msg)
		{
			// The fixed domain and number, together with the Information type, identify a restart
			// message; the same numbers with another type don't count.
			return msg.Domain == 1 && msg.Number == 45 && msg.Type == RobEventLogMessageType.Information;
		}

		private async Task Initialize()
		{
			try
			{
				// This order is required: IsSafeMoveEvent filters on lastRestartSequenceNumber, so
				// it must be set before the old messages are read.
				lastRestartSequenceNumber = await GetLastRestartSequenceNumber();
				await ReadOldSafeMoveELogMessages();
			}
			catch (Exception ex)
			{
				ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
			}
		}

		private async Task<bool> ReadOldSafeMoveELogMessages()
		{
			// When disconnected, it returns false and leaves the list untouched; Initialize
			// ignores the result.
			if(!connection.IsConnected)
			{
				return false;
			}

			safeMoveElogMessages.Clear();

			var newMessages = await connection.EventLog.GetMessages(0, 0);

			// Sorting ascending by SeqNo, with each add awaited in turn, keeps the list in log
			// order.
			await AddMessages(newMessages.Where(m => IsSafeMoveEvent(m)).OrderBy(m => m.SeqNo));

			return true;
		}

		private async Task AddMessages(IEnumerable<RobEventLogMessage> msgs)
		{
			foreach (var msg in msgs)
            	await AddMessage(msg);
		}

		/// <summary>
		/// Looks up the localized body through the retained ELog texts; on any failure it falls
		/// back to a translated format string filled with SeqNo and Number, so a message is added
		/// either way.
		/// </summary>
		private async Task AddMessage(RobEventLogMessage message)
		{
			string description = string.Empty;
			try
			{
				var texts = await connection.GetRetained().LocalizedTexts.ElogTexts;
				var text = await texts.GetMessageBody(message);
				description = text.Description.ToString();
			}
			catch (Exception)
			{
				description = string.Format(GUI.Translation.TranslatableStrings.Instance.ERROR_Elog_UnableToReadElogMessage_Format,
								message.SeqNo, message.Number);
			}
			safeMoveElogMessages.Add(new RobEventLogMessageEx(message, description));
		}

		private async Task<uint> GetLastRestartSequenceNumber()
		{
			var messages = await connection.EventLog.GetMessages(0, 0);
			// Sorting descending and taking the first restart gives the highest-numbered one; when
			// none exists, 0 is returned, which lets every message pass the restart filter.
			var restart = messages.OrderByDescending(m => m.SeqNo).FirstOrDefault(m => IsRestartEvent(m));
			if (restart != null)
				return restart.SeqNo;
			else
				return 0;
		}

		/// <summary>
		/// Domain and Number are set directly, while Type, SeqNo, TimeStamp and Arguments are set
		/// by invoking their property setters through reflection.
		/// </summary>
		internal RobEventLogMessage CreateSTZDebugMessage(int zone, string tool, int cause, DateTime timestamp)
		{
			RobEventLogMessage msg = new RobEventLogMessage();
			msg.Domain = 2;
			msg.Number = 468;
			typeof(RobEventLogMessage).GetProperty("Type").SetMethod.Invoke(msg, new object[] { 
						RobEventLogMessageType.Warning });
			typeof(RobEventLogMessage).GetProperty("SeqNo").SetMethod.Invoke(msg, new object[] {
						debugMessageSequenceNumber++ });
			typeof(RobEventLogMessage).GetProperty("TimeStamp").SetMethod.Invoke(msg, new object[] {
						timestamp });
			typeof(RobEventLogMessage).GetProperty($"Arguments").SetMethod.Invoke(msg, new object[] { 
						(new string[] { "1", "ROB_1", zone.ToString(), cause.ToString(), tool }) });
			return msg;
		}

		internal RobEventLogMessage CreateSARDebugMessage(int sar, int joint, DateTime timestamp)
		{
			RobEventLogMessage msg = new RobEventLogMessage();
			msg.Domain = 2;
			msg.Number = 469;
			typeof(RobEventLogMessage).GetProperty("Type").SetMethod.Invoke(msg, new object[] {
						RobEventLogMessageType.Warning });
			typeof(RobEventLogMessage).GetProperty("SeqNo").SetMethod.Invoke(msg, new object[] {
						debugMessageSequenceNumber++ });
			typeof(RobEventLogMessage).GetProperty("TimeStamp").SetMethod.Invoke(msg, new object[] {
						timestamp });
			typeof(RobEventLogMessage).GetProperty($"Arguments").SetMethod.Invoke(msg, new object[] {
						(new string[] { "1", "ROB_1", sar.ToString(), joint.ToString() }) });
			return msg;
		}

		internal RobEventLogMessage CreateGeneralDebugMessage(int errorCode, string[] args, DateTime timestamp)
		{
			RobEventLogMessage msg = new RobEventLogMessage();
			msg.Domain = 2;
			msg.Number = errorCode;
			typeof(RobEventLogMessage).GetProperty("Type").SetMethod.Invoke(msg, new object[] {
						RobEventLogMessageType.Warning });
			typeof(RobEventLogMessage).GetProperty("SeqNo").SetMethod.Invoke(msg, new object[] {
						debugMessageSequenceNumber++ });
			typeof(RobEventLogMessage).GetProperty("TimeStamp").SetMethod.Invoke(msg, new object[] {
						timestamp });
			typeof(RobEventLogMessage).GetProperty($"Arguments").SetMethod.Invoke(msg, new object[] {
						args });
			return msg;
		}

		/// <summary>
		/// Adds the given messages directly, bypassing both the restart check and IsSafeMoveEvent.
		/// </summary>
		internal async Task AddDebugMessages(IEnumerable<RobEventLogMessage> logMessages)
		{
			await AddMessages(logMessages);
		}
	}
}
