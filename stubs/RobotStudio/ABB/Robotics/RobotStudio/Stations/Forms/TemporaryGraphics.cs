// Stand-in for RobotStudio's SDK: temporary graphics (TemporaryGraphic, TemporaryGraphicCollection), kept in memory.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    /// <summary>
    /// One drawn item; Matrix places it relative to the component it is attached to (world if none).
    /// </summary>
    public class TemporaryGraphic
    {
        private readonly TemporaryGraphicCollection collection;

        internal TemporaryGraphic(TemporaryGraphicCollection collection, Matrix4 matrix, Color color)
        {
            this.collection = collection;
            Matrix = matrix;
            Color = color;
        }

        public Matrix4 Matrix { get; set; }
        public Color Color { get; set; }
        public bool FixedSize { get; set; }
        public bool Pickable { get; set; } = true;
        public bool Topmost { get; set; }
        public bool Visible { get; set; } = true;
        public GraphicComponent AttachedTo { get; private set; }

        public Matrix4 GlobalMatrix => AttachedTo == null ? Matrix : AttachedTo.Transform.GlobalMatrix * Matrix;

        /// <summary>From now on Matrix is relative to the target and the graphic follows it.</summary>
        public void Attach(GraphicComponent target) => AttachedTo = target;

        public void Delete() => collection.Remove(this);
    }

    /// <summary>The temporary graphics of a station or a 3D view, in drawing order.</summary>
    public class TemporaryGraphicCollection : IEnumerable<TemporaryGraphic>
    {
        private readonly List<TemporaryGraphic> items = new List<TemporaryGraphic>();

        public int Count => items.Count;

        /// <summary>
        /// Each Draw method in this stub only records a placement matrix and a color and ignores
        /// sizes, widths, angles, points, mesh and text, so nothing is rendered, unlike
        /// RobotStudio, which draws the shape in the 3D view.
        /// </summary>
        public TemporaryGraphic DrawArc(Matrix4 center, double radius, double startAngle, double endAngle, double width, Color color) =>
            Add(center, color);

        public TemporaryGraphic DrawArrow(Vector3 start, Vector3 end, double tipLength, double width, Color color) =>
            Add(Matrix4.Identity, color);

        public TemporaryGraphic DrawCone(Matrix4 center, double radius, double height, Color color) =>
            Add(center, color);

        public TemporaryGraphic DrawCylinder(Matrix4 center, double radius, double height, Color color) =>
            Add(center, color);

        public TemporaryGraphic DrawFrame(Matrix4 origin, double size, double width) =>
            Add(origin, Color.Empty);

        /// <summary>
        /// Start and end are discarded here, so the returned graphic sits at the identity matrix,
        /// whereas RobotStudio draws the segment between the two points.
        /// </summary>
        public TemporaryGraphic DrawLine(Vector3 start, Vector3 end, double width, Color color) =>
            Add(Matrix4.Identity, color);

        public TemporaryGraphic DrawMesh(Matrix4 origin, MeshPart mesh) =>
            Add(origin, Color.Empty);

        public TemporaryGraphic DrawPointCloud(Matrix4 origin, Vector3[] points, Color color, double pointSize) =>
            Add(origin, color);

        public TemporaryGraphic DrawSphere(Vector3 center, double radius, Color color) =>
            Add(At(center), color);

        public TemporaryGraphic DrawSurfaceCircle(Matrix4 origin, double radius, Color color) =>
            Add(origin, color);

        public TemporaryGraphic DrawText(Vector3 position, string text) =>
            Add(At(position), Color.Empty);

        public TemporaryGraphic DrawText(Vector3 position, string text, float fontSize, Color backgroundColor, Color textColor) =>
            Add(At(position), textColor);

        public IEnumerator<TemporaryGraphic> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Remove(TemporaryGraphic graphic) => items.Remove(graphic);

        private TemporaryGraphic Add(Matrix4 matrix, Color color)
        {
            var graphic = new TemporaryGraphic(this, matrix, color);
            items.Add(graphic);
            return graphic;
        }

        private static Matrix4 At(Vector3 position)
        {
            var m = Matrix4.Identity;
            m.Translation = position;
            return m;
        }
    }
}
