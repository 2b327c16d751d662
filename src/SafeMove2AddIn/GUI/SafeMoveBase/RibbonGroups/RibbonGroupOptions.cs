/*
 * Adds an Options ribbon group with one checkbox that turns labels on or off for all safety
 * geometries through the static SafetyGeometryBase.IsLabelsEnabled flag.
 */
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Presentation;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.SafetyDigitalSignals;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Media3D;
using SafeMove2AddIn.Images;
namespace SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups {
	class RibbonGroupOptions {
		public RibbonGroupOptions(RibbonTab ribbonTab) {			
			RibbonGroup ribbonGroupOptions = new RibbonGroup("SafeMoveSafetyOptions", TranslatableStrings.Instance.CAPTION_RibbonGroup_Options);
			ribbonGroupOptions.LargeImage = ImageHelper.LoadImage("AddtionalAxis_32.png");
			ribbonGroupOptions.Image = ImageHelper.LoadImage("AddtionalAxis_16.png");

			CommandBarButton btnShowLabels = new CommandBarButton("btnSafeMoveShowLabels", TranslatableStrings.Instance.CAPTION_Ribbon_ShowLabels);
			btnShowLabels.DefaultEnabled = true;
			btnShowLabels.DefaultChecked = false;
			btnShowLabels.DisplayAsCheckBox = true;
			btnShowLabels.UpdateCommandUI += this.btnShowLabels_UpdateCommandUI;
			btnShowLabels.ExecuteCommand += this.btnShowLabels_ExecuteCommand;
			ribbonGroupOptions.Controls.Add(btnShowLabels);
			// Shown as a small button, and moved to the overflow area when the ribbon is narrow.
			ribbonGroupOptions.SetControlLayout(btnShowLabels, new RibbonControlLayout[] { RibbonControlLayout.Small, RibbonControlLayout.Overflow});

			ribbonTab.Groups.Add(ribbonGroupOptions);
		}
		
		/// <summary>
		/// Each click flips the shared flag, so the change applies to every geometry at once.
		/// </summary>
		void btnShowLabels_ExecuteCommand(object sender, ExecuteCommandEventArgs e) {
			SafetyGeometryBase.IsLabelsEnabled = !SafetyGeometryBase.IsLabelsEnabled;
		}

		void btnShowLabels_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e) {
			e.Enabled = true;
			// The check state is read from the flag on every UI update, so changes made elsewhere
			// are shown too.
			e.Checked = SafetyGeometryBase.IsLabelsEnabled;
		}
	}
}
