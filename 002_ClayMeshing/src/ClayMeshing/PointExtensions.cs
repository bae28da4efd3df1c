/*
 * Turns Clay vertices, edges and selections into Rhino points, vectors and meshes, narrowing
 * doubles to float or widening floats back as needed. Centroid and normal helpers first convert a
 * selection in any mode to vertex or face indices through BitArrayHelpers, then average over them.
 * The mesh builders sample NURBS surfaces on an even normalized grid with one quad per cell. The
 * Brep variant falls back to Rhino meshing when a face is trimmed, then welds and orients the
 * result.
 */
using System;
using Rhino.Geometry;
using System.Collections.Generic;

namespace ClayMeshing
{
    internal static class PointExtensions
    {
        /// <summary>
        /// Each component is cast to float, so precision beyond single precision is lost; for
        /// example 1.0000000001 becomes 1f.
        /// </summary>
        internal static Point3f ToPoint3f(this Point3d point)
        {
            return new Point3f((float)point.X, (float)point.Y, (float)point.Z);
        }

        internal static Vector3f ToVector3f(this Vector3d vector)
        {
            return new Vector3f((float)vector.X, (float)vector.Y, (float)vector.Z);
        }

        internal static Point3f[] ToPoint3fArray(this Point3d[] points)
        {
            Point3f[] result = new Point3f[points.Length];
            for (int index = 0; index < points.Length; index++)
            {
                result[index] = ToPoint3f(points[index]);
            }

            return result;
        }

        /// <summary>
        /// Result slot i holds the location of vertex vertexIndices[i], so list order and any
        /// repeated index are kept as given.
        /// </summary>
        internal static Point3f[] GetVertexPoints3f(this ClayKernel.Geometry.Clay clay, List<int> vertexIndices)
        {
            Point3f[] result = new Point3f[vertexIndices.Count];
            int index = 0;
            while (index < vertexIndices.Count)
            {
                result[index] = clay.Vertices[vertexIndices[index]].Location;
                index++;
            }

            return result;
        }

        internal static Point3d[] GetVertexPoints3d(this ClayKernel.Geometry.Clay clay, List<int> vertexIndices)
        {
            Point3d[] result = new Point3d[vertexIndices.Count];
            int index = 0;
            while (index < vertexIndices.Count)
            {
                result[index] = (Point3d)clay.Vertices[vertexIndices[index]].Location;
                index++;
            }

            return result;
        }

        internal static Point3d GetEdgeMidpoint(this ClayKernel.Geometry.Clay clay, int edgeIndex)
        {
            // For ends (0,0,0) and (2,4,6) the sum (2,4,6) halves to (1,2,3).
            return (default(Point3d) + new Point3d(clay.Vertices[clay.Edges[edgeIndex].I].Location) + new Point3d(clay.Vertices[clay.Edges[edgeIndex].J].Location)) / 2.0;
        }

        internal static Point3d GetSelectionCentroid(this ClayKernel.Geometry.Clay clay, List<int> indices, ClayKernel.SelectionMode mode)
        {
            SelectionState selection = BitArrayHelpers.ConvertSelection(clay, mode, ClayKernel.SelectionMode.Vertex, indices, false);
            // Point3d.Unset signals either a failed conversion or an empty selection, which also
            // keeps the later division from using a zero count.
            if (selection.HasError || selection.Indices.Count == 0)
            {
                return Point3d.Unset;
            }

            // The sum stays in float like the Point3f locations and is widened only after
            // dividing; vertices (0,0,0), (2,0,0) and (4,6,0) sum to (6,6,0) and give (2,2,0).
            Point3f sum = new Point3f(0f, 0f, 0f);
            using (List<int>.Enumerator enumerator = selection.Indices.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    int vertexIndex = enumerator.Current;
                    sum.X = sum.X + clay.Vertices[vertexIndex].Location.X;
                    sum.Y = sum.Y + clay.Vertices[vertexIndex].Location.Y;
                    sum.Z = sum.Z + clay.Vertices[vertexIndex].Location.Z;
                }
            }

            sum.X = sum.X / selection.Indices.Count;
            sum.Y = sum.Y / selection.Indices.Count;
            sum.Z /= selection.Indices.Count;
            return new Point3d(sum);
        }

        internal static Vector3d GetSelectionNormal(this ClayKernel.Geometry.Clay clay, List<int> indices, ClayKernel.SelectionMode mode)
        {
            List<int> faceIndices;
            Vector3f sum;
            // Edge selections are handled here by collecting every face adjacent to each edge; the
            // HashSet keeps a face shared by two selected edges from being counted twice.
            if (mode == ClayKernel.SelectionMode.Edge)
            {
                HashSet<int> faceSet = new HashSet<int>();
                using (List<int>.Enumerator enumerator = indices.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        int edgeIndex = enumerator.Current;
                        int faceSlot = 0;
                        // Only the first FacesAdj entries of the edge's Faces array are read.
                        while (faceSlot < (long)((ulong)clay.Edges[edgeIndex].FacesAdj))
                        {
                            faceSet.Add(clay.Edges[edgeIndex].Faces[faceSlot]);
                            faceSlot++;
                        }
                    }
                }

                faceIndices = new List<int>(faceSet);
            }
            else
            {
                // Vertex and face modes go through ConvertSelection to face indices; the last
                // argument is true only for vertex mode.
                faceIndices = BitArrayHelpers.ConvertSelection(clay, mode, ClayKernel.SelectionMode.Face, indices, mode == ClayKernel.SelectionMode.Vertex).Indices;
            }

            sum = new Vector3f(0f, 0f, 0f);
            using (List<int>.Enumerator enumerator = faceIndices.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    int faceIndex = enumerator.Current;
                    Vector3f normal = clay.GetFaceNormal(faceIndex, 0u, true);
                    sum.X = sum.X + normal.X;
                    sum.Y = sum.Y + normal.Y;
                    sum.Z = sum.Z + normal.Z;
                }
            }

            // Dividing by the count scales every component equally, so Unitize gives the same
            // direction; normals (0,0,1) and (1,0,0) sum to (1,0,1), average to (0.5,0,0.5) and
            // unitize to about (0.707,0,0.707).
            sum.X = sum.X / faceIndices.Count;
            sum.Y = sum.Y / faceIndices.Count;
            sum.Z = sum.Z / faceIndices.Count;
            sum.Unitize();
            return (Vector3d)sum;
        }

        /// <summary>
        /// Points from vertex J to vertex I, so its length equals the edge length and its sign
        /// depends on the edge orientation.
        /// </summary>
        internal static Vector3d GetEdgeVector(this ClayKernel.Geometry.Edge edge, ClayKernel.Geometry.Clay clay)
        {
            return (Vector3d)(clay.Vertices[edge.I].Location - clay.Vertices[edge.J].Location);
        }

        internal static void ConvertSurfaceToMesh(this Surface surface, int uCount, int vCount, out Mesh mesh)
        {
            mesh = new Mesh();
            if (surface == null)
            {
                return;
            }

            NurbsSurface nurbs = surface.ToNurbsSurface();
            int uDivisions = uCount;
            int vDivisions = vCount;
            Interval uDomain = nurbs.Domain(0);
            Interval vDomain = nurbs.Domain(1);
            // Steps are normalized 0..1 parameters that ParameterAt maps onto each domain; with
            // uCount 2 and a u domain of [0,10] the cells span 0..5 and 5..10. A count of zero or
            // less runs no loop and leaves the mesh empty.
            double uStep = 1.0 / (double)uDivisions;
            double vStep = 1.0 / (double)vDivisions;
            for (int u = 0; u < uDivisions; u++)
            {
                for (int v = 0; v < vDivisions; v++)
                {
                    double u0 = (double)u * uStep;
                    double v0 = (double)v * vStep;
                    double u1 = (double)(u + 1) * uStep;
                    double v1 = (double)(v + 1) * vStep;
                    // Each cell adds its own four corner vertices, so neighbouring quads share no
                    // vertices; corners go (u0,v0), (u0,v1), (u1,v1), (u1,v0) around the cell.
                    int a = mesh.Vertices.Add(nurbs.PointAt(uDomain.ParameterAt(u0), vDomain.ParameterAt(v0)));
                    int b = mesh.Vertices.Add(nurbs.PointAt(uDomain.ParameterAt(u0), vDomain.ParameterAt(v1)));
                    int c = mesh.Vertices.Add(nurbs.PointAt(uDomain.ParameterAt(u1), vDomain.ParameterAt(v1)));
                    int d = mesh.Vertices.Add(nurbs.PointAt(uDomain.ParameterAt(u1), vDomain.ParameterAt(v0)));
                    int faceIndex = mesh.Faces.AddFace(a, b, c, d);
                }
            }
        }

        /// <summary>
        /// Returns true only when the built mesh reports IsValid; a null Brep or a null result from
        /// CreateFromBrep returns false with mesh left as a new empty mesh.
        /// </summary>
        internal static bool TryConvertBrepToMesh(this Brep brep, int uCount, int vCount, out Mesh mesh)
        {
            mesh = new Mesh();
            if (brep == null)
            {
                return false;
            }

            // The grid path is used only if every face is an untrimmed surface, because it samples
            // the full surface domain and would include trimmed-away regions.
            bool allUntrimmed = true;
            for (int faceIndex = 0; faceIndex < brep.Faces.Count; faceIndex++)
            {
                if (!brep.Faces[faceIndex].IsSurface)
                {
                    allUntrimmed = false;
                    break;
                }
            }

            if (allUntrimmed)
            {
                for (int faceIndex = 0; faceIndex < brep.Faces.Count; faceIndex++)
                {
                    Surface surface = brep.Faces[faceIndex];
                    if (surface != null)
                    {
                        NurbsSurface nurbs = surface.ToNurbsSurface();
                        int uDivisions = uCount;
                        int vDivisions = vCount;
                        Interval uDomain = nurbs.Domain(0);
                        Interval vDomain = nurbs.Domain(1);
                        double uStep = 1.0 / (double)uDivisions;
                        double vStep = 1.0 / (double)vDivisions;
                        Mesh faceMesh = new Mesh();
                        for (int u = 0; u < uDivisions; u++)
                        {
                            for (int v = 0; v < vDivisions; v++)
                            {
                                int a = faceMesh.Vertices.Add(nurbs.PointAt(uDomain.ParameterAt((double)u * uStep), vDomain.ParameterAt((double)v * vStep)));
                                int b = faceMesh.Vertices.Add(nurbs.PointAt(uDomain.ParameterAt((double)u * uStep), vDomain.ParameterAt((double)(v + 1) * vStep)));
                                int c = faceMesh.Vertices.Add(nurbs.PointAt(uDomain.ParameterAt((double)(u + 1) * uStep), vDomain.ParameterAt((double)(v + 1) * vStep)));
                                int d = faceMesh.Vertices.Add(nurbs.PointAt(uDomain.ParameterAt((double)(u + 1) * uStep), vDomain.ParameterAt((double)v * vStep)));
                                faceMesh.Faces.AddFace(a, b, c, d);
                            }
                        }

                        mesh.Append(faceMesh);
                    }
                }
            }
            else
            {
                // Trimmed Breps go through Rhino's default Brep meshing, which does not use uCount
                // or vCount.
                Mesh[] meshes = Mesh.CreateFromBrep(brep);
                if (meshes == null)
                {
                    return false;
                }

                foreach (Mesh part in meshes)
                {
                    mesh.Append(part);
                }
            }

            // CombineIdentical welds the duplicate corners left by per-cell vertices and by seams
            // between faces, so UnifyNormals can orient faces consistently across the now shared
            // edges.
            mesh.Vertices.CombineIdentical(true, true);
            mesh.FaceNormals.ComputeFaceNormals();
            mesh.UnifyNormals();
            return mesh.IsValid;
        }
    }
}
