/*
 * Builds a Clay mesh from a point list and per-face lists of point indices, accepting single- or
 * double-precision points and converting double ones first. Both public constructors size working
 * arrays through the private constructor, then run Build. Build registers each face's vertices,
 * the edges around it, and the face itself through the inherited Add methods, then links every
 * vertex to its two edges in that face and each edge back to the face. At the end it picks a mesh
 * type from the face sizes and copies the filled part of each working array into a new Clay.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using System.Linq;
using ClayKernel;
using ClayKernel.Geometry;
using System;

namespace ClayMeshing
{
    class FaceListMeshBuilder : ClayMeshBuilder
    {
        internal FaceListMeshBuilder(List<Point3f> points, List<List<int>> faceIndices)
            : this(points.Count, faceIndices.Count)
        {
            Build(points, faceIndices);
        }

        /// <summary>
        /// Double-precision points are copied to Point3f one by one before building, so this path
        /// ends up identical to the Point3f constructor.
        /// </summary>
        internal FaceListMeshBuilder(List<Point3d> points, List<List<int>> faceIndices)
            : this(points.Count, faceIndices.Count)
        {
            var floatPoints = new List<Point3f>(points.Count);
            foreach (var pt in points)
            {
                floatPoints.Add(PointExtensions.ToPoint3f(pt));
            }
            Build(floatPoints, faceIndices);
        }

        /// <summary>
        /// Both public constructors come through here, so the vertex and face arrays start with one
        /// slot per input point and per input face.
        /// </summary>
        FaceListMeshBuilder(int vertexCapacity, int faceCapacity)
        {
            vertices = new Vertex[vertexCapacity];
            faces = new Face[faceCapacity];
            edges = new Edge[vertexCapacity * 4];
        }

        void Build(List<Point3f> points, List<List<int>> faceIndices)
        {
            // The type starts as all quads, and any triangle lowers it to RhinoMesh while any face
            // with more than four corners forces NGons for good; for example, face sizes 4, 3, 5
            // go AllQuads, then RhinoMesh, then NGons, and faces of one or two corners change
            // nothing.
            var meshType = ClayMeshType.AllQuads;
            foreach (var face in faceIndices)
            {
                if(face.Count > 4) { meshType = ClayMeshType.NGons; }
                else if(face.Count == 3 && meshType != ClayMeshType.NGons)
                {
                    meshType = ClayMeshType.RhinoMesh;
                }
                // If two corners of a face come back with the same vertex index, the set keeps
                // only one, so the face is built with fewer corners than were listed.
                var vertexIds = new HashSet<int>();
                foreach (var index in face)
                {
                    vertexIds.Add(AddVertex(new Vertex(points[index])));
                }
                var faceVertices = vertexIds.ToArray();
                var faceEdges = new int[faceVertices.Length];

                // Edge i joins corner i to corner i+1, and the last edge wraps back to corner 0,
                // closing the loop.
                for (int i = 0; i < faceVertices.Length; i++)
                {
                    if (i == faceVertices.Length - 1)
                    {
                        faceEdges[i] = AddEdge(new Edge(Edge.SortIndices(
                            faceVertices[i], faceVertices[0])));
                    }
                    else
                    {
                        faceEdges[i] = AddEdge(new Edge(Edge.SortIndices(
                            faceVertices[i], faceVertices[i + 1])));
                    }
                }

                var newFace = new Face(faceVertices, faceEdges, -1);
                var faceIndex = AddFace(newFace);

                // Each corner is linked to the edge leaving it and the edge arriving at it; for a
                // quad, corner 0 gets edges 0 and 3.
                for (int i = 0; i < faceVertices.Length; i++)
                {
                    LinkVertexEdge(faceVertices[i], faceEdges[i]);
                    LinkVertexEdge(faceVertices[i],
                        i == 0? 
                        faceEdges[faceVertices.Length-1] : 
                        faceEdges[i - 1]);
                }

                foreach (int edgeIndex in faceEdges)
                {
                    edges[edgeIndex].AddFace(faceIndex);
                }
            }

            // Only the first vertexCount, edgeCount and faceCount entries are copied, because the
            // working arrays can hold more slots than are filled.
            Clay = new Clay(faceCount, vertexCount, edgeCount)
            {
                ClayType = meshType
            };
            Array.Copy(vertices, Clay.Vertices, vertexCount);
            Array.Copy(edges, Clay.Edges, edgeCount);
            Array.Copy(faces, Clay.Faces, faceCount);

        }
    }
}
