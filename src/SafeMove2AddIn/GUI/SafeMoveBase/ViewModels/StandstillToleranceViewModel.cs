/*
 * Base view model for a standstill tolerance node whose joint tolerances use angle and length
 * quantities. Derived classes react to Id changes through the ChangeId and UpdateText hooks.
 */
using ABB.Robotics.RobotStudio.UI;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMove2AddIn.Images;
using System.Windows;


namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
	internal abstract class StandstillToleranceViewModel : AxesViewModelBase<JointToleranceViewModel>
	{
		protected virtual void UpdateText() { }

		protected virtual void ChangeId(int i, int value){}

		int id;
		public override int Id
		{
			get
			{
				return id;
			}
			set
			{
				// ChangeId gets the old id and the new value before the field changes; UpdateText
				// runs afterwards with the new id stored.
				ChangeId(id, value);
				id = value;
				UpdateText();
			}
		}

		#region Properties
		public NotificationEnumerable<JointToleranceViewModel> JointTolerances
		{
			get { return joints; }
		}
		public JointSeparator<JointToleranceViewModel> SeparatedJointTolerances
		{
			get { return separatedJoints; }
		}
		#endregion

		public StandstillToleranceViewModel( SafeMoveCommon.UndoRedo.IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, int id )
			: base( undoRedoParent, mechanicalUnitGroup, true, true, QuantityEx.Angle, QuantityEx.Length )
		{
			// The field is set directly, so neither hook runs during construction.
			this.id = id;
			Image = ImageHelper.LoadWPFImage( "Standstill.png" );
			Tag = this;
		}
	}
}
