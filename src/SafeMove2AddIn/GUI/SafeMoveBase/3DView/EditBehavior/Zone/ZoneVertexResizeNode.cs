/*
 * Drag handle on one zone vertex at the zone's Top height. Dragging casts the mouse ray onto the
 * plane at Top, can lock one axis, writes the vertex position directly and refreshes a label with
 * the vertex number and coordinates. Unlike the other zone handles it can be removed, which
 * deletes its vertex while leaving at least four. The sphere is created once and moved afterwards.
 * It is redrawn on height or own-vertex changes and hidden when the list no longer reaches its
 * index.
 */
using System.Collections.Generic;
using System.Drawing;
using ABB.Robotics.Math;
using static RobotStudio.API.Internal.QuantityEx;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.GraphicGenerators;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.Math;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.Zone
{
    internal class ZoneVertexResizeNode : ZoneEditNodeBase
    {
        private IZoneValidator zoneValidator;

        public double Radius { get; private set; }
        public int VertexIndex { get; private set; }

        public override bool CanBeRemoved { get { return true; } }
        public override string UndoName { get { return Translation.TranslatableStrings.Instance.UNDO_ZoneVertexResize; } }

        public override string RemoveUndoRedoName { get { return Translation.TranslatableStrings.Instance.UNDO_DeleteZoneVertex; } }

        public ZoneVertexResizeNode(ZoneViewModel viewModel, Color color, Color selectedColor, double radius,
            int vertexIndex, IZoneValidator zoneValidator) : base(viewModel, color, selectedColor)
        {
            this.Radius = radius;
            this.zoneValidator = zoneValidator;
            this.VertexIndex = vertexIndex;
            DrawGraphic();
        }

        public override void PerformResize(Point mousePos, AxisToMove axisToMove)
        {
            Ray ray = ABB.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.RayFromPoint(mousePos.X, mousePos.Y);

            Vector3 worldPoint;
            Vector2D vector2D;
            if (GetPolygonIntersectionPoint(ViewModel.Top, ray, out vector2D, out worldPoint))
            {
                Vector3 pointInTaskFrame = WorldPointToTaskFrame(worldPoint);
                Vector2D pos = new Vector2D(pointInTaskFrame.x, pointInTaskFrame.y);
                // An axis lock keeps the other coordinate from the current vertex. Example: with
                // vertex (1,1) and hit (3,4), MOVEX gives (3,1), MOVEY gives (1,4), and any other
                // value gives (3,4).
                if (axisToMove == AxisToMove.MOVEY) pos.X = ViewModel.Vertices[VertexIndex].Vector2D.X;
                if (axisToMove == AxisToMove.MOVEX) pos.Y = ViewModel.Vertices[VertexIndex].Vector2D.Y;

                ViewModel.Vertices[VertexIndex].Vector2D = pos;

                DrawLabelVertexPosition();
            }
        }

        public override bool Remove()
        {
            // Refuses removal at four vertices or fewer, so this method never takes a zone below
            // four. Example: five vertices allow one removal, leaving four, and the next attempt
            // returns false.
            if (ViewModel.Vertices.Count <= 4)
            {
                return false;
            }

            // Removing raises CollectionChanged, so each subscribed node's VerticesChanged runs.
            // Vertex and face handles whose index now lies past the end then hide their sphere.
            ViewModel.Vertices.RemoveAt(VertexIndex);

            return true;
        }

        public override void Selected()
        {
            DrawLabelVertexPosition();
            base.Selected();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void CreateTemporaryGraphics()
        {
            if (Graphic == null)
            {
                RebuildGraphic();
            }
            else
            {
                Vector2D vector2D = ViewModel.Vertices[VertexIndex].Vector2D;
                Vector3 worldPoint = TaskFramePointToWorld(vector2D, ViewModel.Top);
                SetPosition(worldPoint);
            }

            base.CreateTemporaryGraphics();
        }

        protected override void HeightValueChanged()
        {
            DrawGraphic();
        }

        protected override void VerticesChanged()
        {
            // Example: index 4 needs at least five vertices, so after a removal leaves four, this
            // handle is hidden.
            if (ViewModel.Vertices.Count < VertexIndex + 1)
            {
                Graphic.Visible = false;
                return;
            }

            DrawGraphic();
        }

        protected override void VertexChanged(ISet<ZoneVertex> changedVertices)
        {
            if (changedVertices.Contains(ViewModel.Vertices[VertexIndex]))
            {
                DrawGraphic();
            }
        }

        private void RebuildGraphic()
        {
            // Any earlier sphere is deleted before a new one is drawn, so this node leaves no
            // stale sphere behind.
            if (Graphic != null)
            {
                Graphic.Delete();
            }

            Vector2D vector2D = ViewModel.Vertices[VertexIndex].Vector2D;
            Vector3 worldPoint = TaskFramePointToWorld(vector2D, ViewModel.Top);
            Graphic = TemporaryGraphicsGenerator.DrawSphere(worldPoint, Radius, OriginalColor);
            Graphic.FixedSize = true;
        }

        private void DrawLabelVertexPosition()
        {
            ZoneVertex vertex = ViewModel.Vertices[VertexIndex];
            Vector3 pos = TaskFramePointToWorld(vertex.Vector2D, ViewModel.Top);
            // The label shows the vertex number, then X and Y converted from SI into the active
            // length unit, then that unit's name.
            DrawLabel(pos, string.Format(
                "{0} ({1:0.00},{2:0.00}) ({3})",
                vertex.VertexNumber,
                Length.ActiveMeasuringUnit.ConvertFromSIToDisplayString(vertex.X),
                Length.ActiveMeasuringUnit.ConvertFromSIToDisplayString(vertex.Y),
                Length.ActiveMeasuringUnit.DisplayName), false);
        }
    }
}
