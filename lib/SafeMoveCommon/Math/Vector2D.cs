using System;

namespace SafeMoveCommon.Math
{
    /// <summary>A point or vector in the plane (task frame XY, metres).</summary>
    public struct Vector2D
    {
        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Length => System.Math.Sqrt(LengthSqrt);

        /// <summary>The squared length.</summary>
        public double LengthSqrt => X * X + Y * Y;

        public double Dot(Vector2D other) => X * other.X + Y * other.Y;

        /// <summary>The z component of the 3D cross product; positive when <paramref name="other"/> turns counter-clockwise.</summary>
        public double Cross(Vector2D other) => X * other.Y - Y * other.X;

        public static Vector2D operator +(Vector2D a, Vector2D b) => new Vector2D(a.X + b.X, a.Y + b.Y);

        public static Vector2D operator -(Vector2D a, Vector2D b) => new Vector2D(a.X - b.X, a.Y - b.Y);

        public static Vector2D operator *(Vector2D a, double f) => new Vector2D(a.X * f, a.Y * f);

        public override string ToString() => $"[{X}, {Y}]";
    }
}
