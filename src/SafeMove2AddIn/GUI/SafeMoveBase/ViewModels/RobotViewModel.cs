/*
 * Serves as the shared view model for a robot mechanism in the SafeMove tree: it reads the robot's
 * controller configuration and exposes it for editing. ReadCFGValues pulls joint limits, serial
 * number parts, the elbow joint id, the elbow offset, the coordinating unit and the base frame
 * from the MOC and ARM_CHECK_POINT data. Initialize then builds ElbowOffset from the offset read
 * there, so ReadCFGValues has to run first for that value to be used. Read failures are collected
 * in the errors or warnings collections, and any change to those switches the tree icon.
 * WriteElbowOffsetToCFG sends the edited offset back to the controller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.ELog;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMove2AddIn.GUI.ViewModels.Math;
using SafeMove2AddIn.Images;
using SafeMoveCommon;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.GUI;
using System.Collections.Generic;
using SafeMoveCommon.UndoRedo;
using RobotStudio.Services.RobApi;
using System.Windows.Media;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
	internal abstract class RobotViewModel : MechanismViewModel, IVisualGeometryViewModel
	{
		#region Properties
		public MatrixViewModel BaseFrame { get; private set; }

		public string RobotSerialNumberHighPart { get; private set; }

		public string RobotSerialNumberLowPart { get; private set; }

		public int NumberOfAxes { get; private set; }

		public string MovedBy { get; private set; }

		[RobotStudio.API.Core.Undoable]
		private double startSpeedOffset;
		/// <summary>
		/// The setter takes an undo backup before the field changes, so undo restores the previous
		/// offset.
		/// </summary>
		public double StartSpeedOffset
		{
			get { return startSpeedOffset; }
			set
			{
				Backup( TranslatableStrings.Instance.UNDO_SafeBrakeRampStartSpeedOffset );
				// Values outside 0 to 1.0 are limited to those bounds, so 1.5 is stored as 1.0 and
				// -0.2 as 0.
				startSpeedOffset = SafeMoveCommon.Utilities.LimitValue( 0, 1.0, value );
				OnPropertyChanged( "StartSpeedOffset" );
			}
		}

		/// <summary>
		/// The IsGeometryVisible property.
		/// </summary>
		public virtual bool IsGeometryVisible
		{
			// The getter derives visibility from the children instead of storing a flag. The
			// setter passes the value down to the children and then raises the change so parent
			// nodes can follow.
			get { return this.IsAnyChildGeometryVisible(); }
			set
			{
				this.SetChildGeometryVisible( value );
				RaiseGeometryVisibilityChanged();
			}
		}

		/// <summary>
		/// The IsLabelVisible property.
		/// </summary>
		public virtual bool IsLabelVisible
		{
			get { return this.IsAnyChildLabelVisible(); }
			set
			{
				this.SetChildLabelVisible( value );
				RaiseLabelVisibilityChanged();
			}
		}

		/// <summary>
		/// When this event is fired, the visible state of the geometry has changed.  This should be propagated up through parents.
		/// </summary>
		public event EventHandler GeometryVisibilityChanged = delegate { };
		/// <summary>
		/// When this event is fired, the visible state of the label has changed.  This should be propagated up through parents.
		/// </summary>
		public event EventHandler LabelVisibilityChanged = delegate { };

		/// <summary>
		/// Raise again if the underlying property is changed by something else.
		/// </summary>
		public void RaiseGeometryVisibilityChanged()
		{
			OnPropertyChanged( "IsGeometryVisible" );
			// Needs no null check because both events start with an empty delegate subscribed.
			this.GeometryVisibilityChanged( this, EventArgs.Empty );
		}

		/// <summary>
		/// Raise again if the underlying property is changed by something else.
		/// </summary>
		public void RaiseLabelVisibilityChanged()
		{
			OnPropertyChanged( "IsLabelVisible" );
			this.LabelVisibilityChanged( this, EventArgs.Empty );
		}

		public PointGeometryViewModel ElbowOffset { get; protected set; }
		#endregion

		#region Commands
		public Command WriteElbowOffsetToCFGCommand { get; private set; }
		#endregion

		#region Construction/Initialization
		protected RobotViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, string name, string mechanicalUnitName)
            : base( mechanicalUnitGroup, name, mechanicalUnitName)
        {
			// The three icons are static and shared by all robot view models, so only the first
			// instance loads them. imageNormal is assigned last, so its null check covers all
			// three.
			if (imageNormal == null)
			{
				imageError = ImageHelper.LoadWPFImage( "Robot_16.png", ValleTia.GUISupport.TreeImageOverlay.CancelIcon );
				imageWarning = ImageHelper.LoadWPFImage( "Robot_16.png", ValleTia.GUISupport.TreeImageOverlay.InformationIcon );
				imageNormal = ImageHelper.LoadWPFImage( "Robot_16.png" );
			}
			// Starts with the normal icon; OnInfoMessagesUpdated replaces it when errors or
			// warnings appear.
			Image = RobotViewModel.imageNormal;

			Tag = this;
            Text = Name;
			this.AttachChildrenVisualGeometryListeners();

			WriteElbowOffsetToCFGCommand = new Command(async o => await WriteElbowOffsetToCFG());

			// Goes through the setter, so the default is limited, backed up and announced like any
			// edit.
			StartSpeedOffset = 0.1;

			// Any change to either message collection recomputes the icon.
			errors.PropertyChanged += ( o, a ) => OnInfoMessagesUpdated();
			warnings.PropertyChanged += ( o, a ) => OnInfoMessagesUpdated();

		}

		/// <summary>
		/// Every robot joint counts as rotating, whatever jointId is. SynchronizationViewModel
		/// relies on this to convert read values from degrees to radians.
		/// </summary>
		public override bool IsRotatingJoint( int jointId )
		{
			return true;
		}

		protected int elbowJointId;

		/// <summary>
		/// Holds the offset read by ReadCFGValues until Initialize wraps it in ElbowOffset. If
		/// Initialize runs first, it is still the default zero vector.
		/// </summary>
		private ABB.Robotics.Math.Vector3 tempElbowOffset;
		public virtual void Initialize()
		{
			ElbowOffset = new PointGeometryViewModel( this,
				MechanicalUnitGroup,
				new ElbowJointAttachmentInfo( this.MechanicalUnitGroup.Robot ),
				tempElbowOffset,
				TranslatableStrings.Instance.CAPTION_ElbowOffset );
		}

		private static ImageSource imageNormal;
		private static ImageSource imageWarning;
		private static ImageSource imageError;
		#endregion

		#region CFG handling
		public int ElbowJointId
		{
			get { return elbowJointId; }
		}

		public override string CFGType
		{
			get { return "Robot"; }
		}

		public override RobMechUnitType MechanismType
		{
			get { return RobMechUnitType.Robot; }
		}
		
		protected override async Task ReadCFGValues( RobControllerConnection connection )
		{
			// Undo recording is suspended so that values read from the controller are not recorded
			// as user edits.
			using (new SuspendUndoRedoGuard(this))
			{
                await base.ReadCFGValues(connection);


				// The limits are rebuilt on every read so that repeated reads do not duplicate
				// entries. NumberOfAxes is the count of joint names returned.
				jointLimits.Clear();
				IEnumerable<string> joints = await connection.Configuration.GetJointNames( Name, true );
				NumberOfAxes = joints.Count();
				foreach (var joint in joints)
				{
					var result = await connection.Configuration.GetJointLimit( joint );
					jointLimits.Add( MechanicalUnitGroup.ConfigurationFactory.CreateJointLimit( result.Item1, result.Item2, result.Item3 ) );
				}
				jointLimits.OrderBy( j => j.JointId );

				RobotSerialNumberLowPart = await errors.TryGetAttributeValueWithErrorHandling( connection, "MOC", "ROBOT_SERIAL_NUMBER", Name, "robot_serial_number_low_part", String.Empty, TranslatableStrings.Instance.Text_CFGParameter_RobotSerialNumberLowPart );
				RobotSerialNumberHighPart = await errors.TryGetAttributeValueWithErrorHandling( connection, "MOC", "ROBOT_SERIAL_NUMBER", Name, "robot_serial_number_high_part", String.Empty, TranslatableStrings.Instance.Text_CFGParameter_RobotSerialNumberHighPart );

				// use_joint_2 of the MOC ROBOT entry names the elbow joint; it is null when
				// absent.
				string robotJoint3Name = await errors.TryGetAttributeValueWithErrorHandling( connection, "MOC", "ROBOT", Name, "use_joint_2", (string)null, TranslatableStrings.Instance.Text_CFGParameter_ElbowJointId );
				// With no named joint, the elbow defaults to joint 3. Otherwise that joint's
				// logical_axis is read, with 3 as the fallback again. A missing use_joint_2 thus
				// gives elbowJointId 3.
				if (String.IsNullOrEmpty( robotJoint3Name ))
				{
					elbowJointId = 3;
				}
				else
				{
					elbowJointId = await errors.TryGetAttributeValueWithErrorHandling( connection, "MOC", "JOINT", robotJoint3Name, "logical_axis", 3, TranslatableStrings.Instance.Text_CFGParameter_ElbowJointId );
				}

				// This read reports through warnings rather than errors, so a missing check point
				// only shows the warning icon and leaves the offset at a zero vector.
				tempElbowOffset = await warnings.ReadCFGWithErrorHandling(
					() => connection.Configuration.GetVector3( "ARM_CHECK_POINT", robotJoint3Name, "position_" ),
					default( Vector3 ),
					TranslatableStrings.Instance.Text_CFGParameter_ElbowOffset );

				MovedBy = await errors.TryGetAttributeValueWithErrorHandling( connection, "MOC", "ROBOT", Name, "base_frame_coordinated", (string)null, TranslatableStrings.Instance.Text_CFGParameter_BaseFrameCoordinated );

				// A failed base frame read records an error and falls back to the identity matrix.
				Matrix4 base_frame = await errors.ReadCFGWithErrorHandling( () => connection.Configuration.GetMatrix4( "ROBOT", Name ), Matrix4.Identity, TranslatableStrings.Instance.Text_CFGParameter_Baseframe );
				BaseFrame = new MatrixViewModel( this, base_frame, MechanicalUnitGroup.TaskFrameRefCoordSys, new SafeMoveRefCoordSysEx( MechanicalUnitGroup ), null, true );
			}
		}
		#endregion

		#region Private implementation
		private void OnInfoMessagesUpdated()
		{
			// Errors take precedence: when both errors and warnings exist, the error icon is
			// shown.
			if (errors.Any)
			{
				Image = imageError;
			}
			else if (warnings.Any)
			{
				Image = imageWarning;
			}
			else
			{
				Image = imageNormal;
			}
		}

		private async Task WriteElbowOffsetToCFG()
		{
			// Without a connection for the controller's system id, nothing is written and an error
			// box is shown.
			if (SafetyControllerManager.Instance.TryGetRobControllerConnection( MechanicalUnitGroup.Controller.SystemId, out RobControllerConnection connection ))
			{
				try
				{
					// The elbow joint name is looked up again at write time instead of reusing the
					// name read in ReadCFGValues.
					var robotJoint3Name = await connection.Configuration.TryGetAttributeValue<string>( "MOC", "ROBOT", Name, "use_joint_2", null );
					await connection.Configuration.SetVector3( "ARM_CHECK_POINT", robotJoint3Name, "position_", ElbowOffset.Position.Vector3 );
					MockableMessageBox.Show( TranslatableStrings.Instance.INFO_ControllerRestartRequired, TranslatableStrings.Instance.CAPTION_INFO,
						System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk );
				}
				catch (Exception ex)
				{
					// Any failure in the lookup or the write is logged and shown with its message;
					// nothing is rethrown.
					ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException( ex );
					MockableMessageBox.Show( ex.Message, TranslatableStrings.Instance.CAPTION_ERROR,
					System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error );
				}
			}
			else
			{
				MockableMessageBox.Show( TranslatableStrings.Instance.ERROR_CouldNotFindController, TranslatableStrings.Instance.CAPTION_ERROR,
					System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error );
			}
		}
		#endregion
	}
}
