using System;
using System.Collections.Generic;
using SculptKernel.Geometry;

namespace SculptKernel.editor
{
    /// <summary>
    /// One step of smooth subdivision of a whole sculpt mesh: every quad becomes four quads
    /// (Catmull-Clark) and every triangle four triangles (Loop), so the face type is kept. Border
    /// edges stay on the border: their new points are midpoints and border vertices move along the
    /// border only.
    /// </summary>
    internal class SubdivisionSc
    {
        /// <summary>
        /// Writes the subdivided positions and faces of baseMesh into newMesh and returns it. The new
        /// vertices are laid out as the old ones, then one per edge, then one per quad.
        /// </summary>
        internal MeshSculpt fullSubdivision(MeshSculpt baseMesh, MeshSculpt newMesh)
        {
            float[] v = baseMesh.MeshData.VertexData.VerticesXYZ;
            int[] faces = baseMesh.MeshData.IndexData.GetFaces();
            // Faces are stored with a stride of 4. A fourth index below 0 marks a triangle, so
            // numFaces is the length divided by 4 whatever the face type.
            int numVerts = v.Length / 3;
            int numFaces = faces.Length / 4;
            // The face type is read for the whole mesh. Only quad meshes get face points and
            // center vertices.
            bool quads = baseMesh.GetQuadsType();

            // Edges in the order met, with the faces using each and, per face corner, its edge.
            var edgeIndex = new Dictionary<long, int>();
            var edgeVerts = new List<int>();
            var edgeFaces = new List<List<int>>();
            var faceEdges = new int[numFaces * 4];
            for (int f = 0; f < numFaces; f++)
            {
                int corners = Corners(faces, f);
                for (int k = 0; k < corners; k++)
                {
                    int a = faces[f * 4 + k], b = faces[f * 4 + (k + 1) % corners];
                    // The smaller index goes in the high 32 bits, so a-b and b-a share one key.
                    // The cast to uint stops the low half from sign-extending into the high bits.
                    // For example, a=5 and b=2 give (2 << 32) | 5.
                    long key = ((long)Math.Min(a, b) << 32) | (uint)Math.Max(a, b);
                    if (!edgeIndex.TryGetValue(key, out int e))
                    {
                        // Each edge takes two entries in edgeVerts, so its number is half the
                        // count.
                        e = edgeVerts.Count / 2;
                        edgeIndex[key] = e;
                        edgeVerts.Add(a);
                        edgeVerts.Add(b);
                        edgeFaces.Add(new List<int>(2));
                    }
                    // An edge with two faces is interior. An edge with one face is border, and one
                    // with more than two is non-manifold.
                    edgeFaces[e].Add(f);
                    faceEdges[f * 4 + k] = e;
                }
            }
            int numEdges = edgeFaces.Count;

            // The layout is old vertices, then one point per edge, then one center per face for
            // quads only. A quad mesh with 8 vertices, 12 edges and 6 faces gives 26 points.
            var result = new double[(numVerts + numEdges + (quads ? numFaces : 0)) * 3];
            // The face point is the average of the face's corners.
            var facePoints = new double[numFaces * 3];
            for (int f = 0; f < numFaces; f++)
            {
                int corners = Corners(faces, f);
                for (int k = 0; k < corners; k++)
                    for (int c = 0; c < 3; c++)
                        facePoints[f * 3 + c] += v[faces[f * 4 + k] * 3 + c] / (double)corners;
            }
            // Vertex points are computed from the edges and faces around each vertex.
            if (quads)
                Array.Copy(facePoints, 0, result, (numVerts + numEdges) * 3, numFaces * 3);

            // Edge points.
            for (int e = 0; e < numEdges; e++)
            {
                int a = edgeVerts[e * 2], b = edgeVerts[e * 2 + 1];
                int o = (numVerts + e) * 3;
                List<int> around = edgeFaces[e];
                for (int c = 0; c < 3; c++)
                {
                    double mid = (v[a * 3 + c] + v[b * 3 + c]) * 0.5;
                    // Border and non-manifold edges take the plain midpoint. For quads, an
                    // interior edge point is (a + b + f0 + f1) / 4. For triangles it is 3/8 (a +
                    // b) + 1/8 of the two opposite corners.
                    if (around.Count != 2)
                        result[o + c] = mid;
                    else if (quads)
                        result[o + c] = (mid + (facePoints[around[0] * 3 + c] + facePoints[around[1] * 3 + c]) * 0.5) * 0.5;
                    else
                        result[o + c] = 0.75 * mid + 0.125 * (v[Opposite(faces, around[0], a, b) * 3 + c] + v[Opposite(faces, around[1], a, b) * 3 + c]);
                }
            }

            // Vertex points, from the edges and faces around each old vertex.
            var vertEdges = new List<int>[numVerts];
            var vertFaces = new List<int>[numVerts];
            for (int i = 0; i < numVerts; i++)
            {
                vertEdges[i] = new List<int>();
                vertFaces[i] = new List<int>();
            }
            for (int e = 0; e < numEdges; e++)
            {
                vertEdges[edgeVerts[e * 2]].Add(e);
                vertEdges[edgeVerts[e * 2 + 1]].Add(e);
            }
            for (int f = 0; f < numFaces; f++)
                for (int k = 0; k < Corners(faces, f); k++)
                    vertFaces[faces[f * 4 + k]].Add(f);

            for (int i = 0; i < numVerts; i++)
            {
                // The border branch is tested first. A vertex with exactly two border edges slides
                // along the border as 3/4 p plus 1/8 of each border neighbour.
                var border = vertEdges[i].FindAll(e => edgeFaces[e].Count != 2);
                // n < 3 keeps the vertex in place, which also keeps the divisions by n below away
                // from zero.
                int n = vertEdges[i].Count;
                for (int c = 0; c < 3; c++)
                {
                    double p = v[i * 3 + c];
                    if (border.Count == 2)
                    {
                        double a = v[Other(edgeVerts, border[0], i) * 3 + c], b = v[Other(edgeVerts, border[1], i) * 3 + c];
                        result[i * 3 + c] = 0.75 * p + 0.125 * (a + b);
                    }
                    else if (border.Count > 0 || n < 3)
                    {
                        // Corners and non-manifold vertices keep their place.
                        result[i * 3 + c] = p;
                    }
                    else if (quads)
                    {
                        double q = 0.0, r = 0.0;
                        foreach (int f in vertFaces[i]) q += facePoints[f * 3 + c];
                        foreach (int e in vertEdges[i]) r += (v[edgeVerts[e * 2] * 3 + c] + v[edgeVerts[e * 2 + 1] * 3 + c]) * 0.5;
                        q /= vertFaces[i].Count;
                        r /= n;
                        // This is (Q + 2R + (n - 3)P) / n, where Q averages over the adjacent
                        // faces and R over the n edges. For n = 4 it gives (Q + 2R + P) / 4.
                        result[i * 3 + c] = (q + 2.0 * r + (n - 3) * p) / n;
                    }
                    else
                    {
                        // With n = 3, beta is 3/16. Otherwise beta is 3/(8n); with n = 6, beta is
                        // 1/16 and p keeps 10/16.
                        double beta = n == 3 ? 3.0 / 16.0 : 3.0 / (8.0 * n), sum = 0.0;
                        foreach (int e in vertEdges[i]) sum += v[Other(edgeVerts, e, i) * 3 + c];
                        result[i * 3 + c] = (1.0 - n * beta) * p + beta * sum;
                    }
                }
            }

            // Four new faces per face, stride 4 as ever.
            var newFaces = new int[numFaces * 4 * 4];
            for (int f = 0; f < numFaces; f++)
            {
                int o = f * 16;
                if (quads)
                {
                    // The center point comes after all old vertices and edge points.
                    int center = numVerts + numEdges + f;
                    for (int k = 0; k < 4; k++)
                    {
                        newFaces[o + k * 4] = faces[f * 4 + k];
                        newFaces[o + k * 4 + 1] = numVerts + faceEdges[f * 4 + k];
                        newFaces[o + k * 4 + 2] = center;
                        // (k + 3) % 4 is the edge ending at corner k. Each new quad runs corner,
                        // next edge point, center, previous edge point, which keeps the face's
                        // winding.
                        newFaces[o + k * 4 + 3] = numVerts + faceEdges[f * 4 + (k + 3) % 4];
                    }
                }
                else
                {
                    int eab = numVerts + faceEdges[f * 4], ebc = numVerts + faceEdges[f * 4 + 1], eca = numVerts + faceEdges[f * 4 + 2];
                    // This gives three corner triangles, then the middle one made from the three
                    // edge points, all in the original winding.
                    int[] tris = { faces[f * 4], eab, eca, faces[f * 4 + 1], ebc, eab, faces[f * 4 + 2], eca, ebc, eab, ebc, eca };
                    for (int t = 0; t < 4; t++)
                    {
                        Array.Copy(tris, t * 3, newFaces, o + t * 4, 3);
                        // -1 in the fourth slot is what marks a triangle for Corners.
                        newFaces[o + t * 4 + 3] = -1;
                    }
                }
            }

            var xyz = new float[result.Length];
            // The points are computed in double and stored back as float.
            for (int i = 0; i < result.Length; i++) xyz[i] = (float)result[i];
            newMesh.MeshData.VertexData.VerticesXYZ = xyz;
            newMesh.MeshData.IndexData.SetFaces(newFaces);
            return newMesh;
        }

        private static int Corners(int[] faces, int f)
        {
            return faces[f * 4 + 3] >= 0 ? 4 : 3;
        }

        private static int Other(List<int> edgeVerts, int e, int vertex)
        {
            return edgeVerts[e * 2] == vertex ? edgeVerts[e * 2 + 1] : edgeVerts[e * 2];
        }

        /// <summary>The corner of triangle f that is on neither end of the edge a-b.</summary>
        private static int Opposite(int[] faces, int f, int a, int b)
        {
            for (int k = 0; k < 3; k++)
            {
                int c = faces[f * 4 + k];
                if (c != a && c != b) return c;
            }
            // This is reached only when the triangle has no corner other than a and b; a is then
            // used.
            return a;
        }
    }
}
