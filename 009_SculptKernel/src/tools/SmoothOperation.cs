/*
 * Smooths the surface under the brush with Laplacian smoothing. LaplacianSmooth fills a flat
 * buffer with three floats per brush vertex, in the same order as _iVerts. Every average is read
 * from the positions before this step writes any of them. Smooth blends each vertex toward its
 * average. SmoothTangent first removes the part of that move along the vertex normal, so vertices
 * slide within their tangent plane. Border vertices are averaged only with border neighbours when
 * they have at least two, which keeps open edges from shrinking inward.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Point = System.Drawing.Point;
using Rhino.Geometry;
using Rhino.UI;
using SculptKernel.Geometry;
using SculptKernel.Math3d;
using SculptKernel.States;

namespace SculptKernel.tools
{
    internal class SmoothOperation : SculptOperation
    {
        internal SmoothOperation(MeshSculpt input, StateGeometry state) : base(input, state) { }

        /// <summary>
        /// Halves pen pressure, so at full pressure a vertex moves halfway to its neighbour
        /// average.
        /// </summary>
        protected override float Intensity => 0.5f;

        override internal void Init(Picking picking, MouseCallbackEventArgs e)
        {}

        protected override void ApplyOperation(float intensity, double radius, Point3d intersectionPoint, Point pointClicked, Point previusPoint)
            => Smooth(intensity);

        /// <summary>
        /// Like Smooth, but only the tangent part of the move toward the neighbour average is
        /// applied, so the surface does not sink or bulge along the normals.
        /// </summary>
        protected void SmoothTangent(float intensity)
        {

            var mesh = this._mesh;
            var verticesArray = mesh.MeshData.VertexData.VerticesXYZ;
            var normals = mesh.MeshData.VertexData.GetNormals();
            int count = this._iVerts.Count;

            // Pre-filled with zeros because LaplacianSmooth writes by position and does not
            // append.
            var smoothVerts = new List<float>(0);

            for (int i = 0; i < count * 3; i++)
            {
                smoothVerts.Add(0.0f);
            }

            LaplacianSmooth(smoothVerts);
            
            for (int i = 0; i < count; i++)
            {
                int index = (int)_iVerts[i] * 3;

                float verticeX = verticesArray[index];
                float verticeY = verticesArray[index + 1];
                float verticeZ = verticesArray[index + 2];

                float normalX = normals[index];
                float normalY = normals[index + 1];
                float normalZ = normals[index + 2];

                // Inverse length, used to turn the stored normal into a unit vector.
                float dist = (float)(1 / Math.Sqrt(normalX * normalX + normalY * normalY + normalZ * normalZ));

                normalX *= dist;
                normalY *= dist;
                normalZ *= dist;

                int smoothStart = i * 3;
                float smoothVertX = smoothVerts[smoothStart];
                float smoothVertY = smoothVerts[smoothStart + 1];
                float smoothVertZ = smoothVerts[smoothStart + 2];

                // Length of the move toward the average that lies along the normal. Subtracting
                // normal times this leaves only the tangent part.
                float dstSmoothVert = normalX * (smoothVertX - verticeX) + normalY * (smoothVertY - verticeY) + normalZ * (smoothVertZ - verticeZ);

                // For example, a vertex at (0,0,0) with normal (0,0,1), average (1,0,1) and
                // intensity 0.5 gives target (1,0,0) and result (0.5,0,0).
                verticesArray[index] = verticeX + (smoothVertX - normalX * dstSmoothVert - verticeX) * intensity;
                verticesArray[index + 1] = verticeY + (smoothVertY - normalY * dstSmoothVert - verticeY) * intensity;
                verticesArray[index + 2] = verticeZ + (smoothVertZ - normalZ * dstSmoothVert - verticeZ) * intensity;
            }
        }

        private void Smooth(float intensity)
        {
            var mesh = _mesh;
            var verticesArray = mesh.MeshData.VertexData.VerticesXYZ;

            //Calculate Laplacian Smooth
            int count = _iVerts.Count;
            var smoothVerts = new List<float>(0);
            for (int i = 0; i < count * 3; i++)
            {
                smoothVerts.Add(0.0f);
            }

            LaplacianSmooth(smoothVerts);

            //Update affected vertices
            float complementaryIntensity = 1.0f - intensity;
            // Linear blend: intensity 0 keeps the vertex, 1 puts it exactly on its neighbour
            // average.
            for (int i = 0; i < count; i++)
            {
                int index = (int)_iVerts[i] * 3;
                // The buffer is indexed by position in _iVerts, not by vertex index.
                int index2 = i * 3;

                verticesArray[index] = verticesArray[index] * complementaryIntensity + smoothVerts[index2] * intensity;
                verticesArray[index + 1] = verticesArray[index + 1] * complementaryIntensity + smoothVerts[index2 + 1] * intensity;
                verticesArray[index + 2] = verticesArray[index + 2] * complementaryIntensity + smoothVerts[index2 + 2] * intensity;
            }
        }

        private void LaplacianSmooth(List<float> smoothVerts)
        {

            // Holds two entries per vertex: the start offset into ringVerts and the number of ring
            // neighbours.
            uint[] ringStartCount = this._mesh.MeshData.VertexData.GetVerticesRingVertStartCount();
            uint[] ringVerts = this._mesh.MeshData.VertexData.GetVerticesRingVert();
            uint[] onEdge = _mesh.MeshData.VertexData.GetVerticesOnEdge();
            float[] vertices = this._mesh.MeshData.VertexData.VerticesXYZ;
            int count = this._iVerts.Count;

            for (int i = 0; i < count; i++)
            {
                int smoothStart = i * 3;
                uint iVert = _iVerts[i];
                uint ringVertStart = ringStartCount[(int)iVert * 2];
                // Exclusive end of this vertex's neighbours in ringVerts.
                uint ringVertEnd = ringVertStart + ringStartCount[(int)iVert * 2 + 1];
                double smoothX = 0.0;
                double smoothY = 0.0;
                double smoothZ = 0.0;

                // A value of 1 marks a vertex on an open border.
                if (onEdge[(int)iVert] == 1u)
                {
                    int edgeNeighbours = 0;
                    long j;
                    int neighbour;
                    for (j = ringVertStart; j < ringVertEnd; j += 1L)
                    {
                        neighbour = (int)ringVerts[(int)j];
                        if (onEdge[neighbour] == 1u)
                        {
                            neighbour *= 3;
                            smoothX += vertices[neighbour];
                            smoothY += vertices[neighbour + 1];
                            smoothZ += vertices[neighbour + 2];
                            edgeNeighbours++;
                        }
                    }

                    // With two or more border neighbours, the vertex is averaged along the border
                    // only, so it stays on the edge line.
                    if (edgeNeighbours >= 2)
                    {
                        smoothVerts[smoothStart] = (float)smoothX / edgeNeighbours;
                        smoothVerts[smoothStart + 1] = (float)smoothY / edgeNeighbours;
                        smoothVerts[smoothStart + 2] = (float)smoothZ / edgeNeighbours;
                        continue;
                    }
                    // Partial border sums are cleared, so the full-ring average below starts from
                    // zero.
                    smoothX = (smoothY = (smoothZ = 0.0));
                }

                long k;
                int ringOffset;
                for (k = ringVertStart; k < ringVertEnd; k += 1L)
                {
                    ringOffset = (int)ringVerts[(int)k] * 3;
                    smoothX += vertices[ringOffset];
                    smoothY += vertices[ringOffset + 1];
                    smoothZ += vertices[ringOffset + 2];
                }

                // A vertex with an empty ring divides 0 by 0 here, which gives NaN.
                int ringCount = (int)(ringVertEnd - ringVertStart);
                smoothVerts[smoothStart] = (float)smoothX / ringCount;
                smoothVerts[smoothStart + 1] = (float)smoothY / ringCount;
                smoothVerts[smoothStart + 2] = (float)smoothZ / ringCount;
            }
        }

    }
}
