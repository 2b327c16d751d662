using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;
using SafeMoveCommon.Geometries;
using SafeMoveCommon.Math;

namespace SafeMoveAlgorithms
{
    /// <summary>Recorded robot poses, one matrix per tick, in task frame coordinates.</summary>
    public class RobotPath
    {
        public RobotPath(IEnumerable<Matrix4> flangePath, IEnumerable<Matrix4> elbowPath)
        {
            FlangePath = flangePath.ToList().AsReadOnly();
            ElbowPath = elbowPath.ToList().AsReadOnly();
        }

        public IList<Matrix4> FlangePath { get; }

        public IList<Matrix4> ElbowPath { get; }
    }

    /// <summary>Geometries carried along a path of frames.</summary>
    public class GeometryPath
    {
        public GeometryPath(IEnumerable<Matrix4> path, IEnumerable<IGeometry> geometries)
        {
            Path = path.ToList().AsReadOnly();
            Geometries = geometries.ToList().AsReadOnly();
        }

        public IList<Matrix4> Path { get; }

        public IList<IGeometry> Geometries { get; }

        /// <summary>Every point of every geometry at every frame of the path.</summary>
        public IEnumerable<Vector3> GetSweptPoints() =>
            Path.SelectMany(frame => Geometries.SelectMany(g => g.Points).Select(p => frame.MultiplyPoint(p)));
    }

    /// <summary>Paths that are turned into one outline by the same renderer.</summary>
    public class GeometryPathGroup
    {
        public GeometryPathGroup(IGeometryPathRenderer renderer, IEnumerable<GeometryPath> paths)
        {
            Renderer = renderer;
            Paths = paths.ToList().AsReadOnly();
        }

        public IGeometryPathRenderer Renderer { get; }

        public IList<GeometryPath> Paths { get; }

        public IEnumerable<Vector3> GetSweptPoints() => Paths.SelectMany(p => p.GetSweptPoints());
    }

    /// <summary>Turns swept geometries into points in the XY plane of the path coordinates that outline them.</summary>
    public interface IGeometryPathRenderer
    {
        IEnumerable<Vector2D> Render(IEnumerable<GeometryPath> paths);
    }

    /// <summary>Outlines the swept points by the convex hull of their projection onto the XY plane.</summary>
    public class PointsConvexHullRenderer : IGeometryPathRenderer
    {
        public static PointsConvexHullRenderer Instance { get; } = new PointsConvexHullRenderer();

        private PointsConvexHullRenderer()
        {
        }

        public IEnumerable<Vector2D> Render(IEnumerable<GeometryPath> paths) =>
            paths.SelectMany(p => p.GetSweptPoints()).Select(p => new Vector2D(p.x, p.y)).CalculateConvexHull2D().Points;
    }
}
