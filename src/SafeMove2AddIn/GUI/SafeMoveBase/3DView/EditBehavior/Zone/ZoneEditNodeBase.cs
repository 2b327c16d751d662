/*
 * Shared base for zone edit handles. It maps a mouse ray onto the horizontal plane through the
 * zone's outline at a given task-frame height, and turns zone view-model notifications into three
 * abstract hooks. Subclasses call GetPolygonIntersectionPoint while dragging and implement
 * HeightValueChanged, VerticesChanged and VertexChanged to redraw their graphics. The constructor
 * subscribes to the vertex collection and to per-vertex changes, and Dispose unsubscribes. Each
 * handler does nothing once the node is disposed, so events that arrive after disposal reach no
 * hook.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.GraphicGenerators;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon;
using SafeMoveCommon.Events;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.Math;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.Zone
{
    internal abstract class ZoneEditNodeBase : EditNodeBase<ZoneViewModel>
    {
        protected abstract void HeightValueChanged();
        protected abstract void VerticesChanged();
        protected abstract void VertexChanged(ISet<ZoneVertex> changedVertices);

        /// <summary>
        /// Needs three points whose X or Y differ by at least Constants.EPS. A vertex that matches
        /// an earlier pick on both coordinates within EPS is skipped, and the first three distinct
        /// vertices in list order are used. With fewer than three distinct vertices, including an
        /// empty zone, it returns false and sets both outs to default. Example: vertices
        /// (0,0),(0,0),(1,0),(1,1) give the points (0,0),(1,0),(1,1).
        /// </summary>
        public static bool GetPlaneIntersectionPoint(Mechanism robotMechanism, ZoneViewModel zone, double z, Ray ray, out Vector2D intersectionPoint2D, out Vector3 intersectionPoint)
        {
            // the only important is that we have three points on the plane

            // first let's find three different points on the plane
            Vector2D[] points = new Vector2D[3];
            int index = 0;
            foreach (Vector2D point2D in zone.GetVector2DVertices())
            {
                bool equal = false;
                for (int i = 0; i < index; i++)
                {
                    equal |= Math.Abs(point2D.X - points[i].X) < Constants.EPS && Math.Abs(point2D.Y - points[i].Y) < Constants.EPS;
                }

                if (!equal)
                {
                    points[index++] = point2D;
                }

                if (index >= 3)
                {
                    break;
                }
            }

            if (index < 3)
            {
                intersectionPoint2D = default(Vector2D);
                intersectionPoint = default(Vector3);
                return false;
            }

            return GetPlaneIntersectionPoint(robotMechanism, points[0], points[1], points[2], z, ray, out intersectionPoint2D, out intersectionPoint);
        }

        /// <summary>
        /// Lifts the three 2D points to height z and builds a plane through them. The hit is
        /// converted back to the task frame, and only its X and Y go into intersectionPoint2D,
        /// while intersectionPoint stays in world coordinates.
        /// </summary>
        public static bool GetPlaneIntersectionPoint(Mechanism robotMechanism, Vector2D p1, Vector2D p2, Vector2D p3, double z, Ray ray, out Vector2D intersectionPoint2D, out Vector3 intersectionPoint)
        {
            Vector3[] pointsOnPlane = new Vector3[]
                {
                    TaskFramePointToWorld(robotMechanism, p1, z),
                    TaskFramePointToWorld(robotMechanism, p2, z),
                    TaskFramePointToWorld(robotMechanism, p3, z)
                };

            Plane plane = new Plane(pointsOnPlane[0], pointsOnPlane[1], pointsOnPlane[2]);
            // The ray is passed as a segment from its origin to 1e7 direction lengths along it. On
            // a miss, intersectionPoint keeps whatever Intersect wrote, and only
            // intersectionPoint2D is reset here.
            if (plane.Intersect(ray.origin, ray.origin + ray.direction * 1e7, out intersectionPoint))
            {
                Vector3 intersectionInTaskFrame = WorldPointToTaskFrame(robotMechanism, intersectionPoint);
                intersectionPoint2D = new Vector2D(intersectionInTaskFrame.x, intersectionInTaskFrame.y);
                return true;
            }

            intersectionPoint2D = default(Vector2D);
            return false;
        }

        public ZoneEditNodeBase(ZoneViewModel viewModel, Color color, Color selectedColor)
            : base(viewModel, color, selectedColor, JointAttachmentInfo.None)
        {
            ViewModel.Vertices.CollectionChanged += Points_CollectionChanged;
            ViewModel.VertexChanged += Zone_VertexChanged;
        }

        public override void Dispose()
        {
            base.Dispose();

            ViewModel.Vertices.CollectionChanged -= Points_CollectionChanged;
            ViewModel.VertexChanged -= Zone_VertexChanged;
        }

        protected bool GetPolygonIntersectionPoint(double z, Ray ray, out Vector2D intersectionPoint2D, out Vector3 intersectionPoint)
        {
            return GetPlaneIntersectionPoint(Mechanism, ViewModel, z, ray, out intersectionPoint2D, out intersectionPoint);
        }

        /// <summary>
        /// Moves the graphic without touching its rotation: the matrix is read, only its
        /// translation is replaced, and it is written back. The label gets the same matrix so it
        /// follows the handle. Does nothing before a graphic exists.
        /// </summary>
        protected void SetPosition(Vector3 pos)
        {
            if (Graphic != null)
            {
                Matrix4 matrix = Graphic.Matrix;
                matrix.Translation = pos;
                Graphic.Matrix = matrix;

                if (LabelGraphic != null)
                {
                    LabelGraphic.Matrix = matrix;
                }
            }
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            // Only Top and Bottom changes reach HeightValueChanged; other property changes are
            // ignored here.
            if (e.PropertyName.Equals("Top") || e.PropertyName.Equals("Bottom"))
            {
                HeightValueChanged();
            }
        }

        private void Points_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsDisposed)
            {
                VerticesChanged();
            }
        }

        private void Zone_VertexChanged(object sender, SetEventArgs<ZoneVertex> e)
        {
            if (!IsDisposed)
            {
                VertexChanged(e.Items);
            }
        }
    }
}
