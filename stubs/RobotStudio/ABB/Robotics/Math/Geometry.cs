// Stand-in for RobotStudio's SDK: BoundingBox, Ray, Plane and Axis of ABB.Robotics.Math.
using System;

namespace ABB.Robotics.Math
{
    public enum Axis { X, Y, Z }

    /// <summary>Axis-aligned box from min to max.</summary>
    public struct BoundingBox
    {
        public Vector3 min, max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            this.min = min;
            this.max = max;
        }

        public Vector3 Center() => (min + max) / 2;

        /// <summary>The eight corners.</summary>
        public Vector3[] Corners()
        {
            var c = new Vector3[8];
            for (int i = 0; i < 8; i++)
                c[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
            return c;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }

        /// <summary>
        /// Closest points between the two lines through the rays; false (and both points at the origins) when they are parallel.
        /// </summary>
        public bool ClosestPoint(Ray other, out Vector3 pointOnThis, out Vector3 pointOnOther)
        {
            Vector3 w = origin - other.origin;
            double a = direction.Dot(direction), b = direction.Dot(other.direction), c = other.direction.Dot(other.direction);
            double d = direction.Dot(w), e = other.direction.Dot(w);
            double den = a * c - b * b;
            pointOnThis = origin;
            pointOnOther = other.origin;
            if (System.Math.Abs(den) <= 1e-12 * a * c) return false;
            pointOnThis = origin + direction * ((b * e - c * d) / den);
            pointOnOther = other.origin + other.direction * ((a * e - b * d) / den);
            return true;
        }
    }

    /// <summary>Plane through a point with a normal: normal . p = d.</summary>
    public struct Plane
    {
        private Vector3 normal;
        private double d;

        public Plane(Vector3 normal, Vector3 point)
        {
            this.normal = normal;
            this.normal.Normalize();
            d = this.normal.Dot(point);
        }

        /// <summary>The plane through three points (normal (p2 - p1) x (p3 - p1)).</summary>
        public Plane(Vector3 p1, Vector3 p2, Vector3 p3) : this((p2 - p1).Cross(p3 - p1), p1) { }

        /// <summary>Intersection of the segment start..end with the plane; false when parallel or outside the segment.</summary>
        public bool Intersect(Vector3 start, Vector3 end, out Vector3 intersection)
        {
            intersection = new Vector3();
            Vector3 dir = end - start;
            double den = normal.Dot(dir);
            if (System.Math.Abs(den) < 1e-15) return false;
            double s = (d - normal.Dot(start)) / den;
            if (s < 0 || s > 1) return false;
            intersection = start + dir * s;
            return true;
        }
    }
}
