/*
 * Drag handle at the zone's centroid on its top or bottom face, chosen by ResizeDirection, that
 * changes only that height. Dragging finds the point on the zone's vertical centroid line closest
 * to the mouse ray and writes its task-frame z to Top or Bottom. The base routes Top and Bottom
 * changes to HeightValueChanged, which redraws the sphere at the new height. Because the centroid
 * depends on all vertices, every vertex or list change also redraws it.
 */
using System.Collections.Generic;
using System.Drawing;
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.Math;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.Zone
{
    internal class ZoneLidResizeNode : ZoneEditNodeBase
    {
        private HashSet<int> affectedVertexIndices;

        public HeightResizeDirection ResizeDirection { get; private set; }
        public double Radius { get; private set; }

        public override string RemoveUndoRedoName { get { return string.Empty; } }

        public ZoneLidResizeNode(ZoneViewModel viewModel, Color color, Color selectedColor, double radius,
            IEnumerable<int> affectedVertexIndices, HeightResizeDirection resizeDirection)
            : base(viewModel, color, selectedColor)
        {
            this.Radius = radius;
            this.affectedVertexIndices = new HashSet<int>(affectedVertexIndices);
            this.ResizeDirection = resizeDirection;
            DrawGraphic();
        }

        public override void PerformResize(Point mousePos, AxisToMove axisToMove)
        {
            Ray ray = ABB.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.RayFromPoint(mousePos.X, mousePos.Y);

            Vector2D centroid = ViewModel.GetCentroid();
            Vector3 zoneSegmentStart = TaskFramePointToWorld(centroid, ViewModel.Bottom);
            Vector3 zoneSegmentEnd = TaskFramePointToWorld(centroid, ViewModel.Top);
            // The line runs through the centroid from the bottom to the top of the zone, so the
            // closest point on it differs from the handle only in task-frame z. Example: if the
            // mouse ray passes nearest the line at task-frame height 1.5, Top or Bottom becomes
            // 1.5.
            Ray zoneRay = new Ray(zoneSegmentStart, zoneSegmentEnd - zoneSegmentStart);
            Vector3 closestPointOnRay, closestPointOnZoneRay;
            if (ray.ClosestPoint(zoneRay, out closestPointOnRay, out closestPointOnZoneRay))
            {
                Vector3 closestPointInTaskFrame = WorldPointToTaskFrame(closestPointOnZoneRay);
                // Any other direction value leaves the zone unchanged.
                switch (ResizeDirection)
                {
                    case HeightResizeDirection.Top:
                        ViewModel.Top = closestPointInTaskFrame.z;
                        break;
                    case HeightResizeDirection.Bottom:
                        ViewModel.Bottom = closestPointInTaskFrame.z;
                        break;
                }
            }
        }

        public override bool CanBeRemoved { get { return false; } }
        public override string UndoName { get { return Translation.TranslatableStrings.Instance.UNDO_Edit_ZoneHeight; } }
        /// <summary>
        /// CanBeRemoved is false, and Remove throws if it is called anyway.
        /// </summary>
        public override bool Remove()
        {
            throw new System.InvalidOperationException();
        }

        protected override void CreateTemporaryGraphics()
        {
            // The sphere's height is Top or Bottom, depending on which face this handle edits.
            double distance = ResizeDirection == HeightResizeDirection.Top ? ViewModel.Top : ViewModel.Bottom;
            Vector2D centroid = ViewModel.GetCentroid();
            Vector3 worldPoint = TaskFramePointToWorld(centroid, distance);
            if (Graphic == null)
            {
                Graphic = TemporaryGraphicsGenerator.DrawSphere(worldPoint, Radius, OriginalColor);
                Graphic.FixedSize = true;
            }
            else
            {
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
            DrawGraphic();
        }

        /// <summary>
        /// Redraws for any changed vertex, not only particular ones, because the centroid moves
        /// with each of them.
        /// </summary>
        protected override void VertexChanged(ISet<ZoneVertex> changedVertices)
        {
            DrawGraphic();
        }

        public enum HeightResizeDirection
        {
            Top,
            Bottom
        }
    }
}
