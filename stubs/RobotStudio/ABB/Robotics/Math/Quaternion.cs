// Stand-in for RobotStudio's SDK: Quaternion of ABB.Robotics.Math.
using System;

namespace ABB.Robotics.Math
{
    /// <summary>Rotation quaternion in ABB order: q1 is the scalar part, q2..q4 the vector part (x, y, z).</summary>
    public struct Quaternion
    {
        public double q1, q2, q3, q4;

        public Quaternion(double q1, double q2, double q3, double q4)
        {
            this.q1 = q1;
            this.q2 = q2;
            this.q3 = q3;
            this.q4 = q4;
        }

        public static Quaternion Identity => new Quaternion(1, 0, 0, 0);

        internal static Quaternion FromAxisAngle(Vector3 axis, double angle)
        {
            axis.Normalize();
            double s = System.Math.Sin(angle / 2);
            return new Quaternion(System.Math.Cos(angle / 2), axis.x * s, axis.y * s, axis.z * s);
        }

        public override string ToString() => $"[{q1}, {q2}, {q3}, {q4}]";
    }
}
