// Stand-in for RobotStudio's SDK: GraphicComponent, its frames and Transform.
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>A placed object with a transform and geometry (given as vertices in its own coordinates).</summary>
    public class GraphicComponent : ProjectObject, IAttachableChild
    {
        private readonly List<Frame> frames = new List<Frame>();

        public GraphicComponent(string name) : this(name, null) { }

        internal GraphicComponent(string name, Func<Matrix4> localMatrix)
        {
            Name = name;
            Transform = new Transform(ParentGlobalMatrix, localMatrix,
                () => RaiseProjectObjectChanged(this, ProjectObjectChangeType.TransformUpdated));
        }

        public string Name { get; }

        /// <summary>The station or mechanism holding this component; null while not placed.</summary>
        public ProjectObject Parent { get; internal set; }

        /// <summary>Placement relative to the parent.</summary>
        public Transform Transform { get; }

        public IEnumerable<Frame> Frames => frames;

        /// <summary>The geometry's vertices in the component's coordinates.</summary>
        public List<Vector3> Vertices { get; } = new List<Vector3>();

        /// <summary>Axis-aligned box of the geometry, in local (false) or world (true) coordinates.</summary>
        public BoundingBox GetBoundingBox(bool global)
        {
            var points = LocalVertices().Select(p => global ? Transform.GlobalMatrix.MultiplyPoint(p) : p).ToList();
            if (points.Count == 0) return new BoundingBox();
            return new BoundingBox(
                new Vector3(points.Min(p => p.x), points.Min(p => p.y), points.Min(p => p.z)),
                new Vector3(points.Max(p => p.x), points.Max(p => p.y), points.Max(p => p.z)));
        }

        internal virtual IEnumerable<Vector3> LocalVertices() => Vertices;

        private Matrix4 ParentGlobalMatrix() =>
            (Parent as GraphicComponent)?.Transform.GlobalMatrix ?? (Parent as Station)?.Transform.GlobalMatrix ?? Matrix4.Identity;
    }

    public enum FrameType { MountPoint }

    public class Frame : ProjectObject
    {
        internal Frame(FrameType frameType, Transform owner)
        {
            FrameType = frameType;
            Transform = new Transform(() => owner.GlobalMatrix, null, null);
        }

        public FrameType FrameType { get; }

        /// <summary>Placement relative to the owning component.</summary>
        public Transform Transform { get; }
    }

    /// <summary>A placement: Matrix relative to the parent, GlobalMatrix in world coordinates.</summary>
    public class Transform
    {
        private readonly Func<Matrix4> parentGlobal;
        private readonly Func<Matrix4> local;
        private readonly Action changed;
        private Matrix4 matrix = Matrix4.Identity;

        /// <param name="parentGlobal">The parent's world matrix (null: world).</param>
        /// <param name="local">Computes Matrix (null: Matrix is stored and settable).</param>
        /// <param name="changed">Called after Matrix is set.</param>
        internal Transform(Func<Matrix4> parentGlobal, Func<Matrix4> local, Action changed)
        {
            this.parentGlobal = parentGlobal;
            this.local = local;
            this.changed = changed;
        }

        public Matrix4 Matrix
        {
            get => local?.Invoke() ?? matrix;
            set
            {
                matrix = value;
                changed?.Invoke();
            }
        }

        public Matrix4 GlobalMatrix => parentGlobal == null ? Matrix : parentGlobal() * Matrix;

        public Vector3 Translation => Matrix.Translation;
    }
}
