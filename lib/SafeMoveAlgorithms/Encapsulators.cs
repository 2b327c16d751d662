using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;
using SafeMoveCommon;
using SafeMoveCommon.Math;

namespace SafeMoveAlgorithms
{
    /// <summary>An algorithm could not produce a result for its input; the message says why.</summary>
    public class AlgorithmException : Exception
    {
        public AlgorithmException(string message) : base(message)
        {
        }
    }

    public static class PathPolygonEncapsulator
    {
        /// <summary>A polygon in the XY plane of the path coordinates with at most <paramref name="maxVertices"/> vertices
        /// that contains the outlines of all groups, grown by <paramref name="margin"/>, and that <paramref name="validator"/> accepts.</summary>
        /// <exception cref="AlgorithmException">The paths span no area or no such polygon is found.</exception>
        public static SimplePolygon2D EncapsulatePathWithPolygon(GeometryPathGroup[] groups, double margin, int maxVertices, IZoneValidator validator)
        {
            var hull = groups.SelectMany(g => g.Renderer.Render(g.Paths)).CalculateConvexHull2D();
            if (hull.Points.Count < 3)
                throw new AlgorithmException("The recorded path does not enclose an area: at least three points not on one line are needed.");
            var polygon = margin == 0 ? hull : new SimplePolygon2D(hull).Expand(margin);
            if (!polygon.TryReduceVertexCount_MinimalAreaIncrease(maxVertices, out var reduced, validator))
                throw new AlgorithmException($"The recorded path cannot be enclosed by a valid zone with at most {maxVertices} vertices.");
            return new SimplePolygon2D(reduced);
        }
    }

    public static class ImageWorldTransform
    {
        /// <summary>The axis-aligned box, in path coordinates, of all swept points.</summary>
        /// <exception cref="AlgorithmException">There are no points.</exception>
        public static BoundingBox CalculateBoundingBox(GeometryPathGroup[] groups) =>
            BoundingBoxOf(groups.SelectMany(g => g.GetSweptPoints())) ?? throw new AlgorithmException("The recorded path contains no points.");

        internal static BoundingBox? BoundingBoxOf(IEnumerable<Vector3> points)
        {
            BoundingBox? box = null;
            foreach (var p in points)
            {
                var b = box ?? new BoundingBox { min = p, max = p };
                b.min = new Vector3(Math.Min(b.min.x, p.x), Math.Min(b.min.y, p.y), Math.Min(b.min.z, p.z));
                b.max = new Vector3(Math.Max(b.max.x, p.x), Math.Max(b.max.y, p.y), Math.Max(b.max.z, p.z));
                box = b;
            }
            return box;
        }
    }

    public static class PointToolEncapsulator
    {
        /// <summary>Points whose convex hull contains all <paramref name="points"/>: the 8 corners of their axis-aligned box.</summary>
        /// <exception cref="ArgumentException">Fewer than 8 points are asked for, or there are no points.</exception>
        public static IEnumerable<Vector3> EncapsulateTool(IEnumerable<Vector3> points, int numEncapsulationPoints)
        {
            if (numEncapsulationPoints < 8)
                throw new ArgumentOutOfRangeException(nameof(numEncapsulationPoints), "At least 8 points are needed to enclose a tool.");
            var box = ImageWorldTransform.BoundingBoxOf(points) ?? throw new ArgumentException("No tool points", nameof(points));
            return from x in new[] { box.min.x, box.max.x }
                   from y in new[] { box.min.y, box.max.y }
                   from z in new[] { box.min.z, box.max.z }
                   select new Vector3(x, y, z);
        }
    }
}
