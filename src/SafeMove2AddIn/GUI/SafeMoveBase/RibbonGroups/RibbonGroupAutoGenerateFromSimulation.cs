/*
 * Records a simulation for the selected mechanical unit group and uses the recording to fill in
 * safety settings. Pressing the record button disposes any earlier recorder and creates a new
 * SimulationRecorder; its completion event clears the recording flag and refreshes the ribbon.
 * Subclasses add their own buttons through AddRibbonButtons and gate them on
 * HasRecordedDataForActiveRobot. After a recording completes, they call the Fill and Setup
 * helpers, which read the recorder's joint ranges, flange path and tool list.
 */
using ABB.Robotics.Controllers.MotionDomain;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;
using SafeMove2AddIn.RobotWare;
using SafeMove2AddIn.Recording;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.Images;
using SafeMoveCommon.Data;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.FilterViewModels;

namespace SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups {
	/// <summary>
	/// Group in ribbon containing all RibbonButtons relating to auto generation
	/// </summary>
	abstract class RibbonGroupAutoGenerateFromSimulation<TMechanicalUnitGroup> : RibbonGroupBase<TMechanicalUnitGroup>
		where TMechanicalUnitGroup : MechanicalUnitGroupViewModel {
		/// <summary>
		/// True from the record button press until the recorder raises DataRecordingComplete; while
		/// true, the record button stays disabled.
		/// </summary>
		private bool isRecording = false;
		/// <summary>
		/// The current recorder, or null when nothing has been recorded; UpdateRecorder replaces it
		/// and disposes the old one.
		/// </summary>
		protected SimulationRecorder recorder = null;
		
		/// <summary>
		/// Requires a finished recording, not only a running one, so buttons that use this stay
		/// disabled during recording.
		/// </summary>
		public bool HasRecordedData => this.recorder != null && this.recorder.IsRecordingComplete;

		/// <summary>
		/// Constructor that initializes all RibbonButtons
		/// </summary>
		protected RibbonGroupAutoGenerateFromSimulation(RibbonTab ribbonTab) {
			RibbonGroup ribbonGroupAutoGen = new RibbonGroup("SafeMoveAutoGenerateFromSimulationGroup", TranslatableStrings.Instance.CAPTION_RibbonGroup_AutoGenerateFromSimulation);			
			ribbonGroupAutoGen.Image = ImageHelper.LoadImage("FileCaptureSimulation.Large.png");

			// btnStartRecording
			var btnStartRecording = new CommandBarButton("SafeMoveAutoGenerateStartRecording", TranslatableStrings.Instance.CAPTION_Ribbon_RecordSimulation);
			btnStartRecording.DefaultEnabled = true;
			btnStartRecording.Image = ImageHelper.LoadImage("FileCaptureSimulation.Large.png");
			btnStartRecording.UpdateCommandUI += (o, a) => {
				// Recording needs a feature level other than None, no recording in progress and a
				// selected group, because the recorder is built for that group.
				a.Enabled = AppConfiguration.FeatureLevel != FeatureLevel.None && this.isRecording == false && MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup != null;
			};

			btnStartRecording.ExecuteCommand += (o, a) => {
				this.isRecording = true;
				UpdateRecorder();
			};
			
			ribbonGroupAutoGen.Controls.Add(btnStartRecording);

			var separator = new CommandBarSeparator();
			ribbonGroupAutoGen.Controls.Add(separator);

			// Subclass buttons go after the separator, so the record button always comes first in
			// the group.
			this.AddRibbonButtons(ribbonGroupAutoGen);

			ribbonTab.Groups.Add(ribbonGroupAutoGen);
			
			// Runs last, after the subclass buttons are added, so the first UI update sees the
			// complete group.
			this.UpdateRibbon();
		}

		protected virtual void AutoGenZoneToolButton_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e) {
			e.Enabled = HasRecordedDataForActiveRobot();
		}

		protected void HasRecordedDataForActiveRobot_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e) {
			e.Enabled = HasRecordedDataForActiveRobot();
		}

		protected bool HasRecordedDataForActiveRobot() {
			// A recording only counts while its group is still the selected one (compared with
			// ==); selecting another group disables the dependent buttons until a new recording is
			// made.
			return this.HasRecordedData && this.recorder.MechanicalUnitGroup == MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;
		}

		/// <summary>
		/// Returns true as soon as a recorder exists whose group is of type TMechanicalUnitGroup,
		/// even if the recording has not completed.
		/// </summary>
		protected bool TryGetRecordedMechanicalUnitGroup(out TMechanicalUnitGroup mechanicalUnitGroup) {
			mechanicalUnitGroup = null;

			if(this.recorder != null && this.recorder.MechanicalUnitGroup is TMechanicalUnitGroup) {
				mechanicalUnitGroup = this.recorder.MechanicalUnitGroup as TMechanicalUnitGroup;
			}

			return mechanicalUnitGroup != null;
		}

		/// <summary>
		/// Rebuilds each child popup whose Tag is an IQuickCreateToolZoneInfo into one button per
		/// tool of the recorded group; with no recorder it leaves the popups untouched.
		/// </summary>
		protected void SetupZoneToolPopupButton(CommandBarPopup parentButton, Action<IQuickCreateToolZoneInfo> executeCommandAction) {
			TMechanicalUnitGroup recordedMechanicalUnitGroup;

			if(TryGetRecordedMechanicalUnitGroup(out recordedMechanicalUnitGroup)) {
				foreach(var popup in parentButton.Controls.Where(c => c is CommandBarPopup && (c.Tag is IQuickCreateToolZoneInfo))) {
					popup.Controls.Clear();

					foreach(var tool in recordedMechanicalUnitGroup.Tools.Items) {
						// Each button gets its own clone, so setting Tool does not change the
						// template in the popup's Tag or the other buttons.
						var autoGenZoneInfoClone = (popup.Tag as IQuickCreateToolZoneInfo).Clone();
						autoGenZoneInfoClone.Tool = tool;

						// The id joins the popup id and the tool id; for example, popup "Zones"
						// and tool 3 give "Zones_Tool3".
						var autoGenZoneItemButton = new CommandBarButton(popup.Id + "_Tool" + tool.Id, tool.Text);
						autoGenZoneItemButton.DefaultEnabled = true;
						autoGenZoneItemButton.UpdateCommandUI += this.AutoGenZoneToolButton_UpdateCommandUI;
						autoGenZoneItemButton.ExecuteCommand += (o, a) => {
							// Reads the info from the clicked button's Tag when the click happens,
							// not from a captured variable.
							executeCommandAction((o as CommandBarButton).Tag as IQuickCreateToolZoneInfo);
						};
						autoGenZoneItemButton.Tag = autoGenZoneInfoClone;
						popup.Controls.Add(autoGenZoneItemButton);
					}
				}
			}
		}

		/// <summary>
		/// Uses the recorder without a null check, so call it only when HasRecordedData is true;
		/// every joint range is enabled and set to the recorded lower and upper values.
		/// </summary>
		protected void FillAxisRangeFromRecording(AxesRangeViewModel axesRange) {
			foreach(JointRangeViewModel axisRange in axesRange.JointRanges) {
				JointValueRange jointValueRange = this.recorder.GetValueRange(axisRange.JointId);
				axisRange.LowerLimit = jointValueRange.Lower;
				axisRange.UpperLimit = jointValueRange.Upper;
				axisRange.IsEnabled = true;
			}
		}

		/// <summary>
		/// First pass: sums the tool's X and Z axes over every recorded flange pose to get a mean
		/// direction for each axis. Second pass: takes the widest angle from that mean as the
		/// tolerance. For example, X axes (1,0,0) and (0,1,0) give the mean (0.707,0.707,0) and a
		/// tolerance of acos(0.707) ≈ 0.785 rad.
		/// </summary>
		protected void FillToolOrientationFromRecording(ToolOrientationViewModel toolOrientation, ToolViewModel tool) {
			// Builds the tool frame from its orientation only, because translation does not affect
			// axis directions.
			Matrix4 toolMatrix = new Matrix4(new Vector3(), tool.Orientation.Quaternion);

			Vector3 toolAggregatedAxisX = new Vector3();
			Vector3 toolAggregatedAxisZ = new Vector3();

			foreach(Matrix4 flangeMatrix in this.recorder.RobotRecorder.RobotPath.FlangePath) {
				Matrix4 toolFlange = flangeMatrix.Multiply(toolMatrix);
				Vector3 toolAxisX = new Vector3(toolFlange.x.x, toolFlange.x.y, toolFlange.x.z);
				Vector3 toolAxisZ = new Vector3(toolFlange.z.x, toolFlange.z.y, toolFlange.z.z);

				toolAggregatedAxisX = toolAggregatedAxisX.Add(toolAxisX);
				toolAggregatedAxisZ = toolAggregatedAxisZ.Add(toolAxisZ);
			}

			// The axes must be unit length so that the dot products below are cosines of the
			// angles.
			toolAggregatedAxisX.Normalize();
			toolAggregatedAxisZ.Normalize();

			double maxDegreesDiffX = double.MinValue;
			double maxDegreesDiffZ = double.MinValue;

			foreach(Matrix4 flangeMatrix in this.recorder.RobotRecorder.RobotPath.FlangePath) {
				Matrix4 toolFlange = flangeMatrix.Multiply(toolMatrix);
				Vector3 toolAxisX = new Vector3(toolFlange.x.x, toolFlange.x.y, toolFlange.x.z);
				Vector3 toolAxisZ = new Vector3(toolFlange.z.x, toolFlange.z.y, toolFlange.z.z);

				double cosAngleBetweenX =  toolAggregatedAxisX.Dot(toolAxisX);
				double sinAngleBetweenZ = toolAggregatedAxisZ.Dot(toolAxisZ);

				// Clamping at 1 stops rounding error above 1 from making Math.Acos return NaN; the
				// result is in radians.
				double angleBetweenX = Math.Acos(Math.Min(1, cosAngleBetweenX));
				double angleBetweenZ = Math.Acos(Math.Min(1, sinAngleBetweenZ));
				maxDegreesDiffX = maxDegreesDiffX < angleBetweenX ? angleBetweenX : maxDegreesDiffX;
				maxDegreesDiffZ = maxDegreesDiffZ < angleBetweenZ ? angleBetweenZ : maxDegreesDiffZ;
			}
			
			toolOrientation.VectorToleranceX.Vector = toolAggregatedAxisX;
			toolOrientation.VectorToleranceX.Tolerance = maxDegreesDiffX;

			toolOrientation.VectorToleranceZ.Vector = toolAggregatedAxisZ;
			toolOrientation.VectorToleranceZ.Tolerance = maxDegreesDiffZ;
		}

		private void StopRecording() {
			this.isRecording = false;

			if(recorder != null) {
				this.recorder.StopRecording();
			}
		}

		/// <summary>
		/// Always clears first, so a recording never belongs to a group other than the one selected
		/// when recording began.
		/// </summary>
		private void UpdateRecorder() {
			this.ClearRecordedData();

			var mechanicalUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;

			if(mechanicalUnitGroup != null) {
				this.recorder = new SimulationRecorder(mechanicalUnitGroup, 0);
				// Completion is reported through this event, so isRecording is reset here and the
				// ribbon is refreshed to enable the buttons that need data.
				this.recorder.DataRecordingComplete += (o, a) => {
					this.isRecording = false;
					this.UpdateRibbon();
				};
			}
		}

		/// <summary>
		/// Disposes the recorder before dropping the reference.
		/// </summary>
		private void ClearRecordedData() {
			if(this.recorder != null) {
				this.recorder.Dispose();
				this.recorder = null;
			}
		}

		protected abstract void AddRibbonButtons(RibbonGroup ribbonGroup);
		protected abstract void UpdateRibbon();

		protected interface IQuickCreateToolZoneInfo {
			bool IncludeElbow { get; set; }
			ToolViewModel Tool { get; set; }

			IQuickCreateToolZoneInfo Clone();
		}
	}
}
