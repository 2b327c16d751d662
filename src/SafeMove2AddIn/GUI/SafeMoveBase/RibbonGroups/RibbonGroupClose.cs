/*
 * Adds a Close group with one always-enabled button to a given ribbon tab and reports clicks
 * through CloseClicked instead of acting on them. The group id is the tab id plus "_Close", and
 * safetyControllerType is only stored here.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.SafeMove_1._0;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.Images;
using SafeMoveCommon.Controllers;
using System;

namespace SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups {
	internal class RibbonGroupClose<TMechanicalUnitGroup> : RibbonGroupBase<TMechanicalUnitGroup> where TMechanicalUnitGroup : MechanicalUnitGroupViewModel {

		/// <summary>
		/// Starts with an empty delegate so it can be raised without a null check when nobody has
		/// subscribed.
		/// </summary>
		public event EventHandler CloseClicked = delegate { };
		Type safetyControllerType;

		public RibbonGroupClose(RibbonTab ribbonTab, Type safetyControllerType) : base() {
			this.safetyControllerType = safetyControllerType;
			var ribbonGroup = new RibbonGroup(ribbonTab.Id + "_Close", TranslatableStrings.Instance.CAPTION_RibbonGroup_Close) { LargeImage = ImageHelper.LoadImage("CloseGraphics.Large.png") };

			var btnClose = new CommandBarButton("btnSafeMoveClose", TranslatableStrings.Instance.CAPTION_Ribbon_CloseSafeMove) { DefaultEnabled = true, LargeImage = ImageHelper.LoadImage("CloseGraphics.Large.png") };

			// Forces the button on at every UI refresh, whatever the framework would otherwise
			// decide.
			btnClose.UpdateCommandUI += delegate (object o, UpdateCommandUIEventArgs a) {
				a.Enabled = true;
			};

			btnClose.ExecuteCommand += delegate (object o, ExecuteCommandEventArgs a) {
				CloseClicked(this, EventArgs.Empty);
			};

			ribbonGroup.Controls.Add(btnClose);
			ribbonTab.Groups.Add(ribbonGroup);
		}
	}
}
