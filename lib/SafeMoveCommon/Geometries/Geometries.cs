using System.Collections.Generic;
using ABB.Robotics.Math;

namespace SafeMoveCommon.Geometries
{
    /// <summary>A shape fixed to a moving frame (e.g. the tool on the flange), described by points in that frame.</summary>
    public interface IGeometry
    {
        /// <summary>The points that outline the shape, in the coordinates of its frame.</summary>
        IEnumerable<Vector3> Points { get; }
    }

    /// <summary>A single point, e.g. a tool point in flange coordinates.</summary>
    public class PointGeometry : IGeometry
    {
        public PointGeometry(Vector3 position)
        {
            Position = position;
        }

        public Vector3 Position { get; }

        public IEnumerable<Vector3> Points
        {
            get { yield return Position; }
        }
    }
}
