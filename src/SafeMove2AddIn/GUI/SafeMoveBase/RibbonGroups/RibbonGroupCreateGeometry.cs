/*
 * Builds a ribbon group for creating tool geometry for the selected mechanical unit group: a "new
 * tool" button, a popup that encapsulates station device mechanisms as tools, and a helper that
 * fits selected objects into a prism. Button clicks read the group from
 * MechanicalUnitGroupSelectionManager, take a free tool id, build the tool through the group's
 * ConfigurationFactory, add it inside an undo step and then select it. The encapsulate popup is
 * rebuilt from the active station each time its content updates, and each entry carries its
 * mechanism in Tag for the execute handler. EncapsulateTool and TestEncapsulation pick spread-out
 * extreme points of a vertex set and draw them as temporary graphics.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView;
using SafeMoveCommon;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.GUI;
using SafeMoveCommon.Math;
using SafeMoveCommon.MVVM;
using SafeMoveCommon.UndoRedo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using SafeMoveAlgorithms;

namespace SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups
{
    /// <summary>
    /// Derived classes supply the enable rule for adding tools and any extra ribbon buttons; the
    /// group type parameter selects which selection manager instance is read.
    /// </summary>
    internal abstract class RibbonGroupCreateGeometry<TMechanicalUnitGroup> : RibbonGroupBase<TMechanicalUnitGroup>
        where TMechanicalUnitGroup : MechanicalUnitGroupViewModel
    {
        /// <summary>
        /// Holds one button per device mechanism; its controls are cleared and rebuilt on every
        /// content update.
        /// </summary>
        private CommandBarPopup popupEncapsulateTool;
        /// <summary>
        /// Passed to the vertex-reduction step so that a reduced polygon can be checked as a zone.
        /// </summary>
        private IZoneValidator zoneValidator;
        /// <summary>
        /// Protected so derived groups can reach the tool popup that this constructor builds.
        /// </summary>
        protected CommandBarPopup popupCreateTool; 

        /// <summary>
        /// Gates both the new-tool button and, together with the group-type check, each encapsulate
        /// entry.
        /// </summary>
        protected abstract bool CanAddTool();

        /// <summary>
        /// The group is fully built here and added to the tab at the end, after derived buttons
        /// have been appended.
        /// </summary>
        protected RibbonGroupCreateGeometry(RibbonTab ribbonTab, string groupId, string groupCaption, IZoneValidator zoneValidator)
        {
            this.zoneValidator = zoneValidator;
            var ribbonGroupCreateTool = new RibbonGroup(groupId, groupCaption);
            ribbonGroupCreateTool.LargeImage = Images.ImageHelper.LoadImage("Tool.png");

            var buttonNewTool = new CommandBarButton("btnSafeMoveNewTool", Translation.TranslatableStrings.Instance.CAPTION_Ribbon_New)
            {
                DefaultEnabled = true,
                LargeImage = Images.ImageHelper.LoadImage("Tool.png"),
                Image = Images.ImageHelper.LoadImage("Tool_16.png"),
            };
            // Re-evaluated each time the ribbon refreshes, so the button follows the current
            // selection and tool count.
            buttonNewTool.UpdateCommandUI += (o, a) =>
            {
                a.Enabled = CanAddTool();
            };
            buttonNewTool.ExecuteCommand += (o, a) =>
            {
                CreateNewTool();
            };

            popupEncapsulateTool = new CommandBarPopup("popupEncapsulateTool", Translation.TranslatableStrings.Instance.CAPTION_Ribbon_Encapsulate)
            {
                Enabled = CommandBarPopupEnableMode.AutoManagedControl,
                Image = Images.ImageHelper.LoadImage("EncapsulateTool.png"),
            };
            // In the Academic feature level no UpdateContent handler is attached, so the
            // encapsulate popup is never filled with mechanism buttons.
            if (ValleTia.GUISupport.AppConfiguration.FeatureLevel != ValleTia.GUISupport.FeatureLevel.Academic)
            {
                popupEncapsulateTool.UpdateContent += (o, a) =>
                {
                    UpdateEncapsulateToolMechanisms();
                };
            }
            // buttonNewTool is both the ClickButton and the first control, so clicking the popup's
            // main face and choosing the menu entry both create an empty tool.
            popupCreateTool = new CommandBarPopup("popupSafeMoveCreateTool", Translation.TranslatableStrings.Instance.CAPTION_Ribbon_Tool)
            {
                Enabled = CommandBarPopupEnableMode.AutoManagedControl,
                LargeImage = Images.ImageHelper.LoadImage("Tool.png"),
                Image = Images.ImageHelper.LoadImage("Tool_16.png"),

                ClickButton = buttonNewTool
            };
            popupCreateTool.Controls.Add(buttonNewTool);
            popupCreateTool.Controls.Add(this.popupEncapsulateTool);

            ribbonGroupCreateTool.Controls.Add(popupCreateTool);

            // This virtual call runs inside the base constructor, before the derived constructor
            // body, so implementations cannot rely on fields that body assigns.
            AddRibbonButtons(ribbonGroupCreateTool);
            ribbonTab.Groups.Add(ribbonGroupCreateTool);
        }

        protected abstract void AddRibbonButtons(RibbonGroup ribbonGroup);

        /// <summary>
        /// An entry is enabled only when the active mechanical unit group is of the valid type and
        /// another tool may be added.
        /// </summary>
        protected virtual void EncapsulateTool_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = IsActiveMechanicalUnitGroupOfValidType() && CanAddTool();
        }

        /// <summary>
        /// Bounding-box corners of every selected GraphicComponent are moved into the task frame;
        /// top and bottom are their z extremes, and polygon is the XY convex hull reduced to the
        /// controller's vertex limit. It returns false with zero heights and a null polygon when no
        /// group is selected, too few points exist, reduction fails or an ArgumentException is
        /// logged.
        /// </summary>
        protected bool TryEncapsulateSelectedObjects(out double top, out double bottom, out SimplePolygon2D polygon)
        {
            // *** TopBottom and creating geometry for the tool ***
            try
            {
                var mechanicalUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;
                if (mechanicalUnitGroup != null)
                {

                    var pointCloud = new List<Vector3>();
                    // GlobalMatrix is a copy that is inverted in place, turning world points into
                    // task-frame coordinates.
                    var inverseTaskFrame = mechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrix;
                    inverseTaskFrame.InvertRigid();
                    foreach (var selection in Selection.SelectedObjects)
                    {
                        if (selection is GraphicComponent gc)
                        {
                            var bbox = gc.GetBoundingBox(false);
                            // Each corner is taken from component-local to world space by the
                            // component's global matrix, then into the task frame, so heights and
                            // the footprint are measured along the task frame's z axis.
                            pointCloud.AddRange(bbox.Corners().Select(p => inverseTaskFrame.MultiplyPoint(gc.Transform.GlobalMatrix.MultiplyPoint(p))));
                        }
                    }
                    // At least two points are needed; a selection without graphic components
                    // leaves the list empty and shows the encapsulation error.
                    if (pointCloud.Count > 1)
                    {
                        top = pointCloud.Max(p => p.z);
                        bottom = pointCloud.Min(p => p.z);

                        // The points are projected onto XY, wrapped in a convex hull and reduced
                        // to at most MaximumVerticesInZones vertices while keeping the added area
                        // small; if the reduction cannot reach the limit, an error is shown.
                        if (pointCloud.ToList().Select(p => new Vector2D(p.x, p.y)).ToList().CalculateConvexHull2D().TryReduceVertexCount_MinimalAreaIncrease(mechanicalUnitGroup.Controller.MaximumVerticesInZones, out var resultPolygon, zoneValidator))
                        {
                            polygon = new SimplePolygon2D(resultPolygon);
                            return true;
                        }
                        else
                        {
                            MockableMessageBox.ShowError(Translation.TranslatableStrings.Instance.ERROR_UnableToReduceNumberOfVertices, Translation.TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        MockableMessageBox.ShowError(Translation.TranslatableStrings.Instance.ERROR_UnableToEncapsulateTheSelectedObjects, Translation.TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                    }
                }
            }
            catch (ArgumentException e)
            {
                ApplicationLogger.LogException(e);
            }
            // All failure paths fall through to here, so callers must check the return value
            // before using the out values.
            top = 0;
            bottom = 0;
            polygon = null;
            return false;
        }

        /// <summary>
        /// Adds an empty tool with the next free id as one undoable action, then selects it;
        /// nothing happens without a selected group.
        /// </summary>
        private void CreateNewTool()
        {
            var mechanicalUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;
            if (mechanicalUnitGroup != null)
            {
                // When every tool id is taken, the user is told that the maximum is reached and no
                // tool is created.
                if (!mechanicalUnitGroup.Tools.Items.TryGetAvailableId(out var availableIndex))
                {
                    MockableMessageBox.Show(Translation.TranslatableStrings.Instance.ERROR_MaxToolsReached,
                        Translation.TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                    return;
                }

                var tool = mechanicalUnitGroup.ConfigurationFactory.CreateEmptyTool(availableIndex);
                // The add runs inside PerformActionWithUndo so that an undo removes the tool;
                // selection is set afterwards, outside the undo step.
                UndoRedoHelper.PerformActionWithUndo(Translation.TranslatableStrings.Instance.UNDO_NewTool,
                    () => mechanicalUnitGroup.Tools.Items.Add(tool));
                SafeMoveSelection.SetSelection(tool);
            }
        }

        /// <summary>
        /// Called when the encapsulate popup updates its content, so its entries reflect the
        /// mechanisms in the station at that moment.
        /// </summary>
        private void UpdateEncapsulateToolMechanisms()
        {
            // populate the encapsulate tool popup only when a station is loaded
            if (Station.ActiveStation == null)
            {
                return;
            }

            // Clearing first keeps buttons from piling up across repeated openings of the popup.
            popupEncapsulateTool.Controls.Clear();

            // Only mechanisms of type Device are listed, which leaves robots and other mechanism
            // types out of the menu.
            var mechanisms = Station.ActiveStation.FindGraphicComponentsByType(typeof(Mechanism)).Select(m => (Mechanism)m).Where(m => m.MechanismType == MechanismType.Device);
            foreach (var mech in mechanisms)
            {
                // The control id is made unique by the mechanism name, and Tag stores the
                // mechanism that the execute handler encapsulates.
                var buttonEncapsulateActiveTool = new CommandBarButton("btnSafeMoveEncapsulateActiveTool_" + mech.Name, mech.Name)
                {
                    DefaultEnabled = true,
                    Tag = mech,
                };
                buttonEncapsulateActiveTool.UpdateCommandUI += EncapsulateTool_UpdateCommandUI;
                buttonEncapsulateActiveTool.ExecuteCommand += btnEncapsulateActiveTool_ExecuteCommand;
                popupEncapsulateTool.Controls.Add(buttonEncapsulateActiveTool);
            }
        }

        /// <summary>
        /// Matches tool data to a mechanism by name without regard to case, accepting either name
        /// contained in the other; for example mechanism "Gripper_A" and tool data "gripper" match
        /// because "GRIPPER_A" contains "GRIPPER".
        /// </summary>
        private ToolDataViewModel GetToolData(TMechanicalUnitGroup mechanicalUnitGroup, Mechanism toolMechanism)
        {
            var toolMechanismName = toolMechanism.Name.ToUpper();
            var tool = mechanicalUnitGroup.TaskToolDataList.Where(t => t.Name.ToUpper().Contains(toolMechanismName) || toolMechanismName.Contains(t.Name.ToUpper()));

            // A match is returned only when it is unique; zero or several candidates give null,
            // and the caller then falls back to Tool0.
            if (tool.Count() == 1)
            {
                return tool.First();
            }

            return null;
        }


        /// <summary>
        /// Encapsulates the mechanism stored in the clicked button's Tag as a new tool of the
        /// selected group, as one undoable step followed by selection.
        /// </summary>
        private void btnEncapsulateActiveTool_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // The handler does nothing unless the active station's active task has an active tool.
            if (Station.ActiveStation?.ActiveTask?.ActiveTool != null)
            {
                if (sender is CommandBarButton btn)
                {
                    var toolMechanism = btn.Tag as Mechanism;
                    if (toolMechanism != null)
                    {
                        var mechanicalUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;
                        if (mechanicalUnitGroup != null)
                        {
                            if (!mechanicalUnitGroup.Tools.Items.TryGetAvailableId(out var availableIndex))
                            {
                                MockableMessageBox.Show(Translation.TranslatableStrings.Instance.ERROR_MaxToolsReached,
                                    Translation.TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                                return;
                            }
                            // The free id is reserved before the tool data lookup, so a full tool
                            // list stops here without a warning about tool data.
                            var toolData = GetToolData(mechanicalUnitGroup, toolMechanism);
                            if (toolData == null)
                            {
                                MockableMessageBox.ShowWarning(Translation.TranslatableStrings.Instance.WARNING_UnableToFindToolsData,
                                    Translation.TranslatableStrings.Instance.CAPTION_WARNING, MessageBoxButton.OK);
                                // Encapsulation still goes ahead with Tool0 after the warning, so
                                // a missing name match does not block creating the tool.
                                toolData = ToolDataViewModel.Tool0;
                            }

                            // The mount point offset lets the factory express the mechanism
                            // geometry relative to its mount point rather than to its own origin.
                            var offset = GetMountPointOffset(toolMechanism);
                            var tool = mechanicalUnitGroup.ConfigurationFactory.EncapsulateTool(availableIndex, toolMechanism, offset, toolData);
                            UndoRedoHelper.PerformActionWithUndo(Translation.TranslatableStrings.Instance.UNDO_EncapsulateToolGeometry,
                                () => mechanicalUnitGroup.Tools.Items.Add(tool));
                            SafeMoveSelection.SetSelection(tool);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a preview of eight encapsulation points for a mechanism, shifted by the mount
        /// point offset, as temporary graphics in the station.
        /// </summary>
        private void TestEncapsulation(MechanicalUnitGroupViewModel mechanicalUnitGroup, Mechanism toolMechanism, Matrix4 offset)
        {
            _ = TemporaryGraphicsGenerator.Factory.GetTemporaryGraphicsGenerator(mechanicalUnitGroup.Controller.SystemId).TryGetMechanism(mechanicalUnitGroup.Robot.MechanicalUnitName, out var robotVisual);

            // Every vertex of the mechanism is moved by the offset before encapsulation, so the
            // points are relative to the mount point.
            var corners = toolMechanism.GetAllVertices().Select(p => offset.MultiplyPoint(p));

            // Note: For some reason the tool logic is reversed, when tool is attached, otherwise the mechanisms coordinate system do not agree
            var taskTool = robotVisual.GetFlanges().First();
            var points = PointToolEncapsulator.EncapsulateTool(corners, 8);

            // An attached mechanism is drawn in the robot's first flange frame, otherwise in the
            // mechanism's own global frame, so the preview follows the mechanism in both cases.
            if (Station.ActiveStation.Attachments.Any(a => a.AttachmentChild == toolMechanism))
                Station.ActiveStation.TemporaryGraphics.DrawPointCloud(taskTool.GlobalMatrix, points.ToArray(), NCSColors.SafetyBlue, 20);
            else
                Station.ActiveStation.TemporaryGraphics.DrawPointCloud(toolMechanism.Transform.GlobalMatrix, points.ToArray(), NCSColors.SafetyBlue, 20);
        }

        /// <summary>
        /// Greedily picks numEncapsulationPoints points that lie far from a sequence of lines
        /// through the origin, drawing each line and each chosen point in m's frame. The colour
        /// list has eight entries, indexed by iteration.
        /// </summary>
        public static IEnumerable<Vector3> EncapsulateTool(IEnumerable<Vector3> points, int numEncapsulationPoints, Matrix4 m)
        {
            var colors = new List<Color>() { NCSColors.Purple, NCSColors.Orange, NCSColors.SafetyBlue, NCSColors.SafetyBlue, NCSColors.SafetyYellow,
                NCSColors.Black, NCSColors.White, NCSColors.Turquoise};

            var encapsulationList = new List<VertexInfo>();
            var remainingVertices = new List<VertexInfo>();
            var index = 0;
            foreach (var p in points)
            {
                remainingVertices.Add(new VertexInfo(p, index++));
            }

            // The first three lines are the z, y and x axes; after each pick, a line through the
            // origin towards the picked point joins the back of the queue, so after three
            // iterations the queue also uses earlier picks' directions.
            var rotationLineQueue = new Queue<RotationLine>();
            rotationLineQueue.Enqueue(new RotationLine { Direction = new Vector3(0, 0, 1), Start = new Vector3() });
            rotationLineQueue.Enqueue(new RotationLine { Direction = new Vector3(0, 1, 0), Start = new Vector3() });
            rotationLineQueue.Enqueue(new RotationLine { Direction = new Vector3(1, 0, 0), Start = new Vector3() });

            VertexInfo previousVertexInfo = null;
            // remainingVertices is never shrunk, so every iteration scores all index points.
            for (int i=0; i< numEncapsulationPoints; i++)
            {
                var currentLine = rotationLineQueue.Dequeue();

                var currentColor = colors[i];
                // The drawn segment runs from one unit behind Start to two units ahead along
                // Direction, mapped through m.
                var arr = m.MultiplyPoint(currentLine.Start - currentLine.Direction);
                var arr2 = m.MultiplyPoint(currentLine.Start + currentLine.Direction * 2);
                Station.ActiveStation.TemporaryGraphics.DrawLine(arr, arr2, 2, currentColor);

                if (previousVertexInfo != null)
                {
                    // The most recently picked vertex stores the distance from every point to the
                    // line of the current iteration, filled in j order so Distances[j] belongs to
                    // point j.
                    previousVertexInfo.Distances = new List<double>(index);
                }

                double maxFitness = double.MinValue;
                int maxFitnessIndex = 0;
                Vector3 normalizedDistanceToLine = new Vector3();
                // normalizedDistanceToLine is the vector from a point to its projection on the
                // line; the projection needs Direction to be of unit length, which holds for the
                // axes and for normalized pick directions.
                for (int j = 0; j < index; j++)
                {
                    // Calculate X
                    normalizedDistanceToLine = currentLine.Start + currentLine.Direction * (currentLine.Direction.Dot(remainingVertices[j].Point - currentLine.Start))
                        - remainingVertices[j].Point;

                    // Update distances (add the distance to lines from the previous ones)
                    if (previousVertexInfo != null)
                    {
                        previousVertexInfo.Distances.Add(normalizedDistanceToLine.Length());
                    }

                    // Calculate fitness
                    double distanceDifferenceSum = 1;
                    // Sums the absolute pairwise differences of stored distances for point j
                    // across the picked vertices, starting from 1 so the divisor is never zero.
                    for (int k = 0; k < encapsulationList.Count; k++)
                    {
                        for (int l = k+1; l < encapsulationList.Count; l++)
                        {
                            distanceDifferenceSum += Math.Abs(encapsulationList[k].Distances[j] - encapsulationList[l].Distances[j]);
                        }
                    }


                    var currentFitness = 0.0;
                    if (previousVertexInfo != null)

                    {
                        // Fitness is the mean stored distance for point j divided by that sum; for
                        // stored distances 3 and 5 the sum is 1 + 2 = 3 and the fitness is 4 / 3,
                        // so points far from earlier lines and evenly far from them score highest.
                        currentFitness = encapsulationList.Sum(e => e.Distances[j]) / encapsulationList.Count / distanceDifferenceSum;
                    }
                    else
                    {
                        // In the first iteration nothing has been picked, so fitness is just the
                        // distance from the z axis and the point farthest from it wins.
                        currentFitness = normalizedDistanceToLine.Length();
                    }


                    if (currentFitness > maxFitness)
                    {
                        maxFitness = currentFitness;
                        maxFitnessIndex = j;
                    }
                }

                // The new line's direction is the picked point's position vector normalized, so it
                // runs from the origin through that point.
                normalizedDistanceToLine = remainingVertices[maxFitnessIndex].Point;
                normalizedDistanceToLine.Normalize();

                rotationLineQueue.Enqueue(new RotationLine { Direction = normalizedDistanceToLine, Start = new Vector3() });
                previousVertexInfo = remainingVertices[maxFitnessIndex];
                encapsulationList.Add(previousVertexInfo);
                Station.ActiveStation.TemporaryGraphics.DrawPointCloud(m, new Vector3[] { previousVertexInfo.Point }, currentColor, 20f);
            }


            // Points come back in the order they were picked.
            return encapsulationList.Select(p => p.Point).ToArray();
        }

        /// <summary>
        /// Pairs a point with its input index and, once picked, the distances of all points to one
        /// line.
        /// </summary>
        private class VertexInfo
        {
            public int Index { get; private set; }
            public Vector3 Point { get; private set; }
            /// <summary>
            /// Distance of the point from the origin.
            /// </summary>
            public double Length { get; private set; }
            /// <summary>
            /// Left null until the vertex is picked and the following iteration fills it.
            /// </summary>
            public List<double> Distances { get; set; }

            public VertexInfo(Vector3 point, int index)
            {
                Index = index;
                Point = point;
                Length = point.Length();
            }
        }

        private struct ExtremePointDistance
        {
            public int Index { get; set; }   
            public double distance { get; set; }   
        }

        private struct ExtremePointRelation
        {
            public VertexInfo Target { get; set; }
            public double Distance { get; set; }
        }

        /// <summary>
        /// An infinite line through Start along Direction; EncapsulateTool always starts its lines
        /// at the origin.
        /// </summary>
        private struct RotationLine
        {
            public Vector3 Direction { get; set; }
            public Vector3 Start { get; set; }
        }

        /// <summary>
        /// Returns the inverse of the first MountPoint frame's matrix, so that a point at the mount
        /// point maps to the origin; for example, a mount frame translated 100 along z yields an
        /// offset translating by -100.
        /// </summary>
        static Matrix4 GetMountPointOffset(IAttachableChild attachChild)
        {
            if (attachChild is GraphicComponent gc)
            {
                foreach (var frame in gc.Frames)
                {
                    if (frame.FrameType == FrameType.MountPoint)
                    {
                        // The frame's Transform.Matrix is copied into m and then inverted in
                        // place.
                        var m = frame.Transform.Matrix;
                        m.InvertRigid();
                        return m;
                    }
                }
            }
            // Components without a MountPoint frame, and children that are not GraphicComponents,
            // get no offset.
            return Matrix4.Identity;
        }
    }
}
