/*
 * Edit behavior for a zone, a polygon footprint with top and bottom heights. It builds the zone's
 * handles: move arrows along Z, X and Y, one expand/contract node, one rotation ring, a resize
 * node per vertex, a resize node per edge between consecutive vertices, and top and bottom lid
 * resize nodes. Double-clicking inserts a vertex on the nearest polygon edge as one undoable
 * action, provided the controller's vertex limit allows it and the new polygon validates. A change
 * in the vertex count rebuilds the nodes, and undo support stores the zone as a ZoneBackup.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.GUI;
using SafeMoveCommon.Math;
using SafeMoveCommon.UndoRedo;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.Zone
{
    class ZoneEditBehavior : FreehandEditBehaviorBase<ZoneViewModel>
    {
        /// <summary>
        /// Vertex count from the last time the nodes were built. Vertices_CollectionChanged
        /// compares against it, so collection changes that keep the count do not rebuild the nodes.
        /// </summary>
        private int numVerticesInZone;

        public ZoneEditBehavior(ZoneViewModel viewModel, ZoneGeometry geometry) : base(viewModel, geometry)
        {
            // Removed in Dispose before base disposal.
            viewModel.Vertices.CollectionChanged += Vertices_CollectionChanged;
        }

        public override void Dispose()
        {
            viewModel.Vertices.CollectionChanged -= Vertices_CollectionChanged;
            base.Dispose();
        }

        protected override void DrawMoveNodes()
        {
            // Each move arrow passes the same color as both its normal and selected color.
            ZoneMoveNode moveZ = new ZoneMoveNode(viewModel, System.Drawing.Color.Blue,
                                                  System.Drawing.Color.Blue, new Vector3(0, 0, 1));
            editNodes.Add(moveZ);

            ZoneMoveNode moveX = new ZoneMoveNode(viewModel, System.Drawing.Color.Red,
                                                  System.Drawing.Color.Red, new Vector3(1, 0, 0));
            editNodes.Add(moveX);

            ZoneMoveNode moveY = new ZoneMoveNode(viewModel, System.Drawing.Color.Green,
                                                  System.Drawing.Color.Green, new Vector3(0, 1, 0));
            editNodes.Add(moveY);
        }

        protected override void DrawResizeNodes()
        {
            ZoneExpandContractEditNode extend = new ZoneExpandContractEditNode(viewModel);
            editNodes.Add(extend);
        }

        protected override void DrawRotateNodes()
        {
            // Zones get only one rotation node.
            ZoneRotateEditNode rotateZ = new ZoneRotateEditNode(viewModel);
            editNodes.Add(rotateZ);
        }

        protected override void DrawEditNodesInternal()
        {
            // Recorded before the nodes are built so the collection handler can tell when the
            // count has changed.
            numVerticesInZone = viewModel.Vertices.Count;
            IZoneValidator zoneValidator = viewModel.ZoneValidator;

            System.Drawing.Color linksColor = System.Drawing.Color.LightSteelBlue;
            System.Drawing.Color selectedColor = System.Drawing.Color.Red;
            const double radius = 0.01;

            for (int i = 0; i < numVerticesInZone; i++)
            {
                ZoneEditNodeBase resizeEditNode = new ZoneVertexResizeNode(viewModel, linksColor, selectedColor,
                                                                           radius, i, zoneValidator);
                editNodes.Add(resizeEditNode);
            }

            linksColor = System.Drawing.Color.LimeGreen;

            for (int i = 0; i < numVerticesInZone; i++)
            {
                // Edge i joins vertex i to vertex (i + 1) mod count, so the last edge closes the
                // polygon. With 4 vertices the edges are 0-1, 1-2, 2-3 and 3-0. With no vertices,
                // neither loop runs.
                ZoneEditNodeBase resizeEdgeEditNode = new ZoneFaceResizeNode(viewModel, linksColor,
                                                                             selectedColor, radius, i, (i + 1) % numVerticesInZone,
                                                                             zoneValidator);
                editNodes.Add(resizeEdgeEditNode);
            }

            // Both lid nodes get every vertex index from 0 to count − 1.
            ZoneEditNodeBase resizeLid =
                new ZoneLidResizeNode(viewModel, linksColor, selectedColor, radius,
                                      Enumerable.Range(0, numVerticesInZone), ZoneLidResizeNode.HeightResizeDirection.Top);
            editNodes.Add(resizeLid);

            ZoneEditNodeBase resizeLidBottom =
                new ZoneLidResizeNode(viewModel, linksColor, selectedColor, radius,
                                      Enumerable.Range(0, numVerticesInZone), ZoneLidResizeNode.HeightResizeDirection.Bottom);
            editNodes.Add(resizeLidBottom);

            // The base step runs after all zone-specific nodes are in editNodes.
            base.DrawEditNodesInternal();
        }

        public override void MouseDoubleClick(object sender, MouseEventArgs e)
        {
            //If there is no polygon, could not have gotten this event
            if (viewModel.Polygon == null) { return; }

            // The insert is refused when one more vertex would exceed the controller maximum. With
            // a limit of 8 and 8 vertices, 9 > 8 shows the error.
            if (viewModel.Vertices.Count() + 1 > viewModel.MechanicalUnitGroup.Controller.MaximumVerticesInZones)
            {
                MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_MaxZoneVerticesReached,
                                             TranslatableStrings.Instance.CAPTION_ERROR, System.Windows.MessageBoxButton.OK);
                return;
            }

            //Get the click point and cast a world ray in taskframe
            Ray clickRay = GraphicControl.ActiveGraphicControl.RayFromPoint(e.X, e.Y);
            Vector2D point;
            Vector3 pointWorld;
            // The ray is intersected at the zone's Top value; point receives the 2D result and
            // pointWorld the 3D one.
            if (!ZoneEditNodeBase.GetPlaneIntersectionPoint(geometry.Mechanism, viewModel, viewModel.Top, clickRay, out point, out pointWorld))
            {
                //Click point is not in valid coordinates
                return;
            }

            var polygon = viewModel.Polygon;

            //Check all polygon edges, and see which one is closest to the clicking point
            double closest = double.MaxValue;
            Vector2D closestPoint = new Vector2D();
            Vector2D closerNormal = new Vector2D();
            int insertIndex = -1;

            // An edge counts only when the closest point falls perpendicularly on it, and the
            // smallest dist wins. insertIndex takes the edge's end index, so the new vertex lands
            // between the edge's two ends. If no edge qualifies, insertIndex stays −1 and the
            // error path runs.
            foreach (var edge in polygon.GetEdges())
            {
                bool perpendicular;
                Vector2D close = edge.Line.ClosestPerpendicularPoint(point, out perpendicular);
                double dist = (point - close).LengthSqrt;
                if (perpendicular && dist < closest)
                {
                    closest = dist;
                    closestPoint = close;
                    insertIndex = edge.EndIndex;
                    closerNormal = edge.Line.CounterClockwiseNormal;
                }
            }

            // Check that the resulting zone is valid
            bool valid = false;
            string error = "";
            if (insertIndex >= 0)
            {
                // Add a small margin to clickPoint in order to avoid passing validation in vertical planar objects
                closestPoint += closerNormal * 0.001;

                // Add vertex in validation process
                List<Vector2D> newPolygon = polygon.Points.ToList();
                // The candidate is built on a new list from ToList, so a rejected vertex never
                // reaches the view model. Example: for edge 2→3 in a 4-point polygon, the point
                // becomes index 3 and the old vertex 3 moves to 4.
                newPolygon.Insert(insertIndex, closestPoint);

                // Validate the new zone
                if (viewModel.ZoneValidator.Validate(newPolygon, out error) == ValidationStatus.Valid)
                {
                    // Insert
                    UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_InsertVertex,
                                                         () =>
                    {
                        // valid is set only once this insert action has run.
                        viewModel.Vertices.Insert(insertIndex, new ZoneVertex(viewModel, closestPoint));
                        valid = true;
                    }, false);
                }
            }

            // If the zone is not valid, show the corresponding error dialog
            if (!valid)
            {
                // If there is no specified error, give default error
                if (string.IsNullOrEmpty(error))
                {
                    // The validator may fail without a message, and no validation happens when no
                    // edge qualified; in either case the generic message is used.
                    error = TranslatableStrings.Instance.ERROR_UnableToInsertVertex;
                }

                // Show error.
                MockableMessageBox.ShowError(error, TranslatableStrings.Instance.CAPTION_ERROR, System.Windows.MessageBoxButton.OK);
            }
        }

        protected override object CreateViewModelBackup(ZoneViewModel viewModel)
        {
            // The backup is a ZoneBackup taken from the current view model, and CreateUndoChange
            // expects exactly this type.
            return new ZoneBackup(viewModel);
        }

        protected override RobotStudio.API.Core.IUndoChange CreateUndoChange(ZoneViewModel viewModel, object viewModelBackup)
        {
            // Any object that is not a ZoneBackup, including null, throws ArgumentException.
            ZoneBackup backup = viewModelBackup as ZoneBackup;
            if (backup == null)
            {
                throw new ArgumentException("viewModelBackup is not of the correct type");
            }
            else
            {
                return new ZoneUndoChange(viewModel, backup);
            }
        }

        private void Vertices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only a change in vertex count rebuilds the nodes, because each vertex and edge node
            // is built for fixed indices.
            if (viewModel.Vertices.Count != numVerticesInZone)
            {
                DrawEditNodes();
            }
        }
    }
}
