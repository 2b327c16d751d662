/*
 * Keeps a ribbon combo box of reference coordinate systems in step with the freehand-edit view
 * model, and switches the freehand mode on and off. When the view model reports a new set of
 * reference coordinate systems, the combo box is rebuilt with one button per item. When only the
 * global matrix changes, just the selection is re-synced. Dispose detaches both view-model
 * handlers, so it must run before the group is dropped.
 */
using System;
using System.Windows.Forms;
using System.Linq;

using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

using SafeMove2AddIn.GUI.SafeMoveBase;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Graphics.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.Graphics;
using SafeMove2AddIn.Graphics;
using SafeMove2AddIn.Graphics.Commands;
using SafeMove2AddIn.GUI.SafeMove_1._0;

using SafeMoveCommon.Controllers;
using SafeMoveCommon.Geometries;
using SafeMoveCommon.Projects.Safety;

using SafeMoveAlgorithms;

using RobotStudio.API.Compatibility.Colors;

namespace SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups {
	internal class FreehandEditTabGroups : RibbonGroupBase<MechanicalUnitGroupViewModel>, IDisposable {

		CommandBarComboBox cmbFreehandBoxCoordinateSystem;

		void FreehandEditViewModel_CurrentRefCoordSysGlobalMatrixChanged(object sender, EventArgs e) {
			SelectCurrentRefCoordSysInCmbBox();
		}

		void FreehandEditViewModel_CurrentRefCoordSysChanged(object sender, EventArgs e) {
			UpdateRefCoordSysComboBox();
		}

		/// <summary>
		/// Works as a toggle: picking the mode that is already active sets None, so pressing the
		/// same tool twice turns freehand editing off, while any other mode replaces the current
		/// one.
		/// </summary>
		void ToggleFreehandMode(FreehandMode freehandMode) {
			if(FreehandEditViewModel.FreehandMode == freehandMode) {
				FreehandEditViewModel.FreehandMode = FreehandMode.None;
			} else {
				FreehandEditViewModel.FreehandMode = freehandMode;
			}
		}

		void UpdateRefCoordSysComboBox() {
			cmbFreehandBoxCoordinateSystem.Items.Clear();

			if(FreehandEditViewModel.CurrentRefCoordSys != null) {
				foreach(var refCoordSys in FreehandEditViewModel.CurrentRefCoordSys.Items) {
					// The coordinate system object is kept in Tag so the selection can later be
					// matched by reference, and the button id is made unique by appending the
					// item's text.
					var btn = new CommandBarButton("btnVisualSafeMove_ModifyTool_Freehand_cmbBoxButton" + refCoordSys.Text, refCoordSys.Text) { DefaultEnabled = true };
					btn.Tag = refCoordSys;
					var item = new CommandBarComboBoxItem(btn);
					cmbFreehandBoxCoordinateSystem.Items.Add(item);
				}

				// Runs after the rebuild so the new list shows the view model's current item.
				SelectCurrentRefCoordSysInCmbBox();
			}
		}

		void SelectCurrentRefCoordSysInCmbBox() {
			if(FreehandEditViewModel.CurrentRefCoordSys != null) {
				// Compares each item's Tag with Current using ==; if nothing matches,
				// FirstOrDefault gives null and the selection is cleared.
				cmbFreehandBoxCoordinateSystem.SelectedItem = cmbFreehandBoxCoordinateSystem.Items.FirstOrDefault(i => i.Tag == FreehandEditViewModel.CurrentRefCoordSys.Current);
			}
		}
		

		public void Dispose() {
			FreehandEditViewModel.CurrentRefCoordSysChanged -= this.FreehandEditViewModel_CurrentRefCoordSysChanged;
			FreehandEditViewModel.CurrentRefCoordSysGlobalMatrixChanged -= this.FreehandEditViewModel_CurrentRefCoordSysGlobalMatrixChanged;
		}
	}
}
