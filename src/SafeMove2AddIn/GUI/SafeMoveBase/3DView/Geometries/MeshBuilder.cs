using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    /// <summary>
    /// These static helpers build lists of MeshFace. The segment counts are numbers of angle
    /// samples, so n samples give n - 1 slices.
    /// </summary>
    static class MeshBuilder
    {
        /// <summary>
        /// Creates a partial sphere with a given offset, radius, angles and number of segments.
        /// </summary>
        /// <param name="offset">The center of the perfect sphere</param>
        /// <param name="radius">The acutal radius of the perfect sphere</param>
        /// <param name="minXYAngle">The minimal XY-plane angle of the partial sphere in radians</param>
        /// <param name="maxXYAngle">The maximum XY-plane angle of the partial sphere in radians</param>
        /// <param name="minXZAngle">The minimal XZ-plane angle of the partial sphere in radians</param>
        /// <param name="maxXZAngle">The maximum XZ-plane angle of the partial sphere in radians</param>
        /// <param name="numXYSegments">How many segments should the XY-plane angle be split into</param>
        /// <param name="numXZSegments">How many segments should the XZ-plane angle be split into</param>
        /// <param name="faceMaterial">The material the mesh face should have</param>
        /// <param name="faceFlags">The triangle mesh flags building the mesh face</param>
        /// <param name="drawFacesToCenter">If the partial sphere does not include the first angle, should a traingle mesh be added to cover the "open sphere"</param>
        /// <returns>The resulting partial sphere with material and vertices</returns>
        public static IEnumerable<MeshFace> CreatePartialSphere(Vector3 offset, double radius, double minXYAngle, double maxXYAngle, double minXZAngle, double maxXZAngle, int numXYSegments, int numXZSegments,
                                                                Material faceMaterial, MeshFlags faceFlags, bool drawFacesToCenter = false)
        {
            var meshFaces = new List<MeshFace>();
            double xyLength = maxXYAngle - minXYAngle;
            double xzLength = maxXZAngle - minXZAngle;
            // Example: minXYAngle 0, maxXYAngle π and numXYSegments 5 give a step of π/4 and 4
            // slices. A count of 1 or less runs no loop and returns an empty list.
            double xyStepLength = (maxXYAngle - minXYAngle) / (numXYSegments - 1);
            double xzStepLength = (maxXZAngle - minXZAngle) / (numXZSegments - 1);

            for (int xyIndex = 0; xyIndex < numXYSegments - 1; ++xyIndex)
            {
                double firstXYangle = minXYAngle + xyStepLength * xyIndex; //angle of current slice
                // xyIndex + 1 never reaches numXYSegments, so the modulo leaves it as is and the
                // last slice ends exactly at maxXYAngle.
                double secondXYangle = minXYAngle + xyStepLength * ((xyIndex + 1) % numXYSegments); //angle of next slice
                var xyPointA = new Vector3(Math.Cos(firstXYangle) * radius, Math.Sin(firstXYangle) * radius, 0); // x and y-coordinate
                var xyPointB = new Vector3(Math.Cos(secondXYangle) * radius, Math.Sin(secondXYangle) * radius, 0);

                for (int xzIndex = 0; xzIndex < numXZSegments - 1; ++xzIndex)
                {
                    // The XZ angle acts as elevation: its sine gives z, and its cosine scales the
                    // XY point.
                    double firstXZAngle = minXZAngle + xzStepLength * xzIndex; //angle of current slice
                    double secondXZAngle = minXZAngle + xzStepLength * ((xzIndex + 1) % numXZSegments); //angle of next slice

                    Vector3 positionOne = new Vector3(0, 0, Math.Sin(firstXZAngle) * radius);
                    Vector3 positionTwo = new Vector3(0, 0, Math.Sin(secondXZAngle) * radius);

                    double cosFirstXZAngle = Math.Cos(firstXZAngle);
                    double cosSecondXZAngle = Math.Cos(secondXZAngle);

                    // point1 and point2 lie on the first elevation, point3 and point4 on the
                    // second. Within each pair the XY angle runs from first to second.
                    var point1 = positionOne + xyPointA * cosFirstXZAngle;
                    var point2 = positionOne + xyPointB * cosFirstXZAngle;
                    var point3 = positionTwo + xyPointA * cosSecondXZAngle;
                    var point4 = positionTwo + xyPointB * cosSecondXZAngle;

                    //If the slice passes over the top or the bottom pole
                    if ((firstXZAngle < Math.PI / 2.0 && secondXZAngle > Math.PI / 2.0) || (firstXZAngle < Math.PI * 1.5 && secondXZAngle > Math.PI * 1.5))
                    {
                        var topPoint = firstXZAngle < Math.PI / 2.0 ? new Vector3(0, 0, radius) : new Vector3(0, 0, -radius);
                        var meshFace = new MeshFace();
                        meshFace.Material = faceMaterial;
                        meshFace.Flags |= faceFlags;

                        // Vertex 0 is the pole, and the index table fans triangles 0-1-2 and 0-3-4
                        // from it.
                        meshFace.Vertices.Add(offset + topPoint);
                        // Every vertex lies on the sphere around offset, so its position over its
                        // length is the outward unit normal. This needs a nonzero radius.
                        meshFace.Normals.Add(topPoint / topPoint.Length());
                        meshFace.Vertices.Add(offset + point1);
                        meshFace.Normals.Add(point1 / point1.Length());
                        meshFace.Vertices.Add(offset + point2);
                        meshFace.Normals.Add(point2 / point2.Length());
                        meshFace.Vertices.Add(offset + point3);
                        meshFace.Normals.Add(point3 / point3.Length());
                        meshFace.Vertices.Add(offset + point4);
                        meshFace.Normals.Add(point4 / point4.Length());
                        meshFace.TriangleIndices.AddRange(partialSphereTopAndBottomIndices);
                        meshFace.WireIndices.AddRange(partialSphereTopAndBottomWireIndices);
                        meshFaces.Add(meshFace);
                    }
                    else
                    {
                        var meshFace = new MeshFace();
                        meshFace.Material = faceMaterial;
                        meshFace.Flags |= faceFlags;

                        meshFace.Vertices.Add(offset + point1);
                        meshFace.Normals.Add(point1 / point1.Length());
                        meshFace.Vertices.Add(offset + point2);
                        meshFace.Normals.Add(point2 / point2.Length());
                        meshFace.Vertices.Add(offset + point3);
                        meshFace.Normals.Add(point3 / point3.Length());
                        meshFace.Vertices.Add(offset + point4);
                        meshFace.Normals.Add(point4 / point4.Length());
                        meshFace.TriangleIndices.AddRange(partialSphereIndices);
                        meshFace.WireIndices.AddRange(partialSphereWireIndices);
                        meshFaces.Add(meshFace);
                    }
                    #region adding optional triangle meshes at open ends
                    if (drawFacesToCenter)
                    {
                        // Only the inner xzIndex tests decide whether a closing face is added;
                        // edge slices in XY alone add nothing.
                        if (xyIndex == 0 || xyIndex == numXYSegments - 2 || xzIndex == 0 || xzIndex == numXZSegments - 2) //If on first or last angle
                        {
                            // A full turn in XZ leaves no open end, so no closing faces are
                            // needed.
                            if (xzLength < (Math.PI * 2)) // only draw top and bottom, if not covered completely by XZ-angle
                            {
                                if (xzIndex == 0) //draw bottom closing
                                {
                                    // The first elevation ring is closed with a triangle to the
                                    // sphere center.
                                    meshFaces.Add(CreateTriangleFace(point1 + offset, point2 + offset, offset, faceMaterial, faceFlags));
                                }
                                else if (xzIndex == numXZSegments - 2) //draw top closing
                                {
                                    meshFaces.Add(CreateTriangleFace(point3 + offset, point4 + offset, offset, faceMaterial, faceFlags));
                                }
                            }
                        }
                    }
                    #endregion
                }


            }
            return meshFaces;
        }
        /// <summary>
        /// Vertices 0 to 3 are point1 to point4, and the quad is split into triangles 0-3-2 and
        /// 0-1-3.
        /// </summary>
        static readonly int[] partialSphereIndices = new int[] { 0, 3, 2, 0, 1, 3 };
        static readonly int[] partialSphereWireIndices = new int[] { 0, 3, 0, 1, 2, 0, 3, 2, 1, 3 };
        static readonly int[] partialSphereTopAndBottomIndices = new int[] { 0, 1, 2, 0, 3, 4 };
        static readonly int[] partialSphereTopAndBottomWireIndices = new int[] { 0, 1, 0, 2, 2, 1, 0, 3, 0, 4, 3, 4 };

        static readonly int[] partialSphereFaceToCenterIndices = new int[] { 0, 1, 2 };
        static readonly int[] partialSphereFaceToCenterWireIndices = new int[] { 0, 1, 1, 2, 2, 0 };

        private static MeshFace CreateTriangleFace(Vector3 p1, Vector3 p2, Vector3 p3, Material faceMaterial, MeshFlags faceFlags)
        {
            var meshFace = new MeshFace() { Material = faceMaterial };
            meshFace.Flags |= faceFlags;
            // With p3 at the sphere center, the normal points along (p1 - p3) × (p2 - p3), so
            // swapping p1 and p2 flips it. All three vertices share this normal, which gives flat
            // shading.
            var normal = (p1 - p3).Cross(p2 - p3);
            normal.Normalize();
            meshFace.Vertices.Add(p1);
            meshFace.Normals.Add(normal);
            meshFace.Vertices.Add(p2);
            meshFace.Normals.Add(normal);
            meshFace.Vertices.Add(p3);
            meshFace.Normals.Add(normal);
            meshFace.TriangleIndices.AddRange(partialSphereFaceToCenterIndices);
            meshFace.WireIndices.AddRange(partialSphereFaceToCenterWireIndices);
            return meshFace;
        }

        /// <summary>
        /// Creates a partial cylinder with the given offset, angles, radius and height.
        /// </summary>
        /// <param name="pose">The position and orientation of the cylinder</param>
        /// <param name="radius">The radius of the cylinder</param>
        /// <param name="lengthZ">The length of the cylinder in units</param>
        /// <param name="minAngle">The minimal angle of the partial cylinder in radians</param>
        /// <param name="maxAngle">The maximum angle of the partial cylinder in radians</param>
        /// <param name="numSegments">How many segments should the cylinder be split into</param>
        /// <param name="faceMaterial">The material the mesh face should have</param>
        /// <param name="faceFlags">The triangle mesh flags building the mesh face</param>
        /// <returns>The resulting partial cylinder with material and vertices</returns>
        public static IEnumerable<MeshFace> CreatePartialCylinder(Matrix4 pose, double radius, double lengthZ, double minAngle, double maxAngle, int numSegments, Material faceMaterial, MeshFlags faceFlags)
        {
            var meshfaces = new List<MeshFace>();
            // As with the sphere, numSegments counts angle samples. Example: 0 to π/2 with 4
            // samples gives a step of π/6 and 3 faces.
            double angleStep = (maxAngle - minAngle) / (numSegments - 1);
            for (var i = 0; i < numSegments - 1; ++i)
            {
                var meshFace = new MeshFace();
                meshFace.Material = faceMaterial;
                meshFace.Flags |= faceFlags;
                AddCylinderVertex(pose, radius, lengthZ, minAngle + angleStep * i, meshFace);
                AddCylinderVertex(pose, radius, lengthZ, minAngle + angleStep * ((i + 1) % numSegments), meshFace);


                meshFace.TriangleIndices.AddRange(partialCylinderTriangleIndices);
                meshFace.WireIndices.AddRange(partialCylinderWireIndices);
                meshfaces.Add(meshFace);

            }
            return meshfaces;
        }

        /// <summary>
        /// Each angle adds a bottom vertex at z = 0 and a top vertex at z = lengthZ in the local
        /// frame, and pose places both. The normal goes through MultiplyVector so the translation
        /// of pose does not affect it.
        /// </summary>
        private static void AddCylinderVertex(Matrix4 pose, double radius, double lengthZ, double angle, MeshFace face)
        {
            var baseVertex = new Vector3(Math.Cos(angle) * radius, Math.Sin(angle) * radius, 0);
            var zOffsetVertex = new Vector3(baseVertex.x, baseVertex.y, lengthZ);
            var rotatedNormal = pose.MultiplyVector(baseVertex);
            rotatedNormal.Normalize();
            face.Vertices.Add(pose.MultiplyPoint(baseVertex));
            face.Vertices.Add(pose.MultiplyPoint(zOffsetVertex));
            face.Normals.Add(rotatedNormal);
            face.Normals.Add(rotatedNormal);
        }

        /// <summary>
        /// Per face, vertices 0 and 1 are bottom and top at the first angle and 2 and 3 at the
        /// second. Triangles 0-3-1 and 0-2-3 cover the quad.
        /// </summary>
        static readonly int[] partialCylinderTriangleIndices = new int[] { 0, 3, 1, 0, 2, 3 };
        static readonly int[] partialCylinderWireIndices = new int[] { 0, 3, 0, 2, 3, 1, 2, 3 };
    }
}
