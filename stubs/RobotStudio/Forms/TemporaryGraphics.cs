// Stand-in for RobotStudio's SDK: temporary graphics (TemporaryGraphic, TemporaryGraphicCollection), kept in memory.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    /// <summary>
    /// One drawn item. Kind names the Draw method ("Line", "Mesh", ...); Points, Sizes, Text and Mesh keep its
    /// arguments; Matrix places it relative to the component it is attached to (world if none).
    /// </summary>
    public class TemporaryGraphic
    {
        private readonly TemporaryGraphicCollection collection;

        internal TemporaryGraphic(TemporaryGraphicCollection collection, string kind, Matrix4 matrix, Color color)
        {
            this.collection = collection;
            Kind = kind;
            Matrix = matrix;
            Color = color;
        }

        public string Kind { get; }
        public Matrix4 Matrix { get; set; }
        public Color Color { get; set; }
        public bool FixedSize { get; set; }
        public bool Pickable { get; set; } = true;
        public bool Topmost { get; set; }
        public bool Visible { get; set; } = true;
        public Vector3[] Points { get; internal set; }
        public double[] Sizes { get; internal set; }
        public string Text { get; internal set; }
        public MeshPart Mesh { get; internal set; }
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

        public TemporaryGraphic DrawArc(Matrix4 center, double radius, double startAngle, double endAngle, double width, Color color) =>
            Add("Arc", center, color, new[] { radius, startAngle, endAngle, width });

        public TemporaryGraphic DrawArrow(Vector3 start, Vector3 end, double tipLength, double width, Color color) =>
            Add("Arrow", Matrix4.Identity, color, new[] { tipLength, width }, new[] { start, end });

        public TemporaryGraphic DrawCone(Matrix4 center, double radius, double height, Color color) =>
            Add("Cone", center, color, new[] { radius, height });

        public TemporaryGraphic DrawCylinder(Matrix4 center, double radius, double height, Color color) =>
            Add("Cylinder", center, color, new[] { radius, height });

        public TemporaryGraphic DrawFrame(Matrix4 origin, double size, double width) =>
            Add("Frame", origin, Color.Empty, new[] { size, width });

        public TemporaryGraphic DrawLine(Vector3 start, Vector3 end, double width, Color color) =>
            Add("Line", Matrix4.Identity, color, new[] { width }, new[] { start, end });

        public TemporaryGraphic DrawMesh(Matrix4 origin, MeshPart mesh) =>
            Add("Mesh", origin, Color.Empty, null, mesh: mesh);

        public TemporaryGraphic DrawPointCloud(Matrix4 origin, Vector3[] points, Color color, double pointSize) =>
            Add("PointCloud", origin, color, new[] { pointSize }, points);

        public TemporaryGraphic DrawSphere(Vector3 center, double radius, Color color) =>
            Add("Sphere", At(center), color, new[] { radius });

        public TemporaryGraphic DrawSurfaceCircle(Matrix4 origin, double radius, Color color) =>
            Add("SurfaceCircle", origin, color, new[] { radius });

        public TemporaryGraphic DrawText(Vector3 position, string text) =>
            Add("Text", At(position), Color.Empty, null, text: text);

        public TemporaryGraphic DrawText(Vector3 position, string text, float fontSize, Color backgroundColor, Color textColor) =>
            Add("Text", At(position), textColor, new double[] { fontSize }, text: text);

        public IEnumerator<TemporaryGraphic> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Remove(TemporaryGraphic graphic) => items.Remove(graphic);

        private TemporaryGraphic Add(string kind, Matrix4 matrix, Color color, double[] sizes, Vector3[] points = null, string text = null, MeshPart mesh = null)
        {
            var graphic = new TemporaryGraphic(this, kind, matrix, color)
            {
                Sizes = sizes ?? new double[0], Points = points ?? new Vector3[0], Text = text, Mesh = mesh
            };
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
