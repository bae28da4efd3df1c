using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using ClayKernel.Geometry;

namespace Clay4Rhino.DocObjects
{
    /// <summary>
    /// An object that contains mappings between the ClayKernel.Geometry.Clay geometry and the Rhino.Geometry.Mesh geometry.
    /// </summary>
    public class ClayObjectMappings
    {
        /// <summary>
        /// A dictionary that contains a mapping between a clay's edge indices and mesh's topology edge indices
        /// </summary>
        internal Dictionary<int, List<int>> EdgeTopologyEdges;

        /// <summary>
        /// A dictionary that contains links between edges and faces
        /// </summary>
        internal Dictionary<int, List<int>> EdgeFaceLinks;

        /// <summary>
        /// A dictionary that contains a mapping between a clay's vertex indices and mesh's topology vertex indices
        /// </summary>
        internal Dictionary<int, int> VertexTopologyIndex;

        /// <summary>
        /// A dictionary that contains a mapping between a clay's vertex indices and mesh's vertex indices
        /// </summary>
        internal Dictionary<int, List<int>> VertexMeshIndices;

        /// <summary>
        /// A dictionary that contains a mapping between a mesh's topology edge index and clay's edge indices
        /// </summary>
        internal Dictionary<int, List<int>> TopologyEdgeToEdges;

        /// <summary>
        /// The source indices
        /// </summary>
        internal int[] SourceIndices;

        /// <summary>
        /// A dictionary that maps each clay's vertex index to itself
        /// </summary>
        internal Dictionary<int, int> VertexIdentityMap;
        
        internal ClayObjectMappings() { }

        /// <summary>
        /// Copies each dictionary's entries, but the List&lt;int&gt; values stay shared with the
        /// source, so changing a list in place shows in both mappings. Every field of the source,
        /// SourceIndices and EdgeFaceLinks included, must be non-null or this constructor throws.
        /// </summary>
        internal ClayObjectMappings(ClayObjectMappings map)
        {
            SourceIndices = new int[map.SourceIndices.Length];
            Array.Copy(map.SourceIndices, SourceIndices, map.SourceIndices.Length);

            TopologyEdgeToEdges = new Dictionary<int, List<int>>(map.TopologyEdgeToEdges);
            VertexIdentityMap = new Dictionary<int, int>(map.VertexIdentityMap);
            EdgeFaceLinks = new Dictionary<int, List<int>>(map.EdgeFaceLinks);

            EdgeTopologyEdges = new Dictionary<int, List<int>>(map.EdgeTopologyEdges);
            VertexMeshIndices = new Dictionary<int, List<int>>(map.VertexMeshIndices);
            VertexTopologyIndex = new Dictionary<int, int>(map.VertexTopologyIndex);
        }
            
        /// <summary>
        /// Assumes clay vertex i is mesh vertex i, so the mesh must have at least as many vertices
        /// as the clay.
        /// </summary>
        internal void BuildMappings(Mesh meshControl, Clay primitive)
        {
            // Must run first because both loops below read VertexTopologyIndex.
            InitializeMeshVMappings(meshControl, primitive);

            VertexMeshIndices = new Dictionary<int,List<int>>(primitive.Vertices.Length);
            EdgeTopologyEdges = new Dictionary<int, List<int>>(primitive.Edges.Length);
            TopologyEdgeToEdges = new Dictionary<int, List<int>>(primitive.Edges.Length);
            VertexIdentityMap = new Dictionary<int, int>(primitive.Vertices.Length);

            for (int i = 0; i < primitive.Vertices.Length; i++)
            {
                int mv = VertexTopologyIndex[i];
                // Gets every mesh vertex that shares this topology vertex. Several mesh vertices
                // can share one at seams.
                int[] meshFaceIndices = meshControl.TopologyVertices.MeshVertexIndices(mv);
                VertexMeshIndices.Add(i, new List<int>(meshFaceIndices.Length));
                VertexIdentityMap.Add(i, i);

                foreach (int mvf in meshFaceIndices)
                    VertexMeshIndices[i].Add(mvf);
            }

            for (int i = 0; i < primitive.Edges.Length; i++)
            {
                Edge halfPoint = primitive.Edges[i];
                int mvA = VertexTopologyIndex[halfPoint.I];
                int mvB = VertexTopologyIndex[halfPoint.J];

                int meshEdgeIndex = meshControl.TopologyEdges.GetEdgeIndex(mvA, mvB);
                // Each clay edge maps to exactly one topology edge here. The partial mapping can
                // map one edge to several.
                EdgeTopologyEdges.Add(i, new List<int> { meshEdgeIndex });
                
                // Several clay edges can land on the same topology edge, so the reverse map keeps
                // a list per key. A second Add of the same key would throw.
                if (!TopologyEdgeToEdges.ContainsKey(meshEdgeIndex))
                    TopologyEdgeToEdges.Add(meshEdgeIndex, new List<int>());
                TopologyEdgeToEdges[meshEdgeIndex].Add(i);
            }
        }

        /// <summary>
        /// The first numberOfPrimitives clay vertices are the control cage. Subdivided edges are
        /// grouped under their Parent cage edge. For example, with 8 cage vertices among 26 clay
        /// vertices, indices gets 26 entries and VertexTopologyIndex gets 8.
        /// </summary>
        internal void BuildPartialMappings(Mesh meshControl, Clay clay, int numberOfPrimitives)
        {
            VertexMeshIndices = new Dictionary<int, List<int>>(numberOfPrimitives);
            EdgeTopologyEdges = new Dictionary<int, List<int>>();
            TopologyEdgeToEdges = new Dictionary<int, List<int>>();
            VertexIdentityMap = new Dictionary<int, int>(numberOfPrimitives);
            VertexTopologyIndex = new Dictionary<int, int>(numberOfPrimitives);
            
            //A dictionary that contains the topology vertex indices of the clay's vertices
            Dictionary<int, int> indices = new Dictionary<int, int>();
            for (int i = 0; i < clay.Vertices.Length; i++)
            {
                int meshVertexIndex = meshControl.TopologyVertices.TopologyVertexIndex(i); //The index to put into the dictionary
                // Holds every clay vertex, not only the cage ones, because a subdivided edge may
                // end at any vertex.
                indices.Add(i, meshVertexIndex);

                //If it's a vertex of the control cage
                if (i < numberOfPrimitives) 
                {
                    VertexTopologyIndex.Add(i, meshVertexIndex); //It is in the vertices to topology vertices dictionary
                    int[] connectedVertices = meshControl.TopologyVertices.MeshVertexIndices(meshVertexIndex);
                    //Add them to the vertex->mesh vertices map
                    VertexMeshIndices.Add(i, new List<int>(connectedVertices.Length));
                    VertexIdentityMap.Add(i, i);
                    foreach (int connectedVertex in connectedVertices)
                        VertexMeshIndices[i].Add(connectedVertex);
                }
            }

            for (int i = 0; i < clay.Edges.Length; i++)
            {
                Edge edge = clay.Edges[i];
                // Stops at the first edge without a parent, so edges with parents must come first.
                // Edges after it are never mapped.
                if (edge.Parent < 0) //If the edge has no parent edge
                    break;

                int connectedFace = meshControl.TopologyEdges.GetEdgeIndex(indices[edge.I], indices[edge.J]);

                // Several child edges share one parent, so their topology edges accumulate in one
                // list.
                if (!EdgeTopologyEdges.ContainsKey(edge.Parent)) //The map edge->topology edges doesn't contain the edge parent
                    EdgeTopologyEdges.Add(edge.Parent, new List<int>());
                EdgeTopologyEdges[edge.Parent].Add(connectedFace); //Add the found edge

                if (!TopologyEdgeToEdges.ContainsKey(connectedFace))
                    TopologyEdgeToEdges.Add(connectedFace, new List<int>());
                TopologyEdgeToEdges[connectedFace].Add(edge.Parent);
            }
        }

        /// <summary>
        /// Keys run from 0 to the vertex count minus 1 with no repeats, so Add never meets a
        /// duplicate.
        /// </summary>
        private void InitializeMeshVMappings(Mesh meshControl, Clay clay)
        {
            VertexTopologyIndex = new Dictionary<int, int>(clay.Vertices.Length);
            for (int i = 0; i < clay.Vertices.Length; i++)
            {
                int meshVertexIndex = meshControl.TopologyVertices.TopologyVertexIndex(i); //The corresponding vertex index of the clay's vertex
                VertexTopologyIndex.Add(i, meshVertexIndex); //Make the link between mesh's vertices indices and clay's vertices indices
            }
        }
    }
}
