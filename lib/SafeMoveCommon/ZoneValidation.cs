using System.Collections.Generic;
using SafeMoveCommon.Math;

namespace SafeMoveCommon
{
    /// <summary>Result of a zone validation; <see cref="Valid"/> and <see cref="Ok"/> both mean accepted.</summary>
    public enum ValidationStatus
    {
        Valid = 0,
        /// <summary>
        /// Ok shares the value 0 with Valid, so a switch cannot have separate cases for both.
        /// </summary>
        Ok = Valid,
        InvalidVertex,
        TooManyVertices,
    }

    /// <summary>Decides whether a polygon is acceptable as a zone outline of a controller.</summary>
    public interface IZoneValidator
    {
        ValidationStatus Validate(Polygon2D polygon, out string errorMessage);

        ValidationStatus Validate(IEnumerable<Vector2D> points, out string errorMessage);
    }

    /// <summary>
    /// Coordinate comparisons use EPS, while cross products and areas are compared against EPS
    /// squared (1e-12).
    /// </summary>
    public static class Constants
    {
        /// <summary>Tolerance for comparing coordinates (metres).</summary>
        public const double EPS = 1e-6;
    }
}
