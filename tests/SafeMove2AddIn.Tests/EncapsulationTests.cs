/*
 * Checks that swept tool geometry is enclosed in a polygon with a limited number of vertices, and
 * that reducing a polygon's vertices keeps every original point inside. Results must be simple
 * polygons within the vertex limit. Degenerate input with fewer than three distinct points is
 * refused.
 */
using System;
using System.Linq;
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMove_1;
using SafeMoveAlgorithms;
using SafeMoveCommon;
using SafeMoveCommon.Geometries;
using SafeMoveCommon.Math;
using Xunit;

namespace SafeMove2AddIn.Tests
{
    public class EncapsulationTests
    {
        /// <summary>
        /// Pose rotated by angle about the z axis, with translation (x, y, z).
        /// </summary>
        private static Matrix4 Pose(double x, double y, double z, double angle)
        {
            var m = new Matrix4(new Vector3(0, 0, 1), angle);
            m.Translation = new Vector3(x, y, z);
            return m;
        }

        /// <summary>
        /// Alternates radius 1 and 0.6 in steps of π/tips, so 6 tips give 12 points and a concave
        /// star.
        /// </summary>
        private static Vector2D[] Star(int tips) => Enumerable.Range(0, 2 * tips)
            .Select(i => new Vector2D(Math.Cos(i * Math.PI / tips), Math.Sin(i * Math.PI / tips)) * (i % 2 == 0 ? 1 : 0.6))
            .ToArray();

        [Fact]
        public void EnclosedPathsGiveValidPolygonContainingEverySweptPoint()
        {
            // The arc has 30 poses on the unit circle, rising in z from 0.5 to 0.79 and turning
            // with the angle. The line has 10 poses at x = -0.5. The line path uses only the first
            // tool point.
            var arc = Enumerable.Range(0, 30).Select(i => Pose(Math.Cos(i * 0.1), Math.Sin(i * 0.1), 0.5 + 0.01 * i, i * 0.1)).ToList();
            var line = Enumerable.Range(0, 10).Select(i => Pose(-0.5, 0.1 * i, 0.2, 0)).ToList();
            var tool = new IGeometry[] { new PointGeometry(new Vector3(0.1, 0, 0)), new PointGeometry(new Vector3(0, 0.2, 0.1)) };
            var groups = new[] { new GeometryPathGroup(PointsConvexHullRenderer.Instance, new[] { new GeometryPath(arc, tool), new GeometryPath(line, tool.Take(1)) }) };

            // The asserts below expect the result to have between 3 and 6 vertices.
            var polygon = PathPolygonEncapsulator.EncapsulatePathWithPolygon(groups, 0, 6, ZoneValidator.Instance);
            var box = ImageWorldTransform.CalculateBoundingBox(groups);

            // Every tool point is moved by every pose of its own path. The polygon must contain
            // each point's x,y projection, and the bounding box must match the lowest and highest
            // z to 9 decimals.
            var swept = groups[0].Paths.SelectMany(p => p.Path.SelectMany(m => p.Geometries.SelectMany(g => g.Points).Select(pt => m.MultiplyPoint(pt)))).ToList();
            Assert.InRange(polygon.Points.Count, 3, 6);
            Assert.True(SimplePolygon2D.IsSimplePolygon(polygon.Points));
            Assert.All(swept, p => Assert.True(polygon.IsInside(new Vector2D(p.x, p.y))));
            Assert.Equal(swept.Min(p => p.z), box.min.z, 9);
            Assert.Equal(swept.Max(p => p.z), box.max.z, 9);
        }

        [Fact]
        public void ReducingVerticesKeepsContainment()
        {
            var star = new SimplePolygon2D(Star(6));
            // A 40-point circle hull is a convex case next to the concave star. Reducing either to
            // at most 8 vertices must keep all original points inside, and a target of 2 is
            // refused.
            var circle = Enumerable.Range(0, 40).Select(i => new Vector2D(Math.Cos(i * Math.PI / 20), Math.Sin(i * Math.PI / 20))).CalculateConvexHull2D();

            foreach (var polygon in new Polygon2D[] { star, circle })
            {
                Assert.True(polygon.TryReduceVertexCount_MinimalAreaIncrease(8, out var reduced, ZoneValidator.Instance));
                Assert.InRange(reduced.Points.Count, 3, 8);
                Assert.True(SimplePolygon2D.IsSimplePolygon(reduced.Points));
                Assert.All(polygon.Points, p => Assert.True(reduced.IsInside(p)));
            }
            Assert.False(circle.TryReduceVertexCount_MinimalAreaIncrease(2, out _, null));
        }

        [Fact]
        public void FewerThanThreeDistinctPointsCannotBeEnclosed()
        {
            // The third pose repeats the first, and the point geometry sits at the origin, so only
            // two distinct points result. Enclosing them throws AlgorithmException. Collinear
            // points give a two-point hull that cannot be reduced.
            var twoPoses = new[] { Pose(0, 0, 0, 0), Pose(1, 0, 0, 0), Pose(0, 0, 0, 0) };
            var groups = new[] { new GeometryPathGroup(PointsConvexHullRenderer.Instance, new[] { new GeometryPath(twoPoses, new[] { new PointGeometry(new Vector3()) }) }) };

            Assert.Throws<AlgorithmException>(() => PathPolygonEncapsulator.EncapsulatePathWithPolygon(groups, 0, 8, ZoneValidator.Instance));
            var hull = new[] { new Vector2D(0, 0), new Vector2D(1, 1), new Vector2D(2, 2), new Vector2D(1, 1) }.CalculateConvexHull2D();
            Assert.Equal(2, hull.Points.Count);
            Assert.False(hull.TryReduceVertexCount_MinimalAreaIncrease(8, out _, ZoneValidator.Instance));
        }
    }
}
