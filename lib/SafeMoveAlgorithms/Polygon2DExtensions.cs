using System;
using System.Collections.Generic;
using System.Linq;
using SafeMoveCommon;
using SafeMoveCommon.Math;

namespace SafeMoveAlgorithms
{
    public static class Polygon2DExtensions
    {
        /// <summary>The convex hull in counter-clockwise order (monotone chain); points on a hull edge are left out.
        /// Has fewer than three points when all points lie on one line.</summary>
        public static Polygon2D CalculateConvexHull2D(this IEnumerable<Vector2D> points)
        {
            var sorted = points.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            var hull = new List<Vector2D>();
            for (int pass = 0; pass < 2; pass++)
            {
                int lowerCount = hull.Count;
                foreach (var p in sorted)
                {
                    while (hull.Count >= lowerCount + 2 && !IsLeftTurn(hull[hull.Count - 2], hull[hull.Count - 1], p))
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                if (hull.Count > lowerCount + 1)
                    hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }
            var distinct = new List<Vector2D>();
            foreach (var p in hull)
            {
                if (distinct.Count == 0 || (p - distinct[distinct.Count - 1]).Length > Constants.EPS)
                    distinct.Add(p);
            }
            if (distinct.Count > 1 && (distinct[0] - distinct[distinct.Count - 1]).Length <= Constants.EPS)
                distinct.RemoveAt(distinct.Count - 1);
            return new Polygon2D(distinct);
        }

        /// <summary>Removes vertices until at most <paramref name="maxVertices"/> are left, each time choosing the change
        /// that adds the least area while the polygon keeps containing the original: dropping a reflex vertex, or replacing
        /// an edge by the meeting point of its two neighbouring edges. The result must pass <paramref name="validator"/>.</summary>
        /// <returns>false when no such polygon is found.</returns>
        public static bool TryReduceVertexCount_MinimalAreaIncrease(this Polygon2D polygon, int maxVertices, out Polygon2D result, IZoneValidator validator)
        {
            result = null;
            var points = polygon.Points.ToList();
            if (maxVertices < 3 || !SimplePolygon2D.IsSimplePolygon(points))
                return false;
            double orientation = Math.Sign(polygon.SignedArea);
            while (points.Count > maxVertices)
            {
                int n = points.Count;
                // Neither change can make a convex polygon self-intersecting.
                bool convex = Enumerable.Range(0, n).All(i => (points[i] - points[(i + n - 1) % n]).Cross(points[(i + 1) % n] - points[i]) * orientation >= 0);
                var candidates = new List<Tuple<double, Func<List<Vector2D>>>>();
                for (int i = 0; i < n; i++)
                {
                    int index = i;
                    Vector2D prev = points[(i + n - 1) % n], v = points[i], next = points[(i + 1) % n], next2 = points[(i + 2) % n];
                    double turn = (v - prev).Cross(next - v) * orientation;
                    if (turn <= Constants.EPS * Constants.EPS)
                        candidates.Add(Tuple.Create(Math.Max(0, -turn / 2), (Func<List<Vector2D>>)(() => points.Where((p, k) => k != index).ToList())));

                    Vector2D d1 = v - prev, d2 = next2 - next, w = next - v;
                    double denominator = d1.Cross(d2);
                    if (Math.Abs(denominator) <= Constants.EPS * Constants.EPS)
                        continue;
                    double t = w.Cross(d2) / denominator, s = d1.Cross(w) / denominator;
                    var meeting = v + d1 * t;
                    double gain = -w.Cross(meeting - v) * orientation / 2;
                    if (t > 0 && s > 0 && gain >= 0)
                        candidates.Add(Tuple.Create(gain, (Func<List<Vector2D>>)(() =>
                        {
                            var list = points.ToList();
                            list[index] = meeting;
                            list.RemoveAt((index + 1) % n);
                            return list;
                        })));
                }
                var chosen = candidates.OrderBy(c => c.Item1).Select(c => c.Item2()).FirstOrDefault(c =>
                    (convex || SimplePolygon2D.IsSimplePolygon(c)) && (c.Count > maxVertices || IsAccepted(new Polygon2D(c), validator)));
                if (chosen == null)
                    return false;
                points = chosen;
            }
            result = new Polygon2D(points);
            return IsAccepted(result, validator);
        }

        private static bool IsLeftTurn(Vector2D o, Vector2D a, Vector2D b) => (a - o).Cross(b - o) > Constants.EPS * (b - o).Length;

        private static bool IsAccepted(Polygon2D polygon, IZoneValidator validator) =>
            validator == null || validator.Validate(polygon, out _) == ValidationStatus.Valid;
    }
}
