// Stand-in for RobotStudio's SDK: Vector2, Vector3 and Vector4 of ABB.Robotics.Math.
using System;

namespace ABB.Robotics.Math
{
    public struct Vector2
    {
        public double x, y;

        public Vector2(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString() => $"[{x}, {y}]";
    }

    public struct Vector3
    {
        public double x, y, z;

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>The x, y and z of a 4D vector (w is dropped).</summary>
        public Vector3(Vector4 v) : this(v.x, v.y, v.z) { }

        public Vector3 Add(Vector3 v) => this + v;

        public double Dot(Vector3 v) => x * v.x + y * v.y + z * v.z;

        public Vector3 Cross(Vector3 v) => new Vector3(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);

        public double Length() => System.Math.Sqrt(Dot(this));

        /// <summary>Scales this vector to length 1 (in place); a zero vector stays zero.</summary>
        public void Normalize()
        {
            double l = Length();
            if (l > 0) { x /= l; y /= l; z /= l; }
        }

        /// <summary>True when every component differs by at most 1e-6.</summary>
        public bool AlmostEquals(Vector3 v) =>
            System.Math.Abs(x - v.x) <= 1e-6 && System.Math.Abs(y - v.y) <= 1e-6 && System.Math.Abs(z - v.z) <= 1e-6;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, double b) => new Vector3(a.x * b, a.y * b, a.z * b);
        public static Vector3 operator /(Vector3 a, double b) => new Vector3(a.x / b, a.y / b, a.z / b);

        public override string ToString() => $"[{x}, {y}, {z}]";
    }

    public struct Vector4
    {
        public double x, y, z, w;

        public Vector4(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public Vector4(Vector3 v, double w) : this(v.x, v.y, v.z, w) { }

        public override string ToString() => $"[{x}, {y}, {z}, {w}]";
    }
}
