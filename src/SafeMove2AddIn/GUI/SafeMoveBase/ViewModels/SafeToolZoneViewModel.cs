using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.UndoRedo;
using SafeMoveCommon;
using SafeMove2AddIn.Images;
using RobotStudio.Services.RobApi;
using System.Windows;
using System.Windows.Controls;
using ValleTia.GUISupport;
using SafeMoveCommon.GUI;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
	/// <summary>
	/// Common base class for both safe tool zone and robot tool, both have the parameter to turn the volume into out-of-bounds and the parameter if the tool robot volume shall be included in checks
	/// </summary>
	internal abstract class SafeToolZoneViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode
	{
		#region Properties
        public ZoneViewModel Zone { get; private set; }

		[RobotStudio.API.Core.UndoableAttribute]
		private bool allowInside;
		public bool AllowInside
		{
			get { return allowInside; }
			set
			{
				// Backup runs before the field is assigned so the undo entry records the previous
				// value. Reversing the order would store the new value instead.
				Backup( TranslatableStrings.Instance.UNDO_Edit_AllowInside );
				allowInside = value;
				OnPropertyChanged( "AllowInside" );
			}
		}

		[RobotStudio.API.Core.UndoableAttribute]
		private bool? includeElbow;
		public bool? IncludeElbow
		{
			get { return includeElbow; }
			set
			{
				// Backup runs before assignment, so undo captures the prior value, including null.
				Backup( TranslatableStrings.Instance.UNDO_Edit_IncludeElbow );
				includeElbow = value;
				OnPropertyChanged( "IncludeElbow" );
			}
		}

		#endregion

		#region Private implementation

        protected SafeToolZoneViewModel( IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, ZoneViewModel zone, bool allowInside, bool? includeRobot )
            : base(undoRedoParent, mechanicalUnitGroup)
        {
			Tag = this;
			Image = ImageHelper.LoadWPFImage( "SafeToolZone.png" );
			// Fields are set directly, so the initial values create no undo entry and raise no
			// change notification.
			this.allowInside = allowInside;
			this.includeElbow = includeRobot;
            this.Zone = zone;
		}
		#endregion

	}
}
