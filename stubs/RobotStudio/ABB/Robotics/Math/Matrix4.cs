// Stand-in for RobotStudio's SDK: Matrix4, the 4x4 homogeneous transform of ABB.Robotics.Math.
using System;

namespace ABB.Robotics.Math
{
    /// <summary>
    /// Homogeneous transform with column vectors: x, y, z are the rotated axes, t the translation,
    /// and a point maps as p' = M * p. Euler angles follow RobotStudio's ZYX convention: the vector
    /// (rx, ry, rz) stands for R = Rz(rz) * Ry(ry) * Rx(rx), angles in radians.
    /// </summary>
    public struct Matrix4
    {
        public Vector4 x, y, z, t;

        public Matrix4(Vector4 x, Vector4 y, Vector4 z, Vector4 t)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.t = t;
        }

        /// <summary>Axes and translation given as columns.</summary>
        public Matrix4(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis, Vector3 translation)
            : this(new Vector4(xAxis, 0), new Vector4(yAxis, 0), new Vector4(zAxis, 0), new Vector4(translation, 1)) { }

        /// <summary>Translation and Euler ZYX angles (rx, ry, rz).</summary>
        public Matrix4(Vector3 translation, Vector3 eulerZYX) : this()
        {
            double ca = System.Math.Cos(eulerZYX.x), sa = System.Math.Sin(eulerZYX.x);
            double cb = System.Math.Cos(eulerZYX.y), sb = System.Math.Sin(eulerZYX.y);
            double cc = System.Math.Cos(eulerZYX.z), sc = System.Math.Sin(eulerZYX.z);
            x = new Vector4(cc * cb, sc * cb, -sb, 0);
            y = new Vector4(cc * sb * sa - sc * ca, sc * sb * sa + cc * ca, cb * sa, 0);
            z = new Vector4(cc * sb * ca + sc * sa, sc * sb * ca - cc * sa, cb * ca, 0);
            t = new Vector4(translation, 1);
        }

        /// <summary>Translation and rotation given as a unit quaternion.</summary>
        public Matrix4(Vector3 translation, Quaternion rotation) : this()
        {
            double w = rotation.q1, a = rotation.q2, b = rotation.q3, c = rotation.q4;
            double n = w * w + a * a + b * b + c * c;
            double s = n > 0 ? 2 / n : 0;
            x = new Vector4(1 - s * (b * b + c * c), s * (a * b + w * c), s * (a * c - w * b), 0);
            y = new Vector4(s * (a * b - w * c), 1 - s * (a * a + c * c), s * (b * c + w * a), 0);
            z = new Vector4(s * (a * c + w * b), s * (b * c - w * a), 1 - s * (a * a + b * b), 0);
            t = new Vector4(translation, 1);
        }

        /// <summary>Rotation by angle (radians, right hand) about axis through the origin.</summary>
        public Matrix4(Vector3 axis, double angle)
            : this(new Vector3(), Quaternion.FromAxisAngle(axis, angle)) { }

        public static Matrix4 Identity => new Matrix4(new Vector4(1, 0, 0, 0), new Vector4(0, 1, 0, 0), new Vector4(0, 0, 1, 0), new Vector4(0, 0, 0, 1));

        public Vector3 Translation
        {
            get => new Vector3(t);
            set => t = new Vector4(value, 1);
        }

        public Vector3 EulerZYX
        {
            get
            {
                double ry = System.Math.Atan2(-x.z, System.Math.Sqrt(x.x * x.x + x.y * x.y));
                if (System.Math.Abs(System.Math.Cos(ry)) < 1e-12)
                    return new Vector3(System.Math.Atan2(-z.y, y.y), ry, 0); // gimbal lock: rz taken as 0
                return new Vector3(System.Math.Atan2(y.z, z.z), ry, System.Math.Atan2(x.y, x.x));
            }
        }

        public Quaternion Quaternion
        {
            get
            {
                double tr = x.x + y.y + z.z;
                double w, a, b, c;
                if (tr > 0)
                {
                    double s = System.Math.Sqrt(tr + 1) * 2;
                    w = s / 4; a = (y.z - z.y) / s; b = (z.x - x.z) / s; c = (x.y - y.x) / s;
                }
                else if (x.x > y.y && x.x > z.z)
                {
                    double s = System.Math.Sqrt(1 + x.x - y.y - z.z) * 2;
                    w = (y.z - z.y) / s; a = s / 4; b = (y.x + x.y) / s; c = (z.x + x.z) / s;
                }
                else if (y.y > z.z)
                {
                    double s = System.Math.Sqrt(1 + y.y - x.x - z.z) * 2;
                    w = (z.x - x.z) / s; a = (y.x + x.y) / s; b = s / 4; c = (z.y + y.z) / s;
                }
                else
                {
                    double s = System.Math.Sqrt(1 + z.z - x.x - y.y) * 2;
                    w = (x.y - y.x) / s; a = (z.x + x.z) / s; b = (z.y + y.z) / s; c = s / 4;
                }
                if (w < 0) { w = -w; a = -a; b = -b; c = -c; }
                return new Quaternion(w, a, b, c);
            }
        }

        public bool IsNaN
        {
            get
            {
                foreach (var c in new[] { x, y, z, t })
                    if (double.IsNaN(c.x) || double.IsNaN(c.y) || double.IsNaN(c.z) || double.IsNaN(c.w)) return true;
                return false;
            }
        }

        public bool AlmostEquals(Matrix4 m, double eps)
        {
            double[,] a = ToArray(), b = m.ToArray();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    if (!(System.Math.Abs(a[r, c] - b[r, c]) <= eps)) return false;
            return true;
        }

        /// <summary>Axis.X/Y/Z: that column (the frame's axis in the outer frame).</summary>
        public Vector3 GetAxisVector(Axis axis) => new Vector3(axis == Axis.X ? x : axis == Axis.Y ? y : z);

        /// <summary>Makes the rotation part orthonormal (keeps the x axis direction and the xy plane).</summary>
        public void CleanRigid()
        {
            Vector3 ax = new Vector3(x), ay = new Vector3(y);
            ax.Normalize();
            Vector3 az = ax.Cross(ay);
            az.Normalize();
            ay = az.Cross(ax);
            this = new Matrix4(ax, ay, az, Translation);
        }

        /// <summary>Inverts a rigid transform in place: R' = R^T, t' = -R^T t.</summary>
        public void InvertRigid()
        {
            Vector3 p = Translation;
            var rx = new Vector3(x.x, y.x, z.x);
            var ry = new Vector3(x.y, y.y, z.y);
            var rz = new Vector3(x.z, y.z, z.z);
            this = new Matrix4(rx, ry, rz, new Vector3());
            Translation = MultiplyVector(p) * -1;
        }

        /// <summary>Rotates this transform by angle (radians) about axis given in the outer frame, through its origin: M = R * M.</summary>
        public void Rotate(Vector3 axis, double angle) => this = new Matrix4(axis, angle) * this;

        public Matrix4 Multiply(Matrix4 m) => this * m;

        public Vector3 MultiplyPoint(Vector3 p) => MultiplyVector(p) + Translation;

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            x.x * v.x + y.x * v.y + z.x * v.z,
            x.y * v.x + y.y * v.y + z.y * v.z,
            x.z * v.x + y.z * v.y + z.z * v.z);

        public static Matrix4 operator *(Matrix4 a, Matrix4 b) => new Matrix4(a.Mul(b.x), a.Mul(b.y), a.Mul(b.z), a.Mul(b.t));

        private Vector4 Mul(Vector4 v) => new Vector4(
            x.x * v.x + y.x * v.y + z.x * v.z + t.x * v.w,
            x.y * v.x + y.y * v.y + z.y * v.z + t.y * v.w,
            x.z * v.x + y.z * v.y + z.z * v.z + t.z * v.w,
            x.w * v.x + y.w * v.y + z.w * v.z + t.w * v.w);

        private double[,] ToArray() => new double[,]
        {
            { x.x, y.x, z.x, t.x }, { x.y, y.y, z.y, t.y }, { x.z, y.z, z.z, t.z }, { x.w, y.w, z.w, t.w }
        };

        public override string ToString() => $"[{x}, {y}, {z}, {t}]";
    }
}
