using System;
using System.Collections.Generic;
using System.Linq;

namespace SafeMoveCommon.Math
{
    /// <summary>A closed polygon; the last point connects back to the first. <see cref="Points"/> keeps the given order.</summary>
    public class Polygon2D
    {
        public Polygon2D(IEnumerable<Vector2D> points)
        {
            // The points are copied, so later changes to the source do not affect the polygon.
            Points = points.ToList().AsReadOnly();
        }

        public IList<Vector2D> Points { get; }

        /// <summary>Positive for counter-clockwise order.</summary>
        public double SignedArea => SignedAreaOf(Points);

        public double Area => System.Math.Abs(SignedArea);

        /// <summary>At least three points and no two consecutive points coincide.</summary>
        public static bool IsPolygon(IEnumerable<Vector2D> points)
        {
            // The input is enumerated only once.
            var p = points.ToList();
            if (p.Count < 3)
                return false;
            for (int i = 0; i < p.Count; i++)
            {
                // The wrap-around also compares the last point with the first, so a closing point
                // that repeats the first point is rejected.
                if ((p[(i + 1) % p.Count] - p[i]).Length <= Constants.EPS)
                    return false;
            }
            return true;
        }

        public IEnumerable<PolygonEdge> GetEdges()
        {
            for (int i = 0; i < Points.Count; i++)
            {
                // The last edge closes the polygon back to vertex 0.
                int end = (i + 1) % Points.Count;
                yield return new PolygonEdge(i, end, new Line2D(Points[i], Points[end]));
            }
        }

        /// <summary>True when <paramref name="p"/> lies inside the polygon or on its boundary.</summary>
        public bool IsInside(Vector2D p)
        {
            bool inside = false;
            foreach (var edge in GetEdges())
            {
                Vector2D a = edge.Line.Start, b = edge.Line.End;
                // The boundary is checked first, so points on an edge count as inside whatever the
                // crossing count says.
                if ((edge.Line.ClosestPerpendicularPoint(p, out _) - p).Length <= Constants.EPS)
                    return true;
                // A ray is cast towards +X. The half-open Y test ensures b.Y differs from a.Y
                // before the division, and it counts a vertex on the ray only once.
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < a.X + (p.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>The points where the segment <paramref name="line"/> crosses the boundary, ordered from its start;
        /// <paramref name="onLine"/> is true when the segment runs along an edge.</summary>
        public IEnumerable<Vector2D> Intersect(Line2D line, out bool onLine)
        {
            onLine = false;
            var result = new List<Vector2D>();
            foreach (var edge in GetEdges())
            {
                if (line.Intersect(edge.Line, out var point, out bool collinear))
                {
                    onLine |= collinear;
                    // A crossing exactly at a vertex is reported by both edges that meet there, so
                    // points within EPS of each other are kept once.
                    if (!result.Any(r => (r - point).Length <= Constants.EPS))
                        result.Add(point);
                }
            }
            // An iterator cannot have an out parameter, so the list is built eagerly before onLine
            // is returned.
            return result.OrderBy(r => (r - line.Start).LengthSqrt).ToList();
        }

        internal static double SignedAreaOf(IList<Vector2D> p)
        {
            double sum = 0;
            for (int i = 0; i < p.Count; i++)
                sum += p[i].Cross(p[(i + 1) % p.Count]);
            return sum / 2;
        }
    }

    /// <summary>The edge from vertex <see cref="StartIndex"/> to vertex <see cref="EndIndex"/>.</summary>
    public class PolygonEdge
    {
        public PolygonEdge(int startIndex, int endIndex, Line2D line)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
            Line = line;
        }

        public int StartIndex { get; }

        public int EndIndex { get; }

        public Line2D Line { get; }
    }

    /// <summary>A polygon whose edges meet only at shared vertices (no self-intersection) and that encloses an area.</summary>
    public class SimplePolygon2D : Polygon2D
    {
        /// <exception cref="ArgumentException">The points do not form a simple polygon.</exception>
        public SimplePolygon2D(IEnumerable<Vector2D> points) : base(points)
        {
            // The check runs on the copied Points, not on the caller's enumerable.
            if (!IsSimplePolygon(Points))
                throw new ArgumentException("The points do not form a simple polygon", nameof(points));
        }

        /// <summary>
        /// Another polygon's points are validated again; they are not assumed simple.
        /// </summary>
        public SimplePolygon2D(Polygon2D polygon) : this(polygon.Points)
        {
        }

        /// <summary>The centre of the enclosed area.</summary>
        public Vector2D Centroid
        {
            get
            {
                double cx = 0, cy = 0, a = SignedArea;
                for (int i = 0; i < Points.Count; i++)
                {
                    Vector2D p = Points[i], q = Points[(i + 1) % Points.Count];
                    double c = p.Cross(q);
                    cx += (p.X + q.X) * c;
                    cy += (p.Y + q.Y) * c;
                }
                // The constructor rejects areas of EPS squared or less, so a is never zero here.
                // Example: the unit square gives (0.5, 0.5).
                return new Vector2D(cx / (6 * a), cy / (6 * a));
            }
        }

        public static bool IsSimplePolygon(IEnumerable<Vector2D> points)
        {
            var p = points.ToList();
            // An area of about zero means all points lie close to one line.
            if (!IsPolygon(p) || System.Math.Abs(SignedAreaOf(p)) <= Constants.EPS * Constants.EPS)
                return false;
            int n = p.Count;
            for (int i = 0; i < n; i++)
            {
                // Adjacent edges must not fold back onto each other.
                Vector2D d1 = p[(i + 1) % n] - p[i], d2 = p[(i + 2) % n] - p[(i + 1) % n];
                // Adjacent edges that are parallel and point in opposite directions form a
                // zero-width spike.
                if (System.Math.Abs(d1.Cross(d2)) <= Constants.EPS * d1.Length * d2.Length && d1.Dot(d2) < 0)
                    return false;
                var edge = new Line2D(p[i], p[(i + 1) % n]);
                for (int j = i + 2; j < n; j++)
                {
                    // Edge 0 and edge n-1 share vertex 0, so they are not compared. Starting j at
                    // i + 2 likewise skips the edge that follows edge i.
                    if (i == 0 && j == n - 1)
                        continue;
                    if (edge.Intersect(new Line2D(p[j], p[(j + 1) % n]), out _, out _))
                        return false;
                }
            }
            return true;
        }

        /// <summary>Moves every edge outwards by <paramref name="amount"/> (inwards when negative).</summary>
        /// <exception cref="ArgumentException">An edge folds back so that no offset vertex exists, or an offset edge points against its original edge.</exception>
        public Polygon2D Expand(double amount)
        {
            int n = Points.Count;
            // The counter-clockwise normal points inside only for a counter-clockwise order.
            // Multiplying by minus this sign makes both normals point outwards for either winding.
            double orientation = System.Math.Sign(SignedArea);
            var result = new Vector2D[n];
            for (int i = 0; i < n; i++)
            {
                Vector2D prev = Points[(i + n - 1) % n], v = Points[i], next = Points[(i + 1) % n];
                Vector2D n1 = new Line2D(prev, v).CounterClockwiseNormal * -orientation;
                Vector2D n2 = new Line2D(v, next).CounterClockwiseNormal * -orientation;
                // The denominator is 1 plus the cosine between the edge normals. It reaches 0 when
                // the edges fold back. Example: a right angle gives 1, so the vertex moves
                // amount·√2; a straight vertex gives 2, so it moves exactly amount.
                double denominator = 1 + n1.Dot(n2);
                if (denominator <= Constants.EPS)
                    throw new ArgumentException("The polygon cannot be expanded at vertex " + i);
                result[i] = v + (n1 + n2) * (amount / denominator);
            }
            for (int i = 0; i < n; i++)
            {
                // An offset edge that is reversed relative to its original means the offset went
                // past the point where that edge vanishes.
                if ((result[(i + 1) % n] - result[i]).Dot(Points[(i + 1) % n] - Points[i]) < 0)
                    throw new ArgumentException("The polygon cannot be expanded or contracted that far at edge " + i);
            }
            // The result is a plain Polygon2D; it is not checked for being simple.
            return new Polygon2D(result);
        }
    }
}
