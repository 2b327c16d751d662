/*
 * Drives interactive editing of one selected safety geometry in the 3D view through draggable edit
 * nodes that subclasses create in DrawEditNodesInternal. Picking a node in GraphicPick starts an
 * edit: undo recording is suspended and a subclass-made backup of the view model is taken. Mouse
 * moves only store the latest cursor position under a lock. A long-running worker polls that
 * position about every 10 ms and applies it on the UI thread through the selected node's
 * PerformResize, so a burst of moves collapses into one resize. MouseUp ends the edit and records
 * a single undo change built from the backup, and Dispose stops the worker and removes the nodes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Core;
using RobotStudio.UI.Controls.GraphicsViewport.Events;
using RobotStudio.UI.Controls.Operations;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.GUI;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior
{
    internal abstract class EditBehaviorBase<TViewModel> : IEditBehavior  where TViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode
    {
        /// <summary>
        /// Nodes currently drawn for the geometry; DrawEditNodes disposes the old ones before
        /// subclasses add new ones.
        /// </summary>
        protected List<EditNodeBase<TViewModel>> editNodes;
        /// <summary>
        /// Node being dragged or last picked, null when none. Both the worker and the dispatched
        /// resize read it, so it is checked again before each use.
        /// </summary>
        protected EditNodeBase<TViewModel> selectedEditNode;
        protected SafetyGeometryBase geometry;
        protected TViewModel viewModel;

        /// <summary>
        /// Set by a node pick in GraphicPick and cleared by a left-button release in MouseUp;
        /// MouseMove forwards positions only while it is true.
        /// </summary>
        private bool isEditing;

        /// <summary>
        /// View model state captured when an edit begins; MouseUp passes it to CreateUndoChange so
        /// that the whole drag becomes one undo step.
        /// </summary>
        private object beforeEditBegunViewModelBackup;
        /// <summary>
        /// Axis restriction handed to PerformResize: holding X or Y sets it, and releasing either
        /// key returns it to both axes.
        /// </summary>
        private AxisToMove zoneMoveAxis;
        
        // Task is executed in the background, while the object is edited using the mouse
        private Task performResizeTask;
        /// <summary>
        /// Latest cursor position in client coordinates of the active graphic control, written by
        /// MouseMove and consumed by the worker.
        /// </summary>
        private Point performResizeLastMousePosition;
        /// <summary>
        /// True while a position is waiting. The worker clears it before dispatching, so several
        /// moves between two polls produce one resize that uses only the newest position.
        /// </summary>
        private bool performResizeHasNewMousePosition;
        /// <summary>
        /// Guards the position, the flag and the edit state between the UI event handlers and the
        /// worker.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim performResizeReadWriteLock;
        /// <summary>
        /// Loop condition of the worker; Dispose clears it to end the loop.
        /// </summary>
        private bool performResizeTaskRun;

        /// <summary>
        /// The manager compares this with the current selection to decide whether this behavior
        /// still applies.
        /// </summary>
        public object SelectionObject => viewModel;

        public EditBehaviorBase(TViewModel viewModel, SafetyGeometryBase geometry)
        {
            this.viewModel = viewModel;
            performResizeTaskRun = true;
            // StartNew with an async delegate returns a Task of Task; Unwrap yields the task of
            // the loop itself, which is the one Dispose waits on.
            performResizeTask = Task.Factory.StartNew(PerformResizeWorker, TaskCreationOptions.LongRunning).Unwrap();
            performResizeReadWriteLock = new System.Threading.ReaderWriterLockSlim();
            // DrawEditNodesInternal is called from here, inside the base constructor, before any
            // derived constructor body has run.
            Initialize(geometry);
        }

        /// <summary>
        /// Delete removes the selected node if it allows removal; with no node selected it deletes
        /// the whole zone. Ctrl+C, Ctrl+V and Ctrl+X go to the clipboard handler. Releasing plain X
        /// or Y resets the axis to both; Ctrl+X is matched earlier as cut and leaves the axis as it
        /// is.
        /// </summary>
        public virtual void KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Delete)
            {
                if (selectedEditNode != null)
                {
                    // A selected node that cannot be removed blocks the zone deletion as well, so
                    // nothing happens.
                    if (selectedEditNode.CanBeRemoved)
                    {
                        System.Windows.Application.Current.Dispatcher.RunActionInMainThread(() =>
                        {
                            // The removal runs as one undo step; the lambda returns false after
                            // showing the error when Remove fails.
                            UndoRedoHelper.PerformFunctionWithUndo(selectedEditNode.RemoveUndoRedoName,
                                () =>
                                {
                                    if (!selectedEditNode.Remove())
                                    {
                                        MockableMessageBox.Show(
                                            TranslatableStrings.Instance.ERROR_UnableToRemoveSelectedObject,
                                            TranslatableStrings.Instance.CAPTION_ERROR,
                                            System.Windows.MessageBoxButton.OK,
                                            System.Windows.MessageBoxImage.Error);
                                        return false;
                                    }
                                    return true;
                                }, false); 
                        });
                    }
                }
                else
                {
                    if (ClipboardHandler.CanDeleteObject(viewModel))
                    {
                        ClipboardHandler.Delete(viewModel, TranslatableStrings.Instance.UNDO_DeleteZone);
                    }
                }

            }
            else if (e.Modifiers == System.Windows.Forms.Keys.Control && e.KeyCode == System.Windows.Forms.Keys.C)
            {
                if (ClipboardHandler.CanCopySelection())
                {
                    ClipboardHandler.CopySelection();
                }
            }
            else if (e.Modifiers == System.Windows.Forms.Keys.Control && e.KeyCode == System.Windows.Forms.Keys.V)
            {
                if (ClipboardHandler.CanPaste())
                {
                    ClipboardHandler.Paste(TranslatableStrings.Instance.UNDO_Paste);
                }
            }
            else if (e.Modifiers == System.Windows.Forms.Keys.Control && e.KeyCode == System.Windows.Forms.Keys.X)
            {
                if (ClipboardHandler.CanCutSelection())
                {
                    ClipboardHandler.CutSelection(TranslatableStrings.Instance.UNDO_Cut);
                }
            } else if (e.KeyCode == System.Windows.Forms.Keys.X || e.KeyCode == System.Windows.Forms.Keys.Y)
            {
                zoneMoveAxis = AxisToMove.MOVEXY;
            }
        }

        /// <summary>
        /// Holding X or Y limits the drag to that axis; the key pressed last wins until it is
        /// released in KeyUp.
        /// </summary>
        public virtual void KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.X)
            {
                zoneMoveAxis = AxisToMove.MOVEX;
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Y)
            {
                zoneMoveAxis = AxisToMove.MOVEY;
            }
        }

        // While the left mouse button is held on an edit node, the new mouse position is handed to the resize worker
        public virtual void MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Positions are stored only during a left-button drag of a node. Any other move lifts
            // the undo suspension if it is still set.
            if (isEditing && selectedEditNode != null && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Set new mouse position
                performResizeReadWriteLock.PerformActionWithWriteLock(() =>
                {
                    // Checked again inside the lock because MouseUp may have ended the edit
                    // between the first check and taking the lock.
                    if (isEditing && selectedEditNode != null)
                    {
                        // Calculate position since the active graphical control can change
                        performResizeLastMousePosition = ((System.Windows.Forms.Control) GraphicControl.ActiveGraphicControl)
                            .PointToClient(System.Windows.Forms.Control.MousePosition);
                        performResizeHasNewMousePosition = true;
                    }
                });
            }
            else
            {
                if (UndoRedoHelper.IsUndoSuspended)
                {
                    UndoRedoHelper.IsUndoSuspended = false;
                }
            }
        }

        // When user releases left mouse button
        public virtual void MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Under the write lock the pending position is dropped, so the worker dispatches
                // no new resize once this release has ended the edit.
                performResizeReadWriteLock.PerformActionWithWriteLock(() =>
                {
                    performResizeHasNewMousePosition = false;
                    // EndEdit and the undo record happen only when the release ends an edit begun
                    // by GraphicPick; any other release only resumes undo.
                    var editEnded = isEditing;
                    isEditing = false;
                    // Undo recording is resumed before the single change for the drag is added
                    // below.
                    UndoRedoHelper.IsUndoSuspended = false;
                    if (editEnded && selectedEditNode != null)
                    {
                        selectedEditNode.EndEdit();
                        if (beforeEditBegunViewModelBackup != null)
                        {
                            UndoRedoHelper.PerformActionWithUndo(selectedEditNode.UndoName,
                            () =>
                            {
                                // The change is built from the state before the drag; the view
                                // model already holds the state after it.
                                UndoManager.AddChange(CreateUndoChange(viewModel, beforeEditBegunViewModelBackup));
                            },
                            false);
                        }
                    }
                });
            }
        }

        public virtual void MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }
        // It is used to start editing the object, if one of its edit nodes has been clicked.
        // Otherwise the edit node selection is cleared and it is checked whether the object itself was picked
        public virtual bool GraphicPick(object sender, GraphicPickEventArgs e)
        {
            // Only temporary graphics can be edit nodes or the geometry itself, so any other pick
            // is not handled here.
            if (e.PickedTemporaryGraphic == null)
            {
                return false;
            }

            var ret = false;
            // The first node whose graphics contain the picked item is used.
            var resizeNode = editNodes.FirstOrDefault(n => n.ContainsGraphic(e.PickedTemporaryGraphic));
            if (resizeNode != null)
            {
                ClearResizeNodeSelection();
                selectedEditNode = resizeNode;
                selectedEditNode.Selected();
                isEditing = true;
                // While undo is suspended, the intermediate resizes of the drag are not recorded
                // one by one.
                UndoRedoHelper.IsUndoSuspended = true;
                // The backup is taken before BeginEdit, so it holds the state from before the node
                // changes anything.
                beforeEditBegunViewModelBackup = CreateViewModelBackup(viewModel);
                selectedEditNode.BeginEdit();
                ret = true;
            }
            else
            {
                UndoRedoHelper.IsUndoSuspended = false;
                ClearResizeNodeSelection();
                // True when the geometry itself was picked, so the manager keeps this behavior;
                // false makes the manager look for another geometry.
                ret = geometry.ContainsGraphic(e.PickedTemporaryGraphic);
            }
            return ret;
        }

        // Dispose all graphics
        public virtual void Dispose()
        {
            // Clearing the flag first lets the worker loop end after its current delay.
            performResizeTaskRun = false;
            ProjectObject.ProjectObjectChanged -= RsTask_ProjectObjectChanged;
            ClearResizeNodeSelection();
            ClearResizeNodes();
            // Waits at most 5000 ms for the loop task; on timeout Wait returns false and Dispose
            // carries on.
            performResizeTask.Wait(5000);
            UndoRedoHelper.IsUndoSuspended = false;
        }
        // Method that draws the edit nodes (square nodes)
        protected void DrawEditNodes()
        {
            // Old nodes are disposed and the node selection is cleared before subclasses add the
            // new nodes.
            ClearResizeNodes();
            DrawEditNodesInternal();
        }
        /// <summary>
        /// Calls Deselected on the selected node before dropping the reference; with no selection
        /// it only assigns null.
        /// </summary>
        protected void ClearResizeNodeSelection()
        {
            if (selectedEditNode != null)
            {
                selectedEditNode.Deselected();
            }
            selectedEditNode = null;
        }
        // Dispose all edit nodes
        protected void ClearResizeNodes()
        {
            ClearResizeNodeSelection();
            foreach (var node in editNodes)
            {
                node.Dispose();
            }
            editNodes.Clear();
        }

        /// <summary>
        /// The geometry is assigned before DrawEditNodes so that subclasses can read it while
        /// drawing.
        /// </summary>
        private void Initialize(SafetyGeometryBase geometry)
        {
            this.geometry = geometry;
            ProjectObject.ProjectObjectChanged += RsTask_ProjectObjectChanged;
            editNodes = new List<EditNodeBase<TViewModel>>();
            DrawEditNodes();
        }
        /// <summary>
        /// Adds to editNodes the nodes for the current geometry and view model.
        /// </summary>
        protected abstract void DrawEditNodesInternal();
        /// <summary>
        /// Returns a snapshot that CreateUndoChange later receives unchanged.
        /// </summary>
        protected abstract object CreateViewModelBackup(TViewModel viewModel);
        /// <summary>
        /// Builds the undo step from the already edited view model and the snapshot taken when the
        /// edit began.
        /// </summary>
        protected abstract IUndoChange CreateUndoChange(TViewModel viewModel, object viewModelBackup);

        /// <summary>
        /// Only Changed events count. When the changed object is the task of the geometry's
        /// mechanism, the nodes are rebuilt and the node selection is dropped.
        /// </summary>
        private void RsTask_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            if (e.ChangeType == ProjectObjectChangeType.Changed)
            {
                if (geometry.HasMechanism && geometry.Mechanism.Task == e.ChangedObject)
                {
                    DrawEditNodes();
                    selectedEditNode = null;
                }
            }
        }

        /// <summary>
        /// Polls every 10 ms instead of waiting on a signal. The flag is tested first without the
        /// lock so that the lock is skipped while idle, and again under the lock.
        /// </summary>
        private async Task PerformResizeWorker()
        {

            while (performResizeTaskRun)
            {
                await Task.Delay(10);
                if (performResizeHasNewMousePosition && selectedEditNode != null)
                {
                    performResizeReadWriteLock.PerformActionWithWriteLock(() =>
                    {
                        if (performResizeHasNewMousePosition && selectedEditNode != null)
                        {
                            performResizeHasNewMousePosition = false;
                            // PerformResize runs on the UI thread. The node is checked once more
                            // there because it may have been cleared before the action runs.
                            System.Windows.Application.Current.Dispatcher.RunActionInMainThread(() =>
                            {
                                if (selectedEditNode != null)
                                {
                                    // Uses the position and axis that are current when the action
                                    // runs.
                                    selectedEditNode.PerformResize(performResizeLastMousePosition, zoneMoveAxis);
                                }
                            });
                        }
                    });
                }
            }
        }
    }
}
