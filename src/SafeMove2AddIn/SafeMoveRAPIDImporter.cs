/*
 * Reads zone and tool geometry back from RAPID data in the SafeMove module on a group's
 * controller. ImportZone reads numbered robtarget variables into a polygon of XY vertices plus top
 * and bottom Z heights; ImportTool parses a list of positions from one variable. Both report
 * failure through a false result and a translated error text, and set their out values to defaults
 * first so callers get defined values on failure.
 */
using ABB.Robotics.Controllers.RapidDomain;
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Math;
using System;
using System.Collections.Generic;

namespace SafeMove2AddIn
{
    internal static partial class SafeMoveRAPIDImporter
    {
        public static bool ImportZone(MechanicalUnitGroupViewModel mechanicalUnitGroup, int zoneId, string variablePrefix, out double top, out double bottom, out SimplePolygon2D polygon, out string error)
        {
            // Set some defaults in case any errors occur
            top = 0;
            bottom = 0;
            polygon = null;
            error = string.Empty;

            Module module;

            if (TryGetSafeMoveModule(mechanicalUnitGroup, out module))
            {
                // Import the zone
                float zTop = float.MinValue;
                // Starting at the float extremes lets the first kept vertex set both heights; top
                // and bottom end as the highest and lowest Z over all kept vertices.
                float zBottom = float.MaxValue;
                List<Vector2D> vertices = new List<Vector2D>();
                try
                {
                    // Variables are numbered from 1 up to the controller's vertex limit; for zone
                    // 3 and vertex 1 the name is the prefix followed by "3_Pos_1".
                    for (int i = 1; i <= mechanicalUnitGroup.Controller.MaximumVerticesInZones; i++)
                    {
                        RobTarget zonePosRobTarget;
                        bool success = RobTarget.TryParse(module.GetRapidData(new string[] { variablePrefix + zoneId.ToString() + "_Pos_" + i.ToString() }).StringValue, out zonePosRobTarget);
                        // Entries whose text is not a valid robtarget are skipped without an
                        // error.
                        if (success)
                        {
                            var pos = zonePosRobTarget.Trans;
                            float x = pos.X;
                            float y = pos.Y;
                            float z = pos.Z;
                            // Vertices with both X and Y within 0.01 of -9999 are skipped and do
                            // not affect the heights.
                            if (Math.Abs(-9999f - x) < 0.01 && Math.Abs(-9999f - y) < 0.01)
                            {
                                continue;
                            }

                            if (z < zBottom)
                            {
                                zBottom = z;
                            }
                            if (z > zTop)
                            {
                                zTop = z;
                            }

                            // Coordinates are rounded to five decimals before the simple-polygon
                            // check.
                            vertices.Add(new Vector2D(Math.Round(x, 5), Math.Round(y, 5)));
                        }
                    }
                }
                catch
                {
                    // Any exception while reading the module data ends the import with this read
                    // error.
                    error = TranslatableStrings.Instance.ERROR_RAPIDImport_UnableToReadRAPIDData;
                    return false;
                }

                // Vertices that do not form a simple polygon, as judged by SimplePolygon2D, fail
                // the import and leave the outputs at their defaults.
                if (!SimplePolygon2D.IsSimplePolygon(vertices))
                {
                    error = TranslatableStrings.Instance.ERROR_RAPIDImport_InvalidZoneDefinition;
                    return false;
                }

                top = zTop;
                bottom = zBottom;
                polygon = new SimplePolygon2D(vertices);
                return true;
            }
            else
            {
                error = TranslatableStrings.Instance.ERROR_RAPIDImport_CannotFindModule;
                return false;
            }
        }

        public static bool ImportTool(MechanicalUnitGroupViewModel mechanicalUnitGroup, int toolId, out List<Vector3> points, out string error)
        {
            points = null;
            error = null;

            Module module;
            bool success;

            if (TryGetSafeMoveModule(mechanicalUnitGroup, out module))
            {
                try
                {
                    string posTag = "posPSCTool";
                    string posTagValue = module.GetRapidData(new string[] { posTag + toolId.ToString() }).StringValue;
                    // Splitting "[[1,2,3],[4,5,6]]" on these separators with empty entries dropped
                    // gives "1,2,3" and "4,5,6"; each is wrapped in brackets again for
                    // Pos.TryParse.
                    string[] separators = new string[] { "[[", "],[", "]]" };
                    string[] posStringArray = posTagValue.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                    // More than eight entries counts as a read error and no list is created.
                    if (posStringArray.Length <= 4 * 2)
                    {
                        points = new List<Vector3>();
                        for (int i = 0; i < posStringArray.Length; i++)
                        {
                            Pos posTemp;
                            success = Pos.TryParse("[" + posStringArray[i] + "]", out posTemp);
                            if (!success)
                            {
                                error = TranslatableStrings.Instance.ERROR_RAPIDImport_UnableToReadRAPIDData;
                                // Stops at the first unparsable entry; the error text alone
                                // decides the false result.
                                break;
                            }
                            points.Add(new Vector3(posTemp.X, posTemp.Y, posTemp.Z));
                        }
                    }
                    else
                    {
                        error = TranslatableStrings.Instance.ERROR_RAPIDImport_UnableToReadRAPIDData;
                    }
                }
                catch
                {
                    error = TranslatableStrings.Instance.ERROR_RAPIDImport_UnableToReadRAPIDData;
                }
            }
            else
            {
                error = TranslatableStrings.Instance.ERROR_RAPIDImport_CannotFindModule;
            }

            // Success means no error text was set on any path above.
            return string.IsNullOrEmpty(error);
        }
    }
}
