/*
 * Drag handle at the middle of one side face of a zone, between vertices VertexIndex1 and
 * VertexIndex2. Dragging casts the mouse ray onto the plane at the zone's mid height and shifts
 * that edge so its midpoint lands on the hit, keeping the edge's length and direction. The sphere
 * is created once and moved afterwards. It is redrawn when the height changes, when the vertex
 * list changes, or when either of its two vertices changes, and it is hidden when the list shrinks
 * below its indices.
 */
using System;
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
    internal class ZoneFaceResizeNode : ZoneEditNodeBase
    {
        private IZoneValidator zoneValidator;

        public int VertexIndex1 { get; private set; }
        public int VertexIndex2 { get; private set; }
        public double Radius { get; private set; }

        public ZoneFaceResizeNode(ZoneViewModel viewModel, Color color, Color selectedColor, double radius,
            int vertexIndex1, int vertexIndex2, IZoneValidator zoneValidator) : base(viewModel, color, selectedColor)
        {
            this.Radius = radius;
            this.zoneValidator = zoneValidator;
            this.VertexIndex1 = vertexIndex1;
            this.VertexIndex2 = vertexIndex2;
            DrawGraphic();
        }

        public override bool CanBeRemoved { get { return false; } }
        public override string UndoName { get { return Translation.TranslatableStrings.Instance.UNDO_ZoneFaceResize; } }

        public override string RemoveUndoRedoName { get { return string.Empty; } }
        public override bool Remove()
        {
            throw new InvalidOperationException();
        }

        public override void PerformResize(Point mousePos, AxisToMove axisToMove)
        {
            Vector3 worldPoint;
            Vector2D vector2D;
            Ray ray = ABB.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.RayFromPoint(mousePos.X, mousePos.Y);

            if (GetPolygonIntersectionPoint(ViewModel.Bottom + ViewModel.Height / 2, ray, out vector2D, out worldPoint))
            {
                Vector2D v1 = ViewModel.Vertices[VertexIndex1].Vector2D;
                // Half the edge vector, which is added and subtracted around the hit so the edge
                // keeps its shape. Example: edge (0,0)-(2,0) dragged to (1,3) gives vector (1,0)
                // and new ends (0,3) and (2,3).
                Vector2D vector = (ViewModel.Vertices[VertexIndex2].Vector2D - v1) * 0.5;
                Vector2D[] vertices = ViewModel.GetVector2DVertices();
                vertices[VertexIndex1] = vector2D - vector;
                vertices[VertexIndex2] = vector2D + vector;

                // Both moved vertices go in one SetVertices call under a single undo name; the
                // other entries of the copied array are not written back.
                ViewModel.SetVertices(new int[] { VertexIndex1, VertexIndex2 }, new Vector2D[] { vertices[VertexIndex1], vertices[VertexIndex2] }, UndoName);
            }
        }

        protected override void CreateTemporaryGraphics()
        {
            Vector2D vector2D1 = ViewModel.Vertices[VertexIndex1].Vector2D;
            Vector2D vector2D2 = ViewModel.Vertices[VertexIndex2].Vector2D;
            // The sphere sits halfway between the first vertex at Top and the second vertex at
            // Bottom, which is the centre of the side face. Example: with Top 2 and Bottom 0 it
            // sits at height 1, midway along the edge.
            Vector3 worldPoint1 = TaskFramePointToWorld(vector2D1, ViewModel.Top);
            Vector3 worldPoint2 = TaskFramePointToWorld(vector2D2, ViewModel.Bottom) - worldPoint1;
            Vector3 pos = worldPoint1 + worldPoint2 * 0.5;

            if (Graphic == null)
            {
                Graphic = TemporaryGraphicsGenerator.DrawSphere(pos, Radius, OriginalColor);
                Graphic.FixedSize = true;
            }
            else
            {
                SetPosition(pos);
            }

            base.CreateTemporaryGraphics();
        }

        protected override void HeightValueChanged()
        {
            DrawGraphic();
        }

        protected override void VerticesChanged()
        {
            // Both indices must still exist. With indices 3 and 0 the list needs at least four
            // entries; otherwise the handle is hidden instead of redrawn.
            if (ViewModel.Vertices.Count < Math.Max(VertexIndex1, VertexIndex2) + 1)
            {
                Graphic.Visible = false;
                return;
            }

            DrawGraphic();
        }

        protected override void VertexChanged(ISet<ZoneVertex> changedVertices)
        {
            if (changedVertices.Contains(ViewModel.Vertices[VertexIndex1]) || changedVertices.Contains(ViewModel.Vertices[VertexIndex2]))
            {
                DrawGraphic();
            }
        }
    }
}
