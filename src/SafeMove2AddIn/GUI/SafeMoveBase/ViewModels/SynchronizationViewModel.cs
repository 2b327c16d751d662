/*
 * Base view model for the synchronization node, which holds one position per joint and a command
 * that fills those positions from the controller's current joint values. ReadCurrentValues maps
 * each joint to its mechanism and to that mechanism's joint index. It reads the mechanism's joint
 * values and converts them to radians or meters before storing them.
 */
using System;
using ABB.Robotics.RobotStudio.UI;
using RobotStudio.API.Internal;
using SafeMoveCommon.Collections;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.UndoRedo;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.Images;
using System.Windows;
using SafeMoveCommon.GUI;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
	internal abstract class SynchronizationViewModel 
		: AxesViewModelBase<SynchronizationJointPositionViewModel>
	{
		#region Properties
		internal NotificationEnumerable<SynchronizationJointPositionViewModel> SynchronizationPositions
		{
			get { return joints; }
		}
		public override int Id
		{
			// Always 0, whatever the node holds.
			get { return 0; }
		}
		public JointSeparator<SynchronizationJointPositionViewModel> SeparatedSynchronizationPositions
		{
			get { return separatedJoints; }
		}
		#endregion

		#region Commands
		public Command ReadCurrentValuesCommand { get; private set; }
		#endregion

		#region Construction/Initialization

		public SynchronizationViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup) 
            : base( mechanicalUnitGroup, mechanicalUnitGroup, true, true,
                QuantityEx.Angle, QuantityEx.Length )
        {
			Text = TranslatableStrings.Instance.CAPTION_TreeNode_Synchronization;
			Tag = this;
			Image = ImageHelper.LoadWPFImage( "Synchronize_16.png" );
			ReadCurrentValuesCommand = new Command( ReadCurrentValues );
		}

		/// <summary>
		/// async void because it runs as a command handler. Failures of GetJointValues are caught
		/// and shown, not propagated.
		/// </summary>
		private async void ReadCurrentValues(object obj)
		{
			// Values are gathered first and applied only after every joint has been read, so an
			// early return leaves all positions unchanged.
			double[] values = new double[joints.Count];
			int i = 0;
			foreach (SynchronizationJointPositionViewModel syncPos in joints)
			{
				MechanismViewModel mechVM = MechanicalUnitGroup.GetMechanism( syncPos.JointId );

				int mechanismJointId = mechVM.GetMechanismJointId( syncPos.JointId );

                // The connection is looked up again for each joint; when it is missing, an error
                // is shown and the read stops.
                if (!MechanicalUnitGroup.Controller.TryGetRobControllerConnection( out RobotStudio.Services.RobApi.RobControllerConnection connection ))
                {
                    MockableMessageBox.ShowError(  TranslatableStrings.Instance.ERROR_CouldNotFindController, TranslatableStrings.Instance.CAPTION_ERROR,
                        System.Windows.MessageBoxButton.OK );
                    return;
                }

                RobotStudio.Services.RobApi.RobTypeJoint channelJoints;
				try
				{
					channelJoints = await connection.Motion.GetJointValues( mechVM.MechanicalUnitName );
				}
				catch (Exception ex)
				{
					ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException( ex );
					MockableMessageBox.ShowError( ex.Message, TranslatableStrings.Instance.CAPTION_ERROR,
						System.Windows.MessageBoxButton.OK );
					return;
				}
				double value = 0;
				// Index 0 reads rax_1, up to index 5 reading rax_6. Any other index leaves value
				// at 0.
				switch (mechanismJointId)
				{
					case 0:
						value = channelJoints.rax_1;
						break;
					case 1:
						value = channelJoints.rax_2;
						break;
					case 2:
						value = channelJoints.rax_3;
						break;
					case 3:
						value = channelJoints.rax_4;
						break;
					case 4:
						value = channelJoints.rax_5;
						break;
					case 5:
						value = channelJoints.rax_6;
						break;
				}

				// Robot view models report every joint as rotating, so a robot reading of 90
				// degrees is stored as about 1.5708 radians. A linear reading of 250 millimeters
				// becomes 0.25 meters.
				if (mechVM.IsRotatingJoint( syncPos.JointId ))
				{
					//Convert degrees value
					value = UnitConverter.ConvertDegreesToRadians( value );
				}
				else
				{
					//Convert value
					value = UnitConverter.ConvertMilliMeterToMeter( value );
				}

				values[i++] = value;
			}
			i = 0;
			foreach (var syncPos in joints)
			{
				syncPos.JointPosition = values[i++];
			}
		}

		protected override SynchronizationJointPositionViewModel CreateJoint( int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled )
		{
			// allowInside and isEnabled are not passed on; each position gets 0 as its third
			// argument, plus the given limits.
			return new SynchronizationJointPositionViewModel( this, jointId, 0, lowerLimit, upperLimit );
		}
		#endregion
	}
}
