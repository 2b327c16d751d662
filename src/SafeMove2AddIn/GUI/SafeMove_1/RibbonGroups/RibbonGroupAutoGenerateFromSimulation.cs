/*
 * Builds the SafeMove 1 ribbon popups that generate supervised or monitored tool zones (tool only,
 * or tool plus elbow) and axis ranges from a recorded simulation. Each zone entry carries its
 * options in a tag value. When an entry runs, CreateToolZonePopupToolBtnExecute calls GenerateZone
 * as a separate task to wrap the recorded paths in a polygon and bounding box. It then creates the
 * zone under a free id and fills the zone's axis range and tool orientation from the recording.
 * Axis ranges are made directly by CreateAxesRange. Every action first checks for recorded data
 * and a group that can be resolved from the recording.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1.RibbonGroups
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using ABB.Robotics.Math;
	using ABB.Robotics.RobotStudio;
	using ABB.Robotics.RobotStudio.Diagnostics;
	using ABB.Robotics.RobotStudio.Environment;
	using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
	using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
	using SafeMove2AddIn.Images;
	using SafeMoveAlgorithms;
	using SafeMoveCommon;
	using SafeMoveCommon.Collections;
	using SafeMoveCommon.Geometries;
	using SafeMoveCommon.GUI;
	using SafeMoveCommon.Math;
	using MechanicalUnitGroupViewModel = SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel;

	/// <summary>
	/// Specialises the generic auto-generate group for the SafeMove 1.0 mechanical unit group view
	/// model; the recorder, the recorded-data checks and the FillAxisRangeFromRecording and
	/// FillToolOrientationFromRecording helpers it calls are inherited from that base.
	/// </summary>
	internal class RibbonGroupAutoGenerateFromSimulation : SafeMoveBase.RibbonGroups.RibbonGroupAutoGenerateFromSimulation<MechanicalUnitGroupViewModel>
	{
		/// <summary>
		/// Created in AddRibbonButtons and read in UpdateRibbon, so UpdateRibbon relies on
		/// AddRibbonButtons having run first.
		/// </summary>
		private CommandBarPopup popupAutoGenerateZone;

		public RibbonGroupAutoGenerateFromSimulation(RibbonTab ribbonTab)
			: base(ribbonTab)
		{
		}

		protected override void AddRibbonButtons(RibbonGroup ribbonGroup)
		{
			// Starts AlwaysDisabled; UpdateRibbon switches it to AlwaysEnabled only while recorded
			// data exists for the active robot.
			this.popupAutoGenerateZone = new CommandBarPopup("popupAutoGenerateZone", GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_GenerateZone)
			{
				Enabled = CommandBarPopupEnableMode.AlwaysDisabled,
				Image = ImageHelper.LoadImage("ToolZone.png"),
				HelpText = GUI.Translation.TranslatableStrings.Instance.TOOLTIP_GenerateZone
			};
			ribbonGroup.Controls.Add(this.popupAutoGenerateZone);
			// In each tag, IsSupervision picks the supervised or monitored collection and
			// IncludeElbow adds the elbow path. Tool starts null, and GenerateZone throws
			// ArgumentException for any Tool that is not a 1.0 ToolViewModel, so a tool must be
			// set before a zone can be generated.
			var btnAutoGenSupervisedZone_ToolOnly = new CommandBarPopup("btnAutoGenSupervisedZone_ToolOnly", GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_GenerateSafeZone_ToolOnly)
			{
				Image = ImageHelper.LoadImage("SafeToolZone_16.png"),
				LargeImage = ImageHelper.LoadImage("SafeToolZone.png"),
				Enabled = CommandBarPopupEnableMode.AlwaysEnabled,
				Tag = new SafeMove1QuickCreateToolZoneInfo { Tool = null, IncludeElbow = false, IsSupervision = true },
			};
			this.popupAutoGenerateZone.Controls.Add(btnAutoGenSupervisedZone_ToolOnly);

			var btnAutoGenSupervisedZone_ToolAndElbow = new CommandBarPopup("btnAutoGenSupervisedZone_ToolAndElbow", GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_GenerateSafeZone_ToolAndElbow)
			{
				Image = ImageHelper.LoadImage("SafeToolZone_16.png"),
				LargeImage = ImageHelper.LoadImage("SafeToolZone.png"),
				Enabled = CommandBarPopupEnableMode.AlwaysEnabled,
				Tag = new SafeMove1QuickCreateToolZoneInfo { Tool = null, IncludeElbow = true, IsSupervision = true },
			};
			this.popupAutoGenerateZone.Controls.Add(btnAutoGenSupervisedZone_ToolAndElbow);
			// Separates the two supervised entries from the two monitored ones.
			this.popupAutoGenerateZone.Controls.Add(new CommandBarSeparator());

			var btnAutoGenMonitoredZone_ToolOnly = new CommandBarPopup("btnAutoGenMonitoredZone_ToolOnly", GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_GenerateMonitorZone_ToolOnly)
			{
				Image = ImageHelper.LoadImage("ToolZone_16.png"),
				LargeImage = ImageHelper.LoadImage("ToolZone.png"),
				Enabled = CommandBarPopupEnableMode.AlwaysEnabled,
				Tag = new SafeMove1QuickCreateToolZoneInfo { Tool = null, IncludeElbow = false, IsSupervision = false },
			};
			this.popupAutoGenerateZone.Controls.Add(btnAutoGenMonitoredZone_ToolOnly);

			var btnAutoGenMonitoredZone_ToolAndElbow = new CommandBarPopup("btnAutoGenMonitoredZone_ToolAndElbow", GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_GenerateMonitorZone_ToolAndElbow)
			{
				Image = ImageHelper.LoadImage("ToolZone_16.png"),
				LargeImage = ImageHelper.LoadImage("ToolZone.png"),
				Enabled = CommandBarPopupEnableMode.AlwaysEnabled,
				Tag = new SafeMove1QuickCreateToolZoneInfo { Tool = null, IncludeElbow = true, IsSupervision = false },
			};
			this.popupAutoGenerateZone.Controls.Add(btnAutoGenMonitoredZone_ToolAndElbow);

			var btnAutoGenSupervisedAxisRange = new CommandBarButton("btnAutoGenSupervisedAxisRange", GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_SafeAxisRange)
			{
				DefaultEnabled = true,
				LargeImage = ImageHelper.LoadImage("SafeAxisRange.png"),
				Image = ImageHelper.LoadImage("SafeAxisRange_16.png"),
			};
			// Both axis range buttons use the base recorded-data check for enablement; the bool
			// passed to CreateAxesRange is true for supervised and false for monitored.
			btnAutoGenSupervisedAxisRange.UpdateCommandUI += this.HasRecordedDataForActiveRobot_UpdateCommandUI;
			btnAutoGenSupervisedAxisRange.ExecuteCommand += (o, a) => this.CreateAxesRange(true);

			var btnAutoGenMonitoredAxisRange = new CommandBarButton("btnAutoGenMonitoredAxisRange", GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_MonitorAxisRange)
			{
				DefaultEnabled = true,
				LargeImage = ImageHelper.LoadImage("AxisRange.png"),
			};
			btnAutoGenMonitoredAxisRange.UpdateCommandUI += this.HasRecordedDataForActiveRobot_UpdateCommandUI;
			btnAutoGenMonitoredAxisRange.ExecuteCommand += (o, a) => this.CreateAxesRange(false);

			var popupAutoAxesRange = new CommandBarPopup("popupAutoGenAxesRange", GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_GenerateAxesRange)
			{
				Enabled = CommandBarPopupEnableMode.AllControlsDisabled,
				LargeImage = ImageHelper.LoadImage("AxisRange.png"),
			};
			popupAutoAxesRange.Controls.Add(btnAutoGenSupervisedAxisRange);
			popupAutoAxesRange.Controls.Add(btnAutoGenMonitoredAxisRange);

			ribbonGroup.Controls.Add(popupAutoAxesRange);
		}

		protected override void UpdateRibbon()
		{
			// Runs the base setup with CreateToolZonePopupToolBtnExecute on every refresh, before
			// the popup's enabled state is set below.
			SetupZoneToolPopupButton(this.popupAutoGenerateZone, this.CreateToolZonePopupToolBtnExecute);

			if (this.HasRecordedDataForActiveRobot())
			{
				this.popupAutoGenerateZone.Enabled = CommandBarPopupEnableMode.AlwaysEnabled;
			}
			else
			{
				this.popupAutoGenerateZone.Enabled = CommandBarPopupEnableMode.AlwaysDisabled;
			}
		}

		/// <summary>
		/// A tool button is enabled only when all of these hold: recorded data exists, the sender
		/// is a CommandBarButton tagged with IQuickCreateToolZoneInfo, its tool is a SafeMove_1._1
		/// ToolViewModel with more than one additional point, and a group is selected.
		/// </summary>
		protected override void AutoGenZoneToolButton_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			e.Enabled = false; // Start with disabled, then enable if possible

			if (this.HasRecordedDataForActiveRobot())
			{
				var mechanicalUnitGroup = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;
				var button = sender as CommandBarButton;
				if (button != null && button.Tag != null && button.Tag is IQuickCreateToolZoneInfo)
				{
					var info = (IQuickCreateToolZoneInfo)button.Tag;
					// Any other tool type leaves the button disabled without touching its help
					// text.
					if (info.Tool is SafeMove_1._1.ViewModels.ToolViewModel)
					{
						// Example: a tool with one additional point disables the button and shows
						// the too-few-points help text; with two, the help text is cleared and the
						// button follows the group selection.
						if (((SafeMove_1._1.ViewModels.ToolViewModel)info.Tool).AdditionalPoints.Count > 1)
						{
							button.HelpText = string.Empty;
							e.Enabled = mechanicalUnitGroup != null;
						}
						else
						{
							e.Enabled = false;
							button.HelpText = GUI.Translation.TranslatableStrings.Instance.ERROR_AutoGenerateZone_TooFewToolPoints;
						}
					}
				}
			}
		}

		/// <summary>
		/// Being async void, the callback's completion and exceptions cannot be observed by its
		/// caller, so the expected failures are caught inside.
		/// </summary>
		private async void CreateToolZonePopupToolBtnExecute(IQuickCreateToolZoneInfo info)
		{
			if (info != null && info is SafeMove1QuickCreateToolZoneInfo)
			{
				try
				{
					var toolZoneInfo = (SafeMove1QuickCreateToolZoneInfo)info;
					if (this.HasRecordedData)
					{
						MechanicalUnitGroupViewModel mechanicalUnitGroup;
						if (this.TryGetRecordedMechanicalUnitGroup(out mechanicalUnitGroup))
						{
							// Create zone
							SimplePolygon2D polygon = null;
							BoundingBox bb = default(BoundingBox);
							// The out arguments write into the captured polygon and bb locals,
							// which hold the results once the await completes. An exception thrown
							// in GenerateZone is rethrown by the await and reaches the catch
							// blocks below.
							await Task.Factory.StartNew(() => this.GenerateZone(toolZoneInfo, mechanicalUnitGroup, out polygon, out bb));

							// Create model
							int id;
							if (toolZoneInfo.IsSupervision)
							{
								// With no free id, the user is told the maximum is reached and
								// nothing is created; the computed polygon is dropped.
								if (mechanicalUnitGroup.SupervisedToolZones.Zones.TryGetAvailableId(out id) == false)
								{
									MockableMessageBox.Show(GUI.Translation.TranslatableStrings.Instance.ERROR_MaximumNumberOfSupervisedZones, GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
									return;
								}

								// The bounding box's max.z and min.z become the zone's upper and
								// lower limits, and the polygon's points its outline.
								var zone = mechanicalUnitGroup.SafeMoveConfigurationFactory.CreateSupervisedToolZone(id, bb.max.z, bb.min.z, polygon.Points, info.IncludeElbow);
								mechanicalUnitGroup.SupervisedToolZones.Zones.Add(zone);
								// The zone is added first and then its axis range and tool
								// orientation are filled from the recording for the same tool;
								// orientation supervision is switched on last.
								this.FillAxisRangeFromRecording(zone.AxesRange);
								this.FillToolOrientationFromRecording(zone.ToolOrientation, info.Tool);
								zone.ToolOrientation.IsEnabled = true;
							}
							else
							{
								if (mechanicalUnitGroup.MonitoredToolZones.Zones.TryGetAvailableId(out id) == false)
								{
									MockableMessageBox.Show(GUI.Translation.TranslatableStrings.Instance.ERROR_MaximumNumberOfMonitoredZones, GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
									return;
								}

								// Same steps as the supervised branch, against the monitored
								// collection and its own maximum message.
								var zone = mechanicalUnitGroup.SafeMoveConfigurationFactory.CreateMonitoredToolZone(id, bb.max.z, bb.min.z, polygon.Points, info.IncludeElbow);
								mechanicalUnitGroup.MonitoredToolZones.Zones.Add(zone);
								this.FillAxisRangeFromRecording(zone.AxesRange);
								this.FillToolOrientationFromRecording(zone.ToolOrientation, info.Tool);
								zone.ToolOrientation.IsEnabled = true;
							}
						}
						else
						{
							// No group could be resolved from the recording, so the error is
							// logged rather than shown in a dialog.
							Logger.AddMessage(new LogMessage(GUI.Translation.TranslatableStrings.Instance.ERROR_NoActiveSafeMoveRobot, "SafeMove", LogMessageSeverity.Error));
						}
					}
					else
					{
						Logger.AddMessage(new LogMessage(GUI.Translation.TranslatableStrings.Instance.ERROR_NoRecordingData, GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR, LogMessageSeverity.Error));
					}
				}
				catch (AlgorithmException e)
				{
					// Algorithm failures are shown with the exception text and also logged. An
					// ArgumentException, such as the invalid-tool error from GenerateZone, is only
					// logged.
					MockableMessageBox.Show(e.Message, GUI.Translation.TranslatableStrings.Instance.ERROR_CouldNotGenerateZone, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
					ApplicationLogger.LogException(e);
				}
				catch (ArgumentException e)
				{
					// If arguments are wrong, log them
					ApplicationLogger.LogException(e);
				}
			}
		}

		/// <summary>
		/// Returns its results through out parameters because the caller runs it inside a task
		/// lambda. If the tool is not a 1.0 ToolViewModel, it throws ArgumentException before doing
		/// any geometry work.
		/// </summary>
		private void GenerateZone(SafeMove1QuickCreateToolZoneInfo toolZoneInfo, MechanicalUnitGroupViewModel mechanicalUnitGroup, out SimplePolygon2D polygon, out BoundingBox boundingBox)
		{
			var info = toolZoneInfo.Tool as SafeMove_1._0.ViewModels.ToolViewModel;
			if (info == null)
			{
				throw new ArgumentException(@"Invalid tool");
			}
			var paths = new List<GeometryPath>();
			// Pairs the recorded flange path with the geometries of all the tool's points.
			var toolEffector = new List<IGeometry>(info.Points.Select(ssp => ssp.Geometry));
			paths.Add(new GeometryPath(this.recorder.RobotRecorder.RobotPath.FlangePath, toolEffector));
			if (toolZoneInfo.IncludeElbow)
			{
				// With IncludeElbow, the robot's elbow offset geometry is added on the recorded
				// elbow path as a second path.
				var elbowOffset = new[] { mechanicalUnitGroup.Robot.ElbowOffset.Geometry };
				paths.Add(new GeometryPath(this.recorder.RobotRecorder.RobotPath.ElbowPath, elbowOffset));
			}

			// Setup calculation
			GeometryPathGroup[] pathGroup = new[] { new GeometryPathGroup(PointsConvexHullRenderer.Instance, paths) };
			// Both paths go into one group with the points convex hull renderer, so one polygon
			// encloses tool and elbow together. The vertex count is capped by the controller's
			// MaximumVerticesInZones, and ZoneValidator.Instance is passed to the encapsulation.
			polygon = PathPolygonEncapsulator.EncapsulatePathWithPolygon(pathGroup, 0, mechanicalUnitGroup.Controller.MaximumVerticesInZones, ZoneValidator.Instance);
			// Taken over the same path group, so the z limits used for the zone match the paths
			// the polygon encloses.
			boundingBox = ImageWorldTransform.CalculateBoundingBox(pathGroup);
		}

		/// <summary>
		/// Runs synchronously on the calling thread with the same recorded-data and group guards as
		/// the zone command.
		/// </summary>
		private void CreateAxesRange(bool isSupervised)
		{
			if (this.HasRecordedData)
			{
				MechanicalUnitGroupViewModel mechanicalUnitGroup;
				if (this.TryGetRecordedMechanicalUnitGroup(out mechanicalUnitGroup))
				{
					int id;
					if (isSupervised)
					{
						if (mechanicalUnitGroup.SupervisedAxesRanges.AxesRanges.TryGetAvailableId(out id) == false)
						{
							MockableMessageBox.Show(GUI.Translation.TranslatableStrings.Instance.ERROR_MaximumNumberOfSupervisedAxesRanges, GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
							return;
						}

						// Here the range is filled from the recording before it is added to the
						// collection, unlike the zone branches.
						var axesRange = mechanicalUnitGroup.SafeMoveConfigurationFactory.CreateSupervisedAxesRange(id);
						this.FillAxisRangeFromRecording(axesRange);
						mechanicalUnitGroup.SupervisedAxesRanges.AxesRanges.Add(axesRange);
					}
					else
					{
						if (mechanicalUnitGroup.MonitoredAxesRanges.AxesRanges.TryGetAvailableId(out id) == false)
						{
							MockableMessageBox.Show(GUI.Translation.TranslatableStrings.Instance.ERROR_MaximumNumberOfMonitoredAxesRanges, GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
							return;
						}

						var axesRange = mechanicalUnitGroup.SafeMoveConfigurationFactory.CreateMonitoredAxesRange(id);
						this.FillAxisRangeFromRecording(axesRange);
						mechanicalUnitGroup.MonitoredAxesRanges.AxesRanges.Add(axesRange);
					}
				}
				else
				{
					Logger.AddMessage(new LogMessage(GUI.Translation.TranslatableStrings.Instance.ERROR_NoActiveSafeMoveRobot, "SafeMove", LogMessageSeverity.Error));
				}
			}
			else
			{
				Logger.AddMessage(new LogMessage(GUI.Translation.TranslatableStrings.Instance.ERROR_NoRecordingData, GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR, LogMessageSeverity.Error));
			}
		}

		/// <summary>
		/// Carries one ribbon entry's zone options as its tag.
		/// </summary>
		protected struct SafeMove1QuickCreateToolZoneInfo : IQuickCreateToolZoneInfo
		{
			public bool IncludeElbow { get; set; }

			/// <summary>
			/// A reference, so copies of this struct share the same tool view model.
			/// </summary>
			public SafeMoveBase.ViewModels.ToolViewModel Tool { get; set; }

			public bool IsSupervision { get; set; }

			/// <summary>
			/// Returning this from a struct yields a copy of all three values; the tool reference
			/// itself is shared, not duplicated.
			/// </summary>
			public IQuickCreateToolZoneInfo Clone()
			{
				return this;
			}
		}
	}
}
