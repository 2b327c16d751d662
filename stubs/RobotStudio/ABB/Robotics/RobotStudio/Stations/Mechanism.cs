// Stand-in for RobotStudio's SDK: Mechanism (a serial chain of joints and links), its flanges and type.
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum MechanismType { Robot, Device, RevoluteJoint }

    /// <summary>
    /// A serial chain built by the host with <see cref="AddJoint"/>: joint i moves link i+1 relative to link i
    /// (link 0 is the base). Joint origins, axes, link vertices and flange offsets are given in mechanism
    /// coordinates at the home pose (all joint values zero); a joint's frame has its Z along the axis.
    /// </summary>
    public class Mechanism : GraphicComponent
    {
        private readonly List<Joint> joints = new List<Joint>();
        private readonly List<GraphicComponent> links = new List<GraphicComponent>();
        private readonly List<Flange> flanges = new List<Flange>();
        private double[] values = new double[0];

        public Mechanism(string name, MechanismType mechanismType) : base(name)
        {
            MechanismType = mechanismType;
            AddLink();
        }

        /// <summary>Raised by SetJointValues with notify = true.</summary>
        public event EventHandler JointValuesChanged;

        public MechanismType MechanismType { get; }
        public RsTask Task { get; internal set; }
        public string UniqueId { get; } = Guid.NewGuid().ToString();

        /// <summary>Adds a rotating (angle in radians) or linear (distance in meters) joint and the link it moves.</summary>
        public void AddJoint(Vector3 origin, Vector3 axis, bool linear)
        {
            axis.Normalize();
            var y = axis.Cross(System.Math.Abs(axis.x) < 0.9 ? new Vector3(1, 0, 0) : new Vector3(0, 1, 0));
            y.Normalize();
            joints.Add(new Joint { Origin = origin, Axis = axis, Linear = linear, Home = new Matrix4(y.Cross(axis), y, axis, origin) });
            Array.Resize(ref values, joints.Count);
            AddLink();
        }

        /// <summary>Adds a flange on the last link; offset is relative to that link.</summary>
        public Flange AddFlange(Matrix4 offset)
        {
            var flange = new Flange(links[links.Count - 1], offset);
            flanges.Add(flange);
            return flange;
        }

        public Flange[] GetFlanges() => flanges.ToArray();

        public double[] GetJointValues() => (double[])values.Clone();

        public bool SetJointValues(double[] values, bool notify) => SetJointValues(values, notify, false);

        /// <summary>Sets all joint values; false if the count does not match. The stand-in has no joint limits.</summary>
        public bool SetJointValues(double[] values, bool notify, bool checkLimits)
        {
            if (values == null || values.Length != joints.Count) return false;
            this.values = (double[])values.Clone();
            if (notify) JointValuesChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>The frame of joint jointIndex (Z along its axis, turned by its value) in mechanism coordinates.</summary>
        public Matrix4 GetJointTransform(int jointIndex) => LinkMatrix(jointIndex + 1) * joints[jointIndex].Home;

        /// <summary>The link joint jointIndex is mounted on (0: the base link; joint count: the last link).</summary>
        public bool GetParentLink(int jointIndex, out GraphicComponent link)
        {
            link = jointIndex >= 0 && jointIndex < links.Count ? links[jointIndex] : null;
            return link != null;
        }

        /// <summary>The vertices of the mechanism and its links at the current pose, in mechanism coordinates.</summary>
        public Vector3[] GetAllVertices() =>
            Vertices.Concat(links.SelectMany(l => { var m = l.Transform.Matrix; return l.Vertices.Select(m.MultiplyPoint); })).ToArray();

        internal override IEnumerable<Vector3> LocalVertices() => GetAllVertices();

        private void AddLink()
        {
            int index = links.Count;
            links.Add(new GraphicComponent(Name + "_Link" + index, () => LinkMatrix(index)) { Parent = this });
        }

        private Matrix4 LinkMatrix(int linkIndex)
        {
            var m = Matrix4.Identity;
            for (int i = 0; i < linkIndex; i++) m = m * Motion(i);
            return m;
        }

        private Matrix4 Motion(int i)
        {
            var joint = joints[i];
            var m = Matrix4.Identity;
            if (joint.Linear)
            {
                m.Translation = joint.Axis * values[i];
                return m;
            }
            m = new Matrix4(joint.Axis, values[i]);
            m.Translation = joint.Origin - m.MultiplyVector(joint.Origin);
            return m;
        }

        private struct Joint
        {
            public Vector3 Origin, Axis;
            public bool Linear;
            public Matrix4 Home;
        }
    }

    /// <summary>A tool mounting point on a link of a mechanism.</summary>
    public class Flange : ProjectObject
    {
        internal Flange(GraphicComponent link, Matrix4 offset)
        {
            Link = link;
            Offset = offset;
        }

        public GraphicComponent Link { get; }

        /// <summary>Relative to <see cref="Link"/>.</summary>
        public Matrix4 Offset { get; }

        public Matrix4 GlobalMatrix => Link.Transform.GlobalMatrix * Offset;
    }
}
