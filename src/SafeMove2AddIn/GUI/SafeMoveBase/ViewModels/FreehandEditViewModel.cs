/*
 * Holds global freehand-edit state: the active mode (move, resize, rotate) and the reference frame
 * used for the selected object. It follows SafeMoveSelection so that it is subscribed only to the
 * selected object's frame lists. It also carries the chosen frame type over from one selected
 * object to the next. Listeners are told through static events when the mode, the current frame or
 * that frame's matrix changes.
 */
using ABB.Robotics.Controllers.MotionDomain;
using ABB.Robotics.Math;
using SafeMoveCommon;
using System;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels {
	static class FreehandEditViewModel {
		/// <summary>
		/// Each event starts with an empty handler, so raising it never needs a null check.
		/// </summary>
		public static event EventHandler UseSolidColorForSelectionChanged = new EventHandler((o, a) => { });
		public static event EventHandler FreehandModeChanged = new EventHandler((o, a) => { });
		public static event EventHandler CurrentRefCoordSysChanged = new EventHandler((o, a) => { });
		public static event EventHandler CurrentRefCoordSysGlobalMatrixChanged = new EventHandler((o, a) => { });

		private static bool useSolidColorForSelection = false;
		private static FreehandMode freehandMode;
		private static IFreehandEditable selectedFreehandEditableObject;
		/// <summary>
		/// The runtime type of the frame that was current on the previously selected object, one
		/// for each mode, so a newly selected object can start on the same kind of frame.
		/// </summary>
		private static Type lastMoveRefCoordSys;
		private static Type lastResizeRefCoordSys;
		private static Type lastRotateRefCoordSys;

		static FreehandEditViewModel() {
			//Set default
			FreehandEditViewModel.FreehandMode = FreehandMode.Move;

			// Handle object selection changes, because we need to observe per object freehand settings
			SafeMoveSelection.SelectionChanged += SafeMoveSelection_SelectionChanged;
			// Runs once at startup so that an object already selected is picked up.
			SafeMoveSelection_SelectionChanged(null, null);
		}

		public static FreehandMode FreehandMode {
			get {
				return freehandMode;
			}
			set {
				// Unchanged values return early, so no events fire; a real change raises all three
				// events, because the current frame depends on the mode.
				if (value == freehandMode)
					return;

				freehandMode = value;
				FreehandModeChanged(null, EventArgs.Empty);

				CurrentRefCoordSysChanged(null, EventArgs.Empty);

				CurrentRefCoordSysGlobalMatrixChanged(null, EventArgs.Empty);
			}
		}

		public static RefCoordSysEx CurrentRefCoordSys {
			get {
				if (SafeMoveSelection.SelectedObject != null && SafeMoveSelection.SelectedObject is IFreehandEditable) {
					var freehandEditableObject = (IFreehandEditable)SafeMoveSelection.SelectedObject;

					switch (FreehandMode) {
						case FreehandMode.Move:
							return freehandEditableObject.FreehandMoveRefCoordSystems;
						case FreehandMode.Resize:
							return freehandEditableObject.FreehandResizeRefCoordSystems;
						case FreehandMode.Rotate:
							return freehandEditableObject.FreehandRotateRefCoordSystems;
						case FreehandMode.None:
							break;
					}
				}

				// Null when nothing freehand-editable is selected or the mode is None.
				return null; // Global ref coord sys is always selected
			}
		}


		public static bool UseSolidColorForSelection {
			get {
				return useSolidColorForSelection;
			}
			set {
				// Unlike FreehandMode, this raises its event even if the value did not change.
				useSolidColorForSelection = value;
				UseSolidColorForSelectionChanged(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Unsubscribes from the old object before switching, so its matrix changes no longer raise
		/// CurrentRefCoordSysGlobalMatrixChanged.
		/// </summary>
		private static void SafeMoveSelection_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// Unsubscribe from previously selected freehand editable object
			if (selectedFreehandEditableObject != null) {
				selectedFreehandEditableObject.FreehandMoveRefCoordSystems.CurrentMatrixChanged -= FreehandRefCoordSystems_CurrentMatrixChanged;
				selectedFreehandEditableObject.FreehandRotateRefCoordSystems.CurrentMatrixChanged -= FreehandRefCoordSystems_CurrentMatrixChanged;
				selectedFreehandEditableObject.FreehandResizeRefCoordSystems.CurrentMatrixChanged -= FreehandRefCoordSystems_CurrentMatrixChanged;

				// Assumes Current is set on each frame list of the old object.
				lastMoveRefCoordSys = selectedFreehandEditableObject.FreehandMoveRefCoordSystems.Current.GetType();
				lastResizeRefCoordSys = selectedFreehandEditableObject.FreehandResizeRefCoordSystems.Current.GetType();
				lastRotateRefCoordSys = selectedFreehandEditableObject.FreehandRotateRefCoordSystems.Current.GetType();
			}

			selectedFreehandEditableObject = SafeMoveSelection.SelectedObject as IFreehandEditable;

			// Subscribe to newly selected freehand editable object
			if (selectedFreehandEditableObject != null) {
				selectedFreehandEditableObject.FreehandMoveRefCoordSystems.CurrentMatrixChanged += FreehandRefCoordSystems_CurrentMatrixChanged;
				selectedFreehandEditableObject.FreehandRotateRefCoordSystems.CurrentMatrixChanged += FreehandRefCoordSystems_CurrentMatrixChanged;
				selectedFreehandEditableObject.FreehandResizeRefCoordSystems.CurrentMatrixChanged += FreehandRefCoordSystems_CurrentMatrixChanged;

				// On the first selection the stored types are null, so nothing matches and each
				// list keeps its own current frame.
				SetCurrentRefCoordSysFromType(selectedFreehandEditableObject.FreehandMoveRefCoordSystems, lastMoveRefCoordSys);
				SetCurrentRefCoordSysFromType(selectedFreehandEditableObject.FreehandResizeRefCoordSystems, lastResizeRefCoordSys);
				SetCurrentRefCoordSysFromType(selectedFreehandEditableObject.FreehandRotateRefCoordSystems, lastRotateRefCoordSys);
			}

			CurrentRefCoordSysChanged(null, EventArgs.Empty);

			CurrentRefCoordSysGlobalMatrixChanged(null, EventArgs.Empty);
		}

		private static void SetCurrentRefCoordSysFromType(RefCoordSysEx refCoordSysEx, Type refCoordSysType) {
			// Matches on the exact runtime type; with no match, Current is left as it is.
			var match = refCoordSysEx.Items.FirstOrDefault(r => r.GetType() == refCoordSysType);
			if (match != null) {
				refCoordSysEx.Current = match;
			}
		}

		private static void FreehandRefCoordSystems_CurrentMatrixChanged(object sender, EventArgs e) {
			CurrentRefCoordSysGlobalMatrixChanged(null, EventArgs.Empty);
		}
	}
}
