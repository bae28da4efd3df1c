using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Rhino.Geometry;

namespace ClayKernel.Geometry.Deprecated.V1
{
    /// <summary>
    /// A surface as Clayoo 1.0 stored it: its vertices, edges and faces. It is only read, then
    /// turned into a Clayoo 1.1 surface.
    /// </summary>
    [Serializable]
    [Obsolete("This class is from the old Clayoo 1.0")]
    public class ClayooSurface
    {
        public Vertexs _mVertexs;

        public Edges _mEdges;

        public Faces _mFaces;

        /// <summary>
        /// Copies the vertices and faces in order, so indices keep their meaning, and carries the
        /// creases over by the vertex pairs of the creased edges. Null gives null.
        /// </summary>
        public static V11.ClayooSurface ToNewClayooSurface(ClayooSurface surface)
        {
            if (surface == null)
                return null;
            var result = new V11.ClayooSurface();
            var points = new List<Point3d>(surface._mVertexs.Count);
            for (int i = 0; i < surface._mVertexs.Count; i++)
                points.Add(surface._mVertexs[i].m_Point);
            result.Vertices.AddRange(points);
            for (int i = 0; i < surface._mFaces.Count; i++)
                result.Faces.AddFace(new List<int>(surface._mFaces[i].Vertices));
            foreach (int crease in surface._mEdges.CreaseEdges ?? new List<int>())
            {
                int[] ends = surface._mEdges.GetVertex(crease);
                int edge = result.Edges.FindEdgeIndex(ends[0], ends[1]);
                if (edge >= 0 && !result.Edges.CreaseEdges.Contains(edge))
                    result.Edges.CreaseEdges.Add(edge);
            }
            return result;
        }
    }
}

namespace ClayKernel.Geometry
{
    /// <summary>
    /// Finds the Clayoo 1.0 surface types a stored surface names, whatever version of the kernel
    /// assembly wrote them; a type that no surface holds stops the read.
    /// </summary>
    internal class LegacyV1SurfaceBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (assemblyName.Contains("ClayKernel"))
            {
                Type type = typeof(LegacyV1SurfaceBinder).Assembly.GetType(typeName);
                if (type != null)
                    return ClayMeshing.DeprecatedTypeBinder.SurfaceType(type, typeName);
            }
            return ClayMeshing.DeprecatedTypeBinder.SurfaceType(Type.GetType(typeName), typeName);
        }
    }
}
