namespace SafeMoveCommon.Math
{
    /// <summary>A segment from <see cref="Start"/> to <see cref="End"/>.</summary>
    public class Line2D
    {
        public Line2D(Vector2D start, Vector2D end)
        {
            Start = start;
            End = end;
        }

        public Vector2D Start { get; private set; }

        public Vector2D End { get; private set; }

        public double Length => (End - Start).Length;

        /// <summary>Unit vector from start to end (zero for a degenerate segment).</summary>
        public Vector2D Direction
        {
            get
            {
                double length = Length;
                // Dividing by zero is avoided, so a degenerate segment has a zero direction and,
                // through it, a zero normal.
                return length > 0 ? (End - Start) * (1 / length) : new Vector2D();
            }
        }

        /// <summary>Unit normal to the left of the direction (the inside of a counter-clockwise polygon).</summary>
        public Vector2D CounterClockwiseNormal
        {
            get
            {
                var d = Direction;
                return new Vector2D(-d.Y, d.X);
            }
        }

        public void Move(Vector2D offset)
        {
            Start += offset;
            End += offset;
        }

        /// <summary>The foot of the perpendicular from <paramref name="p"/> on the line, clamped to the segment;
        /// <paramref name="perpendicular"/> tells whether the foot lies within the segment.</summary>
        public Vector2D ClosestPerpendicularPoint(Vector2D p, out bool perpendicular)
        {
            var d = End - Start;
            // t is the foot's position along the segment, 0 at Start and 1 at End. Example: Start
            // (0,0), End (2,0), p (3,1) gives t = 1.5, so perpendicular is false and (2,0) is
            // returned.
            double t = d.LengthSqrt > 0 ? (p - Start).Dot(d) / d.LengthSqrt : 0;
            // For a zero-length segment t stays 0, so perpendicular is true and Start is returned.
            perpendicular = t >= 0 && t <= 1;
            return Start + d * System.Math.Max(0, System.Math.Min(1, t));
        }

        /// <summary>Intersection of two segments. Returns false when they do not meet; <paramref name="collinear"/>
        /// is true when they overlap along a common line (then <paramref name="point"/> is one shared point).</summary>
        public bool Intersect(Line2D other, out Vector2D point, out bool collinear)
        {
            var r = End - Start;
            var s = other.End - other.Start;
            var q = other.Start - Start;
            double denom = r.Cross(s);
            point = new Vector2D();
            collinear = false;
            // The cross product scales with length squared, so parallel segments are detected
            // against EPS squared.
            if (System.Math.Abs(denom) <= Constants.EPS * Constants.EPS)
            {
                // The segments are parallel but more than EPS apart, so they cannot meet.
                if (System.Math.Abs(q.Cross(r)) > Constants.EPS * System.Math.Max(r.Length, Constants.EPS))
                    return false;
                // The fallback of 1 avoids dividing by zero when this segment is a single point.
                double rr = r.LengthSqrt > 0 ? r.LengthSqrt : 1;
                // These are the other segment's endpoints, given as positions along this segment
                // in units of r.
                double t0 = q.Dot(r) / rr, t1 = (other.End - Start).Dot(r) / rr;
                // The overlap is clamped to this segment's own range [0, 1].
                double lo = System.Math.Max(0, System.Math.Min(t0, t1)), hi = System.Math.Min(1, System.Math.Max(t0, t1));
                // This turns the EPS length into parameter units, so segments that only touch end
                // to end still count as overlapping.
                double tol = Constants.EPS / System.Math.Sqrt(rr);
                if (lo > hi + tol)
                    return false;
                collinear = true;
                // The reported point is the shared point nearest to this segment's Start.
                point = Start + r * lo;
                return true;
            }
            double t = q.Cross(s) / denom, u = q.Cross(r) / denom;
            // The tolerances are in parameter units, so an endpoint within about EPS of the other
            // segment counts as a hit. Example: a segment of length 2 gets a tolerance of 5e-7.
            double tolT = Constants.EPS / System.Math.Max(r.Length, Constants.EPS), tolU = Constants.EPS / System.Math.Max(s.Length, Constants.EPS);
            if (t < -tolT || t > 1 + tolT || u < -tolU || u > 1 + tolU)
                return false;
            point = Start + r * t;
            return true;
        }
    }
}
