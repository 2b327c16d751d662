/*
 * Checks a zone outline before it is accepted and returns a status with a translated message for
 * failures. A zone is valid only if its points form a simple polygon with at most eight vertices.
 */
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon;
using SafeMoveCommon.Math;
using System.Collections.Generic;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMove_1
{
    public class ZoneValidator : IZoneValidator
    {
        public static ZoneValidator Instance { get; private set; }

        static ZoneValidator()
        {
            Instance = new ZoneValidator();
        }

        public ValidationStatus Validate(Polygon2D polygon, out string errorMessage)
        {
            return Validate(polygon.Points, out errorMessage);
        }

        /// <summary>
        /// The shape test runs before the count test. A self-intersecting outline with ten points
        /// therefore reports InvalidVertex, not TooManyVertices. On success errorMessage stays
        /// null.
        /// </summary>
        public ValidationStatus Validate(IEnumerable<Vector2D> points, out string errorMessage)
        {
            errorMessage = null;

            if (!(Polygon2D.IsPolygon(points) && SimplePolygon2D.IsSimplePolygon(points)))
            {
                errorMessage = ValidationStatusToTranslatableString(ValidationStatus.InvalidVertex);
                return ValidationStatus.InvalidVertex;
            }

            // The upper limit is inclusive: eight points pass and nine fail.
            if (points.Count() > 8)
            {
                errorMessage = ValidationStatusToTranslatableString(ValidationStatus.TooManyVertices);
                return ValidationStatus.TooManyVertices;
            }

            return ValidationStatus.Ok;
        }

        /// <summary>
        /// Only InvalidVertex has its own message. Every other status maps to the
        /// unable-to-insert-vertex text, including TooManyVertices and Ok.
        /// </summary>
        public static string ValidationStatusToTranslatableString(ValidationStatus validationStatus)
        {
            string errorString = "";
            switch (validationStatus)
            {
                case ValidationStatus.InvalidVertex:
                    errorString = TranslatableStrings.Instance.ERROR_ZoneIsNotAValidPolygon;
                    break;

                default:
                    errorString = TranslatableStrings.Instance.ERROR_UnableToInsertVertex;
                    break;
            }
            return errorString;
        }
    }
}
