/*
 * Keeps a list of violations in step with the provider's SafeMove event log messages. Subclasses
 * turn each message into violations through ParseMessage, and a removed message drops the
 * violation with the same sequence number. The constructor hooks the provider's Added and Removed
 * events and then parses the messages already present, so old and new messages take the same path.
 * Dispose unhooks both handlers.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMoveCommon.Collections;
using SafeMoveCommon.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SafeMove2AddIn.ELog
{
	abstract class ElogParser : IDisposable
	{
		protected ElogProvider elogProvider;
		protected SafetyControllerConfigurationViewModel controller;

		protected NotificationList<ViolationBase> violations;
		public NotificationEnumerable<ViolationBase> Violations => violations;

		public event EventHandler ActiveViolationChanged = delegate { };

		public ElogParser(ElogProvider elogProvider, SafetyControllerConfigurationViewModel controller)
		{
			this.elogProvider = elogProvider;
			this.controller = controller;

			violations = new SafeMoveCommon.Collections.NotificationList<ViolationBase>(int.MaxValue, true);

			elogProvider.SafeMoveELogMessages.Added += SafeMoveELogMessages_Added;
			elogProvider.SafeMoveELogMessages.Removed += SafeMoveELogMessages_Removed;

			// ParseMessage runs here before the derived constructor's body, so overrides must not
			// rely on state set there.
			ParseMessages(elogProvider.SafeMoveELogMessages);
		}

		public void Dispose()
		{
			elogProvider.SafeMoveELogMessages.Added -= SafeMoveELogMessages_Added;
			elogProvider.SafeMoveELogMessages.Removed -= SafeMoveELogMessages_Removed;
		}

		/// <summary>
		/// Each removed message removes at most one violation, the first one carrying its sequence
		/// number.
		/// </summary>
		private void SafeMoveELogMessages_Removed(object sender, ListEventArgs<RobEventLogMessageEx> e)
		{
			foreach (var item in e.Items)
			{
				RemoveMessage(item);
			}
		}

		protected abstract void ParseMessage(RobEventLogMessageEx message);

		private void RemoveMessage(RobEventLogMessageEx message)
		{
			RemoveViolation(violations, message.OriginalMessage.SeqNo);
		}

		/// <summary>
		/// Returns false when no violation matches, without touching the list; with two violations
		/// numbered 7, removing 7 leaves the second one in place.
		/// </summary>
		private bool RemoveViolation<T>(IList<T> list, uint sequenceNumber) where T : ViolationBase
		{
			T violation = list.FirstOrDefault(i => i.MessageSequenceNumber == sequenceNumber);
			return (violation != null) && list.Remove(violation);
		}

		private void SafeMoveELogMessages_Added(object sender, ListEventArgs<RobEventLogMessageEx> e)
		{
			ParseMessages(e.Items);
		}

		private void ParseMessages(IEnumerable<RobEventLogMessageEx> messages)
		{
			foreach (var item in messages)
			{
				ParseMessage(item);
			}
		}
	}

	/// <summary>
	/// Extends the RobEventLogMessage class by adding the description string.
	/// </summary>
	class RobEventLogMessageEx
	{
		public RobEventLogMessageEx(RobotStudio.Services.RobApi.RobEventLogMessage message, string description)
		{
			OriginalMessage = message;
			Description = description;
		}
		
		public string Description { get; private set; }
		public RobotStudio.Services.RobApi.RobEventLogMessage OriginalMessage { get; private set; }
	}
}
