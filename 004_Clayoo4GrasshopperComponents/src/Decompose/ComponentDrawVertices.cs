using System;
using System.Collections.Generic;


using Rhino.Geometry;
using Rhino.DocObjects;


using LocalizationGlobal.Localization;
using Clayoo4Grasshopper.Parameters;
using System.Drawing;
using Clay4Rhino.App.Commands.Assistance;

namespace Clayoo4Grasshopper.Components.Decompose
{
    /// <summary>Component <c>Component_DrawClayVertices</c> builds the normals of a <see cref="ClayKernel.Geometry.Clay"/>. </summary>
    public class ComponentDrawVertices : ComponentDrawBase
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public constructor without any arguments.
        /// Category represents the Tab in which the component will appear, Subcategory the panel. 
        /// If you use non-existing tab or panel names, new tabs/panels will automatically be created.
        /// </summary>
        public ComponentDrawVertices() : base(Localize.sClay_Draw_Vertices, Localize._ClayDrawVertices, Localize.sDescription_Component_Draw_Vertices, Localize.nVertex)
        {
        }

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("4A09A357-1B12-43FE-AB9D-03A6B35F6AF2");


        /// <inheritdoc/>
        protected override Bitmap Icon => Properties.Resources.CLAYOO_GH_Vertex_Indices;


        /// <inheritdoc/>
        protected override Boolean ComputeInstance()
        {
            // Both output lists are filled in one loop, so entry i of the normals and entry i of
            // the positions always refer to vertex i.
            var clay = _inputClayObject.GetClay();
            _normals = new List<Vector3d>(clay.Vertices.Length);
            _positions = new List<Point3d>(clay.Vertices.Length);

            // Read once and passed to every per-face call, so all normals use the same visit
            // stamp.
            UInt32 visitStamp = clay.NextVisitStamp();

            for (Int32 index = 0; index < clay.Vertices.Length; index++)
            {
                // The normal is added before the position. A vertex whose face lookup fails still
                // gets an entry (Vector3d.Unset), so the lists stay the same length.
                _normals.Add(GetNormalFromVertexAndCondition(clay, index, visitStamp));
                _positions.Add((Point3d)clay.Vertices[index].Location);
            }

            return true;
        }

        /// <summary>
        /// The vertex normal is the unit-length sum of one vector per adjacent face. It returns
        /// Vector3d.Unset when the face lookup reports an error.
        /// </summary>
        private Vector3d GetNormalFromVertexAndCondition(ClayKernel.Geometry.Clay clay, Int32 index, UInt32 visitStamp)
        {
            // Starts at zero, so a vertex with no adjacent faces gives the zero vector.
            Vector3d normal = new Vector3d(0, 0, 0);

            var faces = clay.VertexFaces(index);

            // Unset lets a downstream consumer tell a failed lookup apart from a real direction.
            if (faces.HasError)
            {
                return Vector3d.Unset;
            }

            for (int i = 0; i < faces.Indices.Count; i++)
            {
                // Each face adds the same weight. For example, two adjacent faces giving (0,0,1)
                // and (1,0,0) sum to (1,0,1), which unitizes to about (0.707,0,0.707).
                normal += clay.GetFaceNormal(faces.Indices[i], visitStamp, false);
            }

            // The success flag is not checked. A sum that cannot be unitized, such as the zero
            // vector, is returned as it is.
            normal.Unitize();

            return normal;
        }
    }
}
