/*
 * Base class for the sculpt tools. Stroke is the per-event entry point. It takes the picked
 * vertices, records their positions before any change in StateGeometry, and refreshes their proxy
 * copies. It then drops back-facing vertices if culling is on and calls the tool's ApplyOperation
 * with pressure times Intensity. The area normal and area centre helpers give the tools a shared
 * local frame.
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
    internal abstract class SculptOperation
    {
        protected MeshSculpt _mesh;

        protected StateGeometry _state;

        /// <summary>
        /// Set through Negative. Tools that read it reverse their displacement.
        /// </summary>
        protected bool _negative;

        /// <summary>
        /// When true, Stroke limits the step to vertices whose normals face the eye.
        /// </summary>
        protected bool _culling;

        /// <summary>
        /// Picked vertex indices for the current stroke step. They are replaced on each Stroke
        /// call.
        /// </summary>
        protected List<uint> _iVerts;

        protected Picking _picker;

        internal bool Negative
        {
            set { _negative = value; }
        }

        /// <summary>
        /// Per-tool multiplier on pen pressure. For example, pressure 0.8 gives 0.6 with this
        /// default.
        /// </summary>
        protected virtual float Intensity => 0.75f;

        /// <summary>
        /// Copies live positions into the proxy array for vertices whose state flag differs from
        /// the mesh's STATE_FLAG. Vertices whose flag already matches keep their earlier proxy
        /// copy.
        /// </summary>
        internal void UpdateProxy(List<uint> iVerts)
        {
            float[] verticesarray = this._mesh.MeshData.VertexData.VerticesXYZ;
            float[] proxyVertices = this._mesh.MeshData.VertexData.GetVerticesProxy();

            uint[] stateArray = this._mesh.MeshData.VertexData.GetVerticesStateFlags();
            var stateFlag = this._mesh._utils.STATE_FLAG;
            for (int i = 0, count = iVerts.Count; i < count; i++)
            {
                uint iVert = iVerts[i];
                if (stateArray[(int)iVert] != stateFlag)
                {
                    var index = iVert * 3;
                    proxyVertices[index] = verticesarray[index];
                    proxyVertices[index + 1] = verticesarray[index + 1];
                    proxyVertices[index + 2] = verticesarray[index + 2];
                }
            }
        }

        protected SculptOperation(MeshSculpt input, StateGeometry state)
        {
            _mesh = input;
            _state = state;
        }

        internal abstract void Init(Picking picking, MouseCallbackEventArgs e);
        protected abstract void ApplyOperation(float intensity, double radius, Point3d intersectionPoint, Point pointClicked, Point previusPoint);

        internal void Stroke(Picking pick, float pressure, Point point, Point previusPoint)
        {
            this._iVerts = pick.GetPickedVertices();
            this._picker = pick;
            // Positions are recorded before ApplyOperation changes them, so undo restores the
            // shape from before this step.
            this._state.PushVertices(_iVerts);
            // The proxy is refreshed before culling, so every picked vertex gets a copy.
            this.UpdateProxy(_iVerts);

            if (this._culling)
            {
                this._iVerts = GetFrontVertices(_iVerts, pick.GetEyeDirection());
            }

            // Passed on unchanged. Each tool takes its square root to get the brush radius.
            var localRadius = pick.GetLocalRadius2();
            var intersectionPoint = pick.GetIntersectionPoint();

            ApplyOperation(pressure * Intensity, localRadius, intersectionPoint, point, previusPoint);
        }


        /// <summary>
        /// Keeps vertices whose normal has a non-positive dot product with the eye direction, that
        /// is, normals pointing against the viewing direction.
        /// </summary>
        protected List<uint> GetFrontVertices(List<uint> iVertsInRadius, Vector3d eyeDir)
        {
            int count = iVertsInRadius.Count;
            List<uint> frontVertices = new List<uint>(0);

            float[] normals = this._mesh.MeshData.VertexData.GetNormals();
            var eyeDirV1 = eyeDir[0];
            var eyeDirV2 = eyeDir[1];
            var eyeDirV3 = eyeDir[2];

            for (int i = 0; i < count; i++)
            {
                uint currentIVert = iVertsInRadius[i];
                uint arrayOffset = currentIVert * 3;
                if (normals[arrayOffset] * eyeDirV1 + normals[arrayOffset + 1] * eyeDirV2 + normals[arrayOffset + 2] * eyeDirV3 <= 0.0d)
                { 
                    frontVertices.Add(currentIVert);
                }
            }

            List<uint> verticesIdx = new List<uint>(frontVertices.Count);
            for (int i = 0; i < frontVertices.Count; i++)
            {
                verticesIdx.Add(frontVertices[i]);
            }
            return verticesIdx;
        }

        /// <summary>
        /// Sums the vertex normals and unitizes the total, so larger regions are weighted by vertex
        /// count rather than by area.
        /// </summary>
        protected Vector3d AreaNormal(List<uint> iVerts)
        {
            float[] normals = _mesh.MeshData.VertexData.GetNormals();

            Vector3d resultNormal = new Vector3d();
            for (int i = 0, count = iVerts.Count; i < count; i++)
            {
                var offset = iVerts[i] * 3;
                resultNormal.X += normals[offset];
                resultNormal.Y += normals[offset + 1];
                resultNormal.Z += normals[offset + 2];
            }
            resultNormal.Unitize();

            return resultNormal;
        }

        /// <summary>
        /// Arithmetic mean of the picked positions. With no vertices, each coordinate is 0 divided
        /// by 0, which gives NaN.
        /// </summary>
        protected Point3d AreaCenter(List<uint> iVerts)
        {
            float[] vertices = this._mesh.MeshData.VertexData.VerticesXYZ;

            int count = iVerts.Count;
            double x = 0.0;
            double y = 0.0;
            double z = 0.0;

            for (int i = 0; i < count; i++)
            {
                var offset = iVerts[i] * 3;
                x += vertices[offset];
                y += vertices[offset + 1];
                z += vertices[offset + 2];
            }
            
            return new Point3d(x / count, y / count, z / count);
        }
    }
}
