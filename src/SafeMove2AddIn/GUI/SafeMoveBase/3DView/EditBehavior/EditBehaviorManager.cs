/*
 * A single shared instance owns at most one active edit behavior and routes 3D-view input to it.
 * Selection changes create or dispose the behavior through the first registered factory that can
 * edit the selected object. Graphic picks go to the behavior first; when it does not claim a pick,
 * the editable geometry owning the picked graphic becomes the new selection. Mouse and key
 * handlers follow whichever graphic control is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior
{
    internal sealed class EditBehaviorManager
    {
        /// <summary>
        /// Null when nothing editable is selected; Deselect disposes the old behavior before a new
        /// one takes its place.
        /// </summary>
        private IEditBehavior currentEditBehavior;
        /// <summary>
        /// Control whose mouse and key events are hooked, kept so that the handlers can be removed
        /// when another control becomes active.
        /// </summary>
        private GraphicControl monitoredGraphicControl;
        /// <summary>
        /// Checked in registration order; the first factory whose CanEdit accepts an object is
        /// used.
        /// </summary>
        private List<IEditBehaviorFactory> editBehaviorFactories;

        public static EditBehaviorManager Instance { get; private set; }

        /// <summary>
        /// The static constructor creates the instance, and with it all event subscriptions, the
        /// first time the type is used.
        /// </summary>
        static EditBehaviorManager()
        {
            Instance = new EditBehaviorManager();
        }

        private EditBehaviorManager()
        {
            GraphicPicker.GraphicPick += GraphicPicker_GraphicPick;
            // Handlers move from the old control to the new one, so only one control feeds the
            // behavior; when no control is active, none is hooked.
            GraphicControl.ActiveGraphicControlChanged += (o, a) =>
            {
                if (monitoredGraphicControl != null)
                {
                    monitoredGraphicControl.MouseMove -= ActiveGraphicControl_MouseMove;
                    monitoredGraphicControl.MouseUp -= ActiveGraphicControl_MouseUp;
                    monitoredGraphicControl.MouseDoubleClick -= ActiveGraphicControl_MouseDoubleClick;
                    monitoredGraphicControl.KeyUp -= ActiveGraphicControl_KeyUp;
                    monitoredGraphicControl.KeyDown -= ActiveGraphicControl_KeyDown;
                }
                monitoredGraphicControl = null;
                if (GraphicControl.ActiveGraphicControl != null)
                {
                    monitoredGraphicControl = GraphicControl.ActiveGraphicControl;
                    monitoredGraphicControl.MouseMove += ActiveGraphicControl_MouseMove;
                    monitoredGraphicControl.MouseUp += ActiveGraphicControl_MouseUp;
                    monitoredGraphicControl.MouseDoubleClick += ActiveGraphicControl_MouseDoubleClick;
                    monitoredGraphicControl.KeyUp += ActiveGraphicControl_KeyUp;
                    monitoredGraphicControl.KeyDown += ActiveGraphicControl_KeyDown;
                }
            };

            editBehaviorFactories = new List<IEditBehaviorFactory>();
            SafeMoveSelection.SelectionChanged += (o, a) => { UpdateSelection(); };
        }

        /// <summary>
        /// Disposes the active behavior. UpdateSelection passes false because there the selection
        /// has already changed and must stay. The selection is cleared only if a behavior existed.
        /// </summary>
        public void Deselect(bool clearSelection = true)
        {
            if (currentEditBehavior != null)
            {
                currentEditBehavior.Dispose();
                currentEditBehavior = null;

                if (clearSelection)
                {
                    SafeMoveSelection.ClearSelection();
                }
            }
        }

        /// <summary>
        /// Registering the same factory again is ignored, so it is never consulted twice.
        /// </summary>
        public void RegisterEditBehaviorFactory(IEditBehaviorFactory editBehaviorFactory)
        {
            if (editBehaviorFactories.Contains(editBehaviorFactory))
            {
                return;
            }
            editBehaviorFactories.Add(editBehaviorFactory);
        }

        /// <summary>
        /// An empty selection disposes the behavior and a different selected object replaces it.
        /// The same object keeps the current behavior along with its node state.
        /// </summary>
        private void UpdateSelection()
        {
            if (!SafeMoveSelection.HasSelection)
            {
                Deselect(false);
                return;
            }

            if (currentEditBehavior == null || currentEditBehavior.SelectionObject != SafeMoveSelection.SelectedObject)
            {
                Deselect(false);
                // If no factory accepts the object, or the factory returns null,
                // currentEditBehavior stays null.
                EnterEditMode(SafeMoveSelection.SelectedObject);
            }
        }

        private void EnterEditMode(object objectToEdit)
        {
            if (objectToEdit != null)
            {
                var editBehaviorFactory = editBehaviorFactories.FirstOrDefault(f => f.CanEdit(objectToEdit));
                if (editBehaviorFactory != null)
                {
                    currentEditBehavior = editBehaviorFactory.CreateEditBehavior(objectToEdit);
                }
            }
        }

        private void GraphicPicker_GraphicPick(object sender, GraphicPickEventArgs e)
        {
            // Picks are ignored entirely while the active control's picker has selection disabled.
            if (GraphicControl.ActiveGraphicControl != null 
                && GraphicControl.ActiveGraphicControl.Picker != null 
                && !GraphicControl.ActiveGraphicControl.Picker.EnableSelection)
            {
                return;
            }

            if (e.PickedTemporaryGraphic != null)
            {
                // The behavior sees the pick first; a new geometry is looked up only when it
                // returns false.
                if (currentEditBehavior == null || !currentEditBehavior.GraphicPick(sender, e))
                {
                    var tempGraphicGeometry = SafetyGeometryBase.EditableGeometries.Where(eg => eg.ContainsGraphic(e.PickedTemporaryGraphic)).FirstOrDefault();
                    // Deselect runs even when no geometry was found, so picking a temporary
                    // graphic that belongs to no editable geometry clears the selection.
                    Deselect();
                    if (tempGraphicGeometry != null)
                    {
                        SafeMoveSelection.SetSelection(tempGraphicGeometry.ViewModel, SelectionReason.Gui);
                    }
                }
            }
            else
            {
                // A pick that hits no temporary graphic ends editing and clears the selection.
                Deselect();
            }
        }

        /// <summary>
        /// Each input handler forwards to the active behavior and does nothing when there is none.
        /// </summary>
        private void ActiveGraphicControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (currentEditBehavior != null)
            {
                currentEditBehavior.MouseUp(sender, e);
            }
        }

        private void ActiveGraphicControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (currentEditBehavior != null)
            {
                currentEditBehavior.KeyUp(sender, e);
            }
        }

        private void ActiveGraphicControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (currentEditBehavior != null)
            {
                currentEditBehavior.KeyDown(sender, e);
            }
        }

        private void ActiveGraphicControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (currentEditBehavior != null)
            {
                currentEditBehavior.MouseMove(sender, e);
            }
        }

        private void ActiveGraphicControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (currentEditBehavior != null)
            {
                currentEditBehavior.MouseDoubleClick(sender, e);
            }
        }
    }
}
