using System.Collections.Generic;
using ClayKernel.Geometry;
using ClayMeshing;
using Rhino.Geometry;

namespace ClayKernel.Rgh.Operations.Bridge
{
    /// <summary>
    /// Index groups found on a clay, in matching order: Value the groups asked for and, for
    /// components, ComponentIndices the faces of each.
    /// </summary>
    public class SelectorResult
    {
        public bool Error;
        public List<List<int>> Value;
        public List<List<int>> ComponentIndices;
    }

    /// <summary>
    /// Selection lookups of the bridge by faces: the connected components of a face set with
    /// their borders, the ordered border loop the bridge leaves from, and the centre and normal
    /// of a selection.
    /// </summary>
    public static class VertexSelector
    {
        /// <summary>
        /// Splits the faces into edge-connected components: Value holds the border edges of each
        /// component, ComponentIndices its faces.
        /// </summary>
        public static SelectorResult GetComponents(Clay clay, List<int> faces)
        {
            ParameterGroupSet regions = RegionTopology.SplitIntoRegions(clay, faces);
            return new SelectorResult { Error = regions.HasError, Value = regions.SecondaryGroups, ComponentIndices = regions.PrimaryGroups };
        }

        /// <summary>
        /// Orders the border edges of one component into loops; Value[0] is the first loop, the
        /// one the bridge joins.
        /// </summary>
        public static SelectorResult GetCentralFaces(Clay clay, List<int> borderEdges)
        {
            IndexGroupSet loops = RegionTopology.ComputeBoundaryLoops(clay, borderEdges);
            return new SelectorResult { Error = loops.HasError || loops.InnerIndices == null || loops.InnerIndices.Count == 0, Value = loops.InnerIndices };
        }

        public static Point3d CenterOfVertices(Clay clay, List<int> indices, SelectionMode mode)
        {
            return clay.GetSelectionCentroid(indices, mode);
        }

        public static Vector3d Normal(Clay clay, List<int> indices, SelectionMode mode)
        {
            return clay.GetSelectionNormal(indices, mode);
        }
    }
}
