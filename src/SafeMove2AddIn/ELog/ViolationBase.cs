/*
 * Abstract base for a logged violation. It holds the message sequence number, drive module, system
 * name and ID, mechanical unit, timestamp and description, all set once through the protected
 * constructor. It also gives subclasses a tool-ID parser and a fixed-visibility geometry
 * view-model implementation.
 */
using SafeMove2AddIn.GUI.ViewModels;
using System;

namespace SafeMove2AddIn.ELog
{
	abstract class ViolationBase : IVisualGeometryViewModel
	{
		public uint MessageSequenceNumber { get; private set; }

		public int DriveModuleId { get; private set; }

		public string SystemName { get; private set; }

		public Guid SystemId { get; private set; }

		public string MechanicalUnitName { get; private set; }

		public DateTime Timestamp { get; private set; }

		public string Description { get; private set; }

		protected ViolationBase(uint messageSequenceNumber, int driveModuleId, 
			string mechanicalUnitName, string systemName, 
			Guid systemId, DateTime timestamp, string description)
		{
			MessageSequenceNumber = messageSequenceNumber;
			DriveModuleId = driveModuleId;
			MechanicalUnitName = mechanicalUnitName;
			SystemName = systemName;
			SystemId = systemId;
			Timestamp = timestamp;
			Description = description;
		}

		/// <summary>
		/// Maps two-character binary strings to 0–3; for example, "10" gives 2. Any other input,
		/// including null, leaves -1 and returns false.
		/// </summary>
		protected static bool TryParseToolId(string s, out int toolId)
		{	
			toolId = -1;
			if (s == "00")
			{
				toolId = 0;
			}
			else if (s == "01")
			{
				toolId = 1;
			}
			else if (s == "10")
			{
				toolId = 2;
			}
			else if (s == "11")
			{
				toolId = 3;
			}
			return toolId >= 0;
		}
		#region IVisualGeometryViewModel implementation
		/// <summary>
		/// Geometry is always visible and labels never are; the setters discard values, and the
		/// Raise methods do nothing, so this class never fires either event.
		/// </summary>
		public bool IsGeometryVisible
		{
			get { return true; }
			set { }
		}

		public event EventHandler GeometryVisibilityChanged = delegate { };

		public bool IsLabelVisible
		{
			get { return false; }
			set { }
		}

		public event EventHandler LabelVisibilityChanged = delegate { };

		public void RaiseGeometryVisibilityChanged()
		{
		}

		public void RaiseLabelVisibilityChanged()
		{
		}
		#endregion
	}
}
