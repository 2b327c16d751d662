/*
 * Triangulates a flat polygon into one mesh face at a given height by ear clipping. Triangulate
 * lays the points out as vertices with upward normals and puts a working index list in
 * counterclockwise order. It then keeps calling ClipTriangleEar until the list is empty; each call
 * removes one ear tip and returns its triangle.
 */
using ABB.Robotics.RobotStudio.Stations;
using SafeMoveCommon.Math;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    static class SimplePolygon2DExtensions
    {
        public static MeshFace Triangulate(this SimplePolygon2D polygon, double z)
        {
            var meshFace = new MeshFace();
            meshFace.Flags |= MeshFlags.Lighting;
            meshFace.Vertices.AddRange(polygon.Points.Select(p => new ABB.Robotics.Math.Vector3(p.X, p.Y, z)));
            meshFace.Normals.AddRange(polygon.Points.Select(p => new ABB.Robotics.Math.Vector3(0, 0, 1)));

            // The list holds positions into polygon.Points, so the returned triangles index the
            // face's vertices directly. An empty polygon skips the loop and yields a face with no
            // triangles.
            var indices = Enumerable.Range(0, polygon.Points.Count).ToList();
            // A negative signed area means clockwise order. Reversing the list makes the
            // positive-cross-product convexity test in ClipTriangleEar apply.
            if (polygon.SignedArea < 0)
            {
                indices.Reverse();
            }
            while (indices.Count > 0)
            {
                var triIndices = ClipTriangleEar(polygon, indices);

                meshFace.TriangleIndices.AddRange(triIndices);
                meshFace.WireIndices.AddRange(triIndices);
            }
            return meshFace;
        }

        private static int[] ClipTriangleEar(SimplePolygon2D polygon, List<int> indices)
        {
            int indicesCount = indices.Count;
            if (indicesCount < 3)
            {
                throw new ArgumentException("Cannot triangulate a polygon with less than 3 vertices");
            }
            else if (indicesCount == 3)
            {
                var result = indices.ToArray();
                indices.Clear();
                return result;
            }

            // Vertex a is the candidate tip, b is its predecessor and c its successor, wrapping
            // around. For a square with indices [0,1,2,3], i = 1 tests tip 1 between 0 and 2,
            // returns {0,1,2} and leaves [0,2,3] for the final call.
            for (int i = 1; i < indicesCount + 1; ++i)
            {
                int index = i % indicesCount;
                int a = indices[index];
                int b = indices[i - 1];
                int c = indices[(i + 1) % indicesCount];

                var firstVec = polygon.Points[a] - polygon.Points[b];
                var secondVec = polygon.Points[c] - polygon.Points[a];
                var cross = firstVec.Cross(secondVec);

                // Only strict left turns qualify, so collinear and reflex tips are skipped.
                if (cross > 0)
                {
                    var newPoly = new Polygon2D(new[] { polygon.Points[b], polygon.Points[a], polygon.Points[c] });
                    // Stays true only when no other remaining vertex lies inside the candidate
                    // triangle.
                    bool containsOther = true;
                    for (int j = 0; j < indicesCount; ++j)
                    {
                        var x = indices[j];
                        if (x != a && x != b && x != c)
                        {
                            if (newPoly.IsInside(polygon.Points[x]))
                            {
                                containsOther = false;
                                break;
                            }
                        }
                    }
                    if (containsOther)
                    {
                        indices.RemoveAt(index);
                        return new[] { b, a, c };
                    }
                }
            }
            throw new InvalidOperationException("Could not find a ear, this should be mathematical impossible! Are you sure the polygon is in counter clockwise order? It cannot be self intersecting either.");
        }
    }
}
