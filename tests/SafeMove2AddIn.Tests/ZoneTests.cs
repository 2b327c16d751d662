/*
 * Verifies that zone validation rejects crossing outlines and over eight vertices, and that
 * triangulation gives a flat lid whose triangles tile a concave star in either winding.
 */
using System;
using System.Linq;
using SafeMove2AddIn.GUI.SafeMove_1;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using SafeMoveCommon;
using SafeMoveCommon.Math;
using Xunit;

namespace SafeMove2AddIn.Tests
{
    public class ZoneTests
    {
        /// <summary>
        /// Makes 2*tips points at angle steps of pi/tips, alternating radius 1 and 0.5; four tips
        /// give an eight-vertex concave star.
        /// </summary>
        static Vector2D[] Star(int tips) => Enumerable.Range(0, 2 * tips)
            .Select(i => new Vector2D(Math.Cos(i * Math.PI / tips), Math.Sin(i * Math.PI / tips)) * (i % 2 == 0 ? 1 : 0.5))
            .ToArray();

        [Fact]
        public void ZonesAreSimplePolygonsOfAtMostEightVertices()
        {
            // Edges (0,0)-(1,1) and (1,0)-(0,1) cross at (0.5,0.5), so the outline is not simple.
            var bowTie = new[] { new Vector2D(0, 0), new Vector2D(1, 1), new Vector2D(1, 0), new Vector2D(0, 1) };

            Assert.Equal(ValidationStatus.Valid, ZoneValidator.Instance.Validate(Star(4), out _));
            Assert.Equal(ValidationStatus.InvalidVertex, ZoneValidator.Instance.Validate(bowTie, out string notSimple));
            // The appended point makes nine vertices.
            Assert.Equal(ValidationStatus.TooManyVertices, ZoneValidator.Instance.Validate(new Polygon2D(Star(4).Append(new Vector2D(1.2, -0.1))), out string tooMany));
            Assert.Equal("The zone is not a valid polygon.", notSimple);
            Assert.Equal("Unable to insert a vertex.", tooMany);
        }

        [Fact]
        public void ZoneLidsAreTriangulatedIntoEarsThatCoverTheConcaveOutlineExactlyInEitherVertexOrder()
        {
            foreach (var polygon in new[] { new SimplePolygon2D(Star(4)), new SimplePolygon2D(Star(4).Reverse()) })
            {
                var face = polygon.Triangulate(0.7);

                var triangles = face.TriangleIndices.Select((v, i) => (v, i)).GroupBy(p => p.i / 3, p => polygon.Points[p.v])
                    .Select(t => new Polygon2D(t)).ToList();
                // Eight vertices must yield six triangles.
                Assert.Equal(polygon.Points.Count - 2, triangles.Count);
                // Positive signed area for both windings shows one consistent triangle
                // orientation.
                Assert.All(triangles, t => Assert.True(t.SignedArea > 0));
                // Equal total area to 9 decimals means no gaps or overlaps.
                Assert.Equal(polygon.Area, triangles.Sum(t => t.Area), 9);
                Assert.All(face.Vertices, v => Assert.Equal(0.7, v.z));
                Assert.Equal(face.TriangleIndices, face.WireIndices);
            }
        }
    }
}
