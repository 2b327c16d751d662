/*
 * Checks Polygon2D point containment, including points on the boundary, and its area, plus
 * SimplePolygon2D.Expand moving edges out or in.
 */
using System;
using SafeMoveCommon.Math;
using Xunit;

namespace SafeMove2AddIn.Tests
{
    public class PolygonTests
    {
        private static Vector2D[] Square(double size) =>
            new[] { new Vector2D(0, 0), new Vector2D(size, 0), new Vector2D(size, size), new Vector2D(0, size) };

        [Fact]
        public void IsInsideCountsInteriorAndBoundaryOfConcavePolygon()
        {
            // L shape: the square (1,1)-(2,2) is cut out
            var l = new Polygon2D(new[] { new Vector2D(0, 0), new Vector2D(2, 0), new Vector2D(2, 1), new Vector2D(1, 1), new Vector2D(1, 2), new Vector2D(0, 2) });

            // A point on the right edge (2, 0.5) counts as inside, while a point in the cut-out
            // square does not. The area is 4 minus 1, giving 3.
            Assert.True(l.IsInside(new Vector2D(0.5, 1.5)));
            Assert.True(l.IsInside(new Vector2D(1.5, 0.5)));
            Assert.True(l.IsInside(new Vector2D(2, 0.5)));
            Assert.False(l.IsInside(new Vector2D(1.5, 1.5)));
            Assert.False(l.IsInside(new Vector2D(-0.1, 1)));
            Assert.Equal(3, l.Area, 9);
        }

        [Fact]
        public void ExpandMovesEveryEdgeOutwards()
        {
            // Moving each edge of the unit square out by 0.5 gives side 2, area 4, a first vertex
            // at x -0.5, and the same centroid of 0.5. Expanding by -0.5 brings the corner back to
            // y 1.
            var expanded = new SimplePolygon2D(new SimplePolygon2D(Square(1)).Expand(0.5));

            Assert.Equal(4, expanded.Area, 9);
            Assert.Equal(-0.5, expanded.Points[0].X, 9);
            Assert.Equal(0.5, expanded.Centroid.X, 9);
            Assert.Equal(1, new SimplePolygon2D(expanded.Expand(-0.5)).Points[2].Y, 9);
        }

        [Fact]
        public void ContractingPastTheInradiusThrows()
        {
            // The unit square's inradius is 0.5, so contracting by 0.9 throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new SimplePolygon2D(Square(1)).Expand(-0.9));
        }
    }
}
