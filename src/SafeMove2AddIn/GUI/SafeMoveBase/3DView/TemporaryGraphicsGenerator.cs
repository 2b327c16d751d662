using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.ViewModels;
using System;
using System.Drawing;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView
{
    /// <summary>
    /// Class responsible for creating graphical representations of safety geometries
    /// as an overlay in RobotStudio's graphic window.
    /// </summary>
    internal abstract class TemporaryGraphicsGenerator : IDisposable
    {
        /// <summary>
        /// Gets the factory that handles creating generators
        /// </summary>
        public static TemporaryGraphicsGeneratorFactory Factory { get; private set; }

        /// <summary>
        /// Initializes the static <see cref="TemporaryGraphicsGenerator"/> class.
        /// </summary>
        static TemporaryGraphicsGenerator()
        {
            // One factory is shared by all generators and exists before any static member is used.
            Factory = new TemporaryGraphicsGeneratorFactory();
        }

        /// <summary>
        /// Tries to get a mechanism in the system with a specific ID.
        /// Will return false if a generator for that system doesn't exist yet,
        /// or if the system doesn't contain a mechanism with that ID.
        /// </summary>
        /// <param name="systemId">The identifier.</param>
        /// <param name="mechanicalUnitName">The mechanism's mechanical unit name.</param>
        /// <param name="mechanism">When this method returns, the mechanism if it exists, <c>null</c> otherwise.</param>
        /// <returns><c>true</c> if a generator exists and contains the mechanism, <c>false</c> otherwise</returns>
        public static bool TryGetMechanism(Guid systemId, string mechanicalUnitName, out Mechanism mechanism)
        {
            // An ArgumentException from the factory means there is no generator for the system,
            // and it becomes false; other exceptions propagate.
            try
            {
                return Factory.GetTemporaryGraphicsGenerator(systemId).TryGetMechanism(mechanicalUnitName, out mechanism);
            }
            catch (ArgumentException)
            {
            }
            // The out parameter must be assigned on the exception path as well.
            mechanism = null;
            return false;
        }

        /// <summary>
        /// Tries to get a mechanism with a specific mechanical unit name.
        /// </summary>
        /// <param name="mechanicalUnitName">Name of the mechanical unit.</param>
        /// <param name="mechanism">When this method returns, the mechanism if it exists, <c>null</c> otherwise.</param>
        /// <returns><c>true</c> if the mechanism exists, <c>false</c> otherwise</returns>
        public abstract bool TryGetMechanism(string mechanicalUnitName, out Mechanism mechanism);

        /// <summary>
        /// Occurs when graphic window is opened.
        /// </summary>
        public event EventHandler GraphicWindowOpened = (o, a) => { };

        /// <summary>
        /// Occurs when graphic window is closed.
        /// </summary>
        public event EventHandler GraphicWindowClosed = (o, a) => { };

        /// <summary>
        /// Gets the identifier for the system that the current generator represents.
        /// </summary>
        protected Guid SystemId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryGraphicsGenerator" /> class.
        /// </summary>
        /// <param name="systemId">The identifier for the system that the generator will represent.</param>
        public TemporaryGraphicsGenerator(Guid systemId)
        {
            // Fixed for the generator's lifetime; the setter is private.
            SystemId = systemId;
        }

        /// <summary>
        /// Draws a framework of lines.
        /// </summary>
        /// <param name="origin">The position.</param>
        /// <param name="size">The size.</param>
        /// <param name="width">The line width.</param>
        /// <returns>The temporary drawn graphic.</returns>
        public TemporaryGraphic DrawFrame(Matrix4 origin, double size, double width)
        {
            // Each Draw method wraps a single TemporaryGraphicCollection call and hands it to
            // Draw, so the derived generator decides which collection is drawn into.
            return Draw(s => s.DrawFrame(origin, size, width));
        }

        /// <summary>
        /// Draws a surface circle.
        /// </summary>
        /// <param name="origin">The position.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="color">The color.</param>
        /// <returns>The temporary drawn graphic.</returns>
        public TemporaryGraphic DrawSurfaceCircle(Matrix4 origin, double radius, Color color)
        {
            // Colour is passed through unchanged to the collection call.
            return Draw(s => s.DrawSurfaceCircle(origin, radius, color));
        }

        /// <summary>
        /// Draws an arc.
        /// </summary>
        /// <param name="center">The center position.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="startAngle">The start angle [radians].</param>
        /// <param name="endAngle">The end angle [radians].</param>
        /// <param name="width">The width.</param>
        /// <param name="color">The color.</param>
        /// <returns>The temporary drawn graphic.</returns>
        public TemporaryGraphic DrawArc(Matrix4 center, double radius, double startAngle, double endAngle, double width, Color color)
        {
            return Draw(s => s.DrawArc(center, radius, startAngle, endAngle, width, color));
        }

        /// <summary>
        /// Draws a mesh.
        /// </summary>
        /// <param name="origin">The origin.</param>
        /// <param name="mesh">The mesh.</param>
        /// <returns>The temporary drawn graphic.</returns>
        public TemporaryGraphic DrawMesh(Matrix4 origin, MeshPart mesh)
        {
            return Draw(s => s.DrawMesh(origin, mesh));
        }

        /// <summary>
        /// Draws a sphere.
        /// </summary>
        /// <param name="center">The center position.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="color">The color.</param>
        /// <returns>The temporary drawn graphic.</returns>
        public TemporaryGraphic DrawSphere(Vector3 center, double radius, Color color)
        {
            return Draw(s => s.DrawSphere(center, radius, color));
        }

        /// <summary>
        /// Draws a cylinder.
        /// </summary>
        /// <param name="center">The center position.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="height">The height.</param>
        /// <param name="color">The color.</param>
        /// <returns>The temporary drawn graphic.</returns>
        public TemporaryGraphic DrawCylinder(Matrix4 center, double radius, double height, Color color)
        {
            return Draw(s => s.DrawCylinder(center, radius, height, color));
        }

        /// <summary>
        /// Draws text.
        /// </summary>
        /// <param name="start">The start position.</param>
        /// <param name="text">The text.</param>
        /// <returns>The temporary drawn graphic.</returns>
        public TemporaryGraphic DrawText(Vector3 start, string text)
        {
            return Draw(s => s.DrawText(start, text));
        }

        /// <summary>
        /// Draws text.
        /// </summary>
        /// <param name="start">The start position.</param>
        /// <param name="text">The text.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <param name="textColor">Color of the text.</param>
        /// <returns>The temporary drawn graphic.</returns>
        public TemporaryGraphic DrawText(Vector3 start, string text, float fontSize, Color backgroundColor, Color textColor)
        {
            return Draw(s => s.DrawText(start, text, fontSize, backgroundColor, textColor));
        }

        /// <summary>
        /// Draws an arrow.
        /// </summary>
        /// <param name="start">The start position.</param>
        /// <param name="end">The end position.</param>
        /// <param name="tipLength">Length of the arrow tip.</param>
        /// <param name="width">The line width.</param>
        /// <param name="color">The color.</param>
        /// <returns>The temporary drawn graphic.</returns>
        public TemporaryGraphic DrawArrow(Vector3 start, Vector3 end, double tipLength, double width, Color color)
        {
            return Draw(s => s.DrawArrow(start, end, tipLength, width, color));
        }

        /// <summary>
        /// Draws a line.
        /// </summary>
        /// <param name="start">The start position.</param>
        /// <param name="end">The end position.</param>
        /// <param name="width">The line width.</param>
        /// <param name="color">The color.</param>
        /// <returns>The temporary drawn graphic.</returns>
        internal TemporaryGraphic DrawLine(Vector3 start, Vector3 end, int width, Color color)
        {
            // Unlike DrawFrame and DrawArrow, the line width here is an int.
            return Draw(s => s.DrawLine(start, end, width, color));
        }

        /// <summary>
        /// Draws a point cloud.
        /// </summary>
        /// <param name="origin">The origin.</param>
        /// <param name="points">The points.</param>
        /// <param name="color">The color.</param>
        /// <param name="pointSize">Size of the point.</param>
        /// <returns>The temporary drawn graphic.</returns>
        internal TemporaryGraphic DrawPointCloud(Matrix4 origin, Vector3[] points, Color color, double pointSize)
        {
            // The points are handed over as the array itself, unchanged.
            return Draw(s => s.DrawPointCloud(origin, points, color, pointSize));
        }

        /// <summary>
        /// Draws a cone.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="height">The height.</param>
        /// <param name="color">The color.</param>
        /// <returns>The temporary drawn graphic.</returns>
        internal TemporaryGraphic DrawCone(Matrix4 center, double radius, double height, Color color)
        {
            return Draw(s => s.DrawCone(center, radius, height, color));
        }

        /// <summary>
        /// Draws a temporary graphic using a generator function.
        /// </summary>
        /// <param name="drawFunc">The draw function.</param>
        /// <returns>The temporary drawn graphic.</returns>
        protected abstract TemporaryGraphic Draw(Func<TemporaryGraphicCollection, TemporaryGraphic> drawFunc);

        /// <summary>
        /// Raises the <see cref="GraphicWindowOpened"/> event.
        /// </summary>
        protected void RaiseGraphicWindowOpened()
        {
            // Both events start with an empty handler that subscribers cannot remove, so raising
            // them needs no null check.
            GraphicWindowOpened(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="GraphicWindowClosed"/> event.
        /// </summary>
        protected void RaiseGraphicWindowClosed()
        {
            GraphicWindowClosed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each derived generator defines what it releases.
        /// </summary>
        public abstract void Dispose();
    }
}
