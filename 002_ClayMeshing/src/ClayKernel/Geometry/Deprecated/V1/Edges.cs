using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;
using Rhino.Geometry;
using System;

namespace ClayKernel.Geometry.Deprecated.V1
{
    /// <summary>
    /// Container with all the edges and their related functions
    /// </summary>
    [Serializable]
    [Obsolete("This class is from the old Clayoo 1.0")]
    public class Edges : IDisposable
    {


        #region Private fields

        /// <summary>
        /// Not set by the constructor, so it stays null until CreaseEdges is assigned.
        /// GetNonCreaseEdges dereferences it.
        /// </summary>
        private List<int> m_CreaseEdges;
        private List<Edge> m_Edges;
        private Vertexs m_Vertexs;

        #endregion

        #region Public fields

        /// <summary>
        /// directory of all the edges
        /// </summary>
        public Dictionary<edgeKey, int> edgeDirectory;

        /// <summary>
        /// Maps each vertex index to the indices of the edges that touch it. This field and
        /// edgeDirectory are replaced with new dictionaries on every removal or renumbering, so
        /// keep no reference to either across those calls.
        /// </summary>
        public Dictionary<int, List<int>> vertexEdges;



        #endregion

        #region Constructors

        /// <summary>
        /// Base constructor for Edges
        /// </summary>
        /// <param name="vertices"></param>
        public Edges(ref Vertexs vertices)
        {
            m_Edges = new List<Edge>();
            // edgeKey does not override Equals or GetHashCode. Without this comparer every lookup
            // would compare references, and a freshly built key would never be found.
            edgeDirectory = new Dictionary<edgeKey, int>(new edgeKey.EqualityComparer());
            vertexEdges = new Dictionary<int, List<int>>();
            m_Vertexs = vertices;
        }
        #endregion

        #region Properties

        public List<int> CreaseEdges { get => m_CreaseEdges; set => m_CreaseEdges = value; }
        /// <summary>
        /// To return the number of edges
        /// </summary>
        /// <returns>returns the number of edges</returns>
        public int Count
        {
            get
            {
                return m_Edges.Count;
            }
        }

        /// <summary>
        ///  To return the binds of a specific edge by giving the index
        /// </summary>
        /// <param name="edgeIndex">the index of the selected edge</param>
        /// <returns>the vertex indices of the edge</returns>
        public Edge this[int edgeIndex]
        {
            get
            {
                return m_Edges[edgeIndex];
            }
            set
            {
                // Replacing an edge here does not update edgeDirectory, vertexEdges or
                // connectedVertexs.
                m_Edges[edgeIndex] = value;
            }
        }
        #endregion

        #region Public Methods

        ///<summary>
        ///The destructor clears all the entries of the dictionary and lists
        ///</summary>
        public void Dispose()
        {
            m_Edges.Clear();
            edgeDirectory.Clear();
            vertexEdges.Clear();
            // This also disposes the Vertexs passed to the constructor, which Faces holds as well.
            m_Vertexs.Dispose();
            m_CreaseEdges?.Clear();
        }

        /// <summary>
        /// To add an edge to directory
        /// </summary>
        /// <param name="indx1">vertex id1</param>
        /// <param name="indx2">vertex id2</param>
        /// <returns>number -1 or edge index '-1' if the edgekey is false or out of range</returns>
        public int Add(int indx1, int indx2)
        {
            //Does the edge existing already? if yes, return the index
            bool b;
            // The key is unordered, so Add(5, 2) and Add(2, 5) give the same key. An invalid pair
            // (a negative index, or a vertex joined to itself) returns -1 and stores nothing.
            var key = new edgeKey(indx1, indx2, out b);
            if (!b)
                return -1;
            if (edgeDirectory.ContainsKey(key))
                return edgeDirectory[key];

            //Otherwise add it to the list /dictionary
            m_Edges.Add(new Edge(key.GetMin(), key.GetMax()));

            // The new edge's index is its list position, which edgeDirectory, vertexEdges and
            // Faces.edgeFaces all refer to.
            var edgeIndex = m_Edges.Count - 1;
            edgeDirectory.Add(key, edgeIndex);

            //Check if vertexEdges dictionary contains first vertex, otherwise create
            if (vertexEdges.ContainsKey(indx1))
            {
                if (!vertexEdges[indx1].Contains(edgeIndex))
                    vertexEdges[indx1].Add(edgeIndex);
            }
            else
                vertexEdges.Add(indx1, new List<int>(new[] { edgeIndex }));

            //Check if vertexEdges dictionary contains the second vertex, otherwise create
            if (vertexEdges.ContainsKey(indx2))
            {
                if (!vertexEdges[indx2].Contains(edgeIndex))
                    vertexEdges[indx2].Add(edgeIndex);
            }
            else vertexEdges.Add(indx2, new List<int>(new[] { edgeIndex }));

            //Check if vertexes connectedVertexs contains the first vertex, otherwise create
            if (m_Vertexs.connectedVertexs.ContainsKey(indx1))
            {
                if (!m_Vertexs.connectedVertexs[indx1].Contains(indx2))
                    m_Vertexs.connectedVertexs[indx1].Add(indx2);
            }
            else
                m_Vertexs.connectedVertexs.Add(indx1, new List<int>(new[] { indx2 }));

            //Check if vertexes connectedVertexs contains the second vertex, otherwise create
            if (m_Vertexs.connectedVertexs.ContainsKey(indx2))
            {
                if (!m_Vertexs.connectedVertexs[indx2].Contains(indx1))
                    m_Vertexs.connectedVertexs[indx2].Add(indx1);
            }
            else
                m_Vertexs.connectedVertexs.Add(indx2, new List<int>(new[] { indx1 }));

                return edgeIndex;
        }

        /// <summary>
        /// Remove edges function
        /// </summary>
        /// <param name="edges">list of edge indices that need to be deleted</param>
        public void Remove(List<int> edges)
        {

            // With one index the list is left as passed; with more it is emptied as the edges go.
            if (edges.Count == 0) return;

            if (edges.Count == 1)
            {
                RemoveEdgeEntry(edges.First());
                return;
            }

            // Each removal shifts every later edge down one, so the indices still waiting are
            // shifted too. Example: removing [3, 7] deletes edge 3, turns 7 into 6, then deletes
            // edge 6, which was the original edge 7.
            while (edges.Count > 0)
            {
                var item = edges.First();
                edges.RemoveAt(0);
                RemoveEdgeEntry(item);

                for (var k = 0; k < edges.Count; k++)
                {
                    if (edges[k] > item) edges[k]--;
                }
            }



        }

        /// <summary>
        /// Removes a single edge from all the connected lists
        /// </summary>
        /// <param name="indx">the index of the edge</param>
        /// <returns>true</returns>
        internal bool RemoveEdgeEntry(int indx)
        {


            Edge edg = m_Edges[indx];
            bool b;
            // The argument order does not matter, since edgeKey sorts its two indices.
            var key = new edgeKey(edg.J, edg.I, out b);
            edgeDirectory.Remove(key);
            // Throws KeyNotFoundException if either endpoint has no vertexEdges or
            // connectedVertexs entry; every edge added through Add has both.
            vertexEdges[edg.I].Remove(indx);
            vertexEdges[edg.J].Remove(indx);
            m_Vertexs.connectedVertexs[edg.I].Remove(edg.J);
            m_Vertexs.connectedVertexs[edg.J].Remove(edg.I);
            // Removing from the list shifts all later edges down one, so every stored index above
            // indx is decremented below to match. Example: with indx 2, edge 5 becomes edge 4.
            m_Edges.RemoveAt(indx);

            //Handling with indexes in the dictionaries!
            var newEdgeDirectory = new Dictionary<edgeKey, int>(new edgeKey.EqualityComparer());
            foreach (var kvp in edgeDirectory)
            {
                if (kvp.Value > indx)
                {
                    newEdgeDirectory.Add(kvp.Key, kvp.Value - 1);
                }
                else
                {
                    newEdgeDirectory.Add(kvp.Key, kvp.Value);
                }
            }

            edgeDirectory = newEdgeDirectory;

            var newVertexEdges = new Dictionary<int, List<int>>();
            foreach (var kvp in vertexEdges)
            {
                var lst = new List<int>();
                foreach (var item in kvp.Value)
                {
                    if (item > indx)
                    {
                        lst.Add(item - 1);
                    }
                    else
                    {
                        lst.Add(item);
                    }
                }
                newVertexEdges.Add(kvp.Key, lst);
            }

            vertexEdges = newVertexEdges;

            return true;
        }

        /// <summary>
        /// Renumbers as RemoveEdgeEntry does, but leaves the key of edge indx in edgeDirectory and
        /// its index in vertexEdges and connectedVertexs unchanged.
        /// </summary>
        internal void DeleteEdge(int indx)
        {
            //Handling with indexes in the dictionaries!
            var newVertexEdges = new Dictionary<int, List<int>>();
            foreach (var kvp in vertexEdges)
            {
                var lst = new List<int>();
                foreach (var item in kvp.Value)
                {
                    if (item > indx)
                    {
                        lst.Add(item - 1);
                    }
                    else
                    {
                        lst.Add(item);
                    }
                }
                newVertexEdges.Add(kvp.Key, lst);
            }

            vertexEdges = newVertexEdges;
            var newEdgeDirectory = new Dictionary<edgeKey, int>(new edgeKey.EqualityComparer());
            foreach (var kvp in edgeDirectory)
            {
                var val = -1;
                if (kvp.Value > indx)
                {
                    val = kvp.Value - 1;
                }
                else
                {
                    val = kvp.Value;
                }

                newEdgeDirectory.Add(kvp.Key, val);
            }

            edgeDirectory = newEdgeDirectory;

            m_Edges.RemoveAt(indx);
        }

        /// <summary>
        /// To return an edge by giving the index
        /// </summary>
        /// <param name="i">edge index</param>
        /// <returns>edge</returns>
        public Edge GetEdge(int i)
        {
            return m_Edges[i];
        }

        /// <summary>
        /// This returns an edge based on the index numbers of its vertices
        /// </summary>
        /// <param name="vertInd1"></param>
        /// <param name="vertInd2"></param>
        /// <returns>edge</returns>
        public Edge GetEdge(int vertInd1, int vertInd2)
        {
            bool b;
            var key = new edgeKey(vertInd1, vertInd2, out b);

            if (!b) return null;

            // A valid pair with no stored edge throws KeyNotFoundException rather than returning
            // null.
            return m_Edges[edgeDirectory[key]];
        }

        /// <summary>
        /// This method queries the vertices that an edge connects
        /// </summary>
        /// <param name="i"></param>
        /// <returns>int array containing the indices of the vertices that this edge connects</returns>
        public int[] GetVertex(int i)
        {
            if (i >= 0 && i < Count)
                return new[] { m_Edges[i].I, m_Edges[i].J };
            return null;
        }

        /// <summary>
        /// This method queries which edges are connected to this edge
        /// </summary>
        /// <param name="i">the index of an edge </param>
        /// <returns>An integer list containing the indices of the edges that are connected to the one specified</returns>
        public List<int> GetConnectedEdges(int i)
        {
            var ret = new List<int>();
            Edge target = GetEdge(i);
            int vI = target.I;
            int vJ = target.J;
            // Scans every stored edge, so the cost grows with the edge count. The result holds
            // each edge sharing either endpoint, once, without i itself.
            foreach (var edgeEntry in edgeDirectory)
            {
                if (edgeEntry.Key.ContainsVertex(vI) || edgeEntry.Key.ContainsVertex(vJ))
                {
                    if (edgeEntry.Value != i && !ret.Contains(edgeEntry.Value))
                        ret.Add(edgeEntry.Value);
                }
            }
            return ret;
        }

        /// <summary>
        /// To compute the index of the edge based on vertex indexes
        /// </summary>
        /// <param name="v1">vertex index1</param>
        /// <param name="v2">vertex index2</param>
        /// <returns>returns '-2' or '-1' if the edgekey is false or out of range or else return the order of edge</returns>
        internal int FindEdgeIndex(int v1, int v2)
        {
            bool key;
            var edgKey = new edgeKey(v1, v2, out key);
            // -1 means the pair itself is invalid; -2 below means it is valid but no such edge
            // exists.
            if (!key)
            {
                return -1;
            }
            if (edgeDirectory.ContainsKey(edgKey))
            {
                return edgeDirectory[edgKey];
            }

            return -2;
        }

        /// <summary>
        /// The midpoint function
        /// </summary>
        /// <param name="indx">The index of the edge</param>
        /// <returns>The midpoint of the edge</returns>
        internal Point3d GetEdgeMidpoint(int indx)
        {
            // The default Point3d is the origin, so this is the plain average of both endpoints.
            // Example: (0,0,0) and (2,4,6) give (1,2,3).
            return (new Point3d() + new Point3d(m_Vertexs[m_Edges[indx].I].m_Point) + new Point3d(m_Vertexs[m_Edges[indx].J].m_Point)) / 2;
        }


        /// <summary>
        /// This method gets all the lines of m_Edges and returns them as polylines
        /// </summary>
        /// <param name="plines"></param>
        /// <returns>boolean expressions for true and false</returns>
        internal bool TryGetEdgePolylines(out List<Polyline> plines)
        {
            plines = null;

            if (m_Edges == null)
            {
                return false;
            }

            plines = new List<Polyline>();

            // One two-point polyline per edge, in list order, so plines[k] belongs to edge k.
            foreach (Edge edge in m_Edges)
            {
                Polyline line = new Polyline();
                line.Add(new Point3d(m_Vertexs[edge.I].m_Point));
                line.Add(new Point3d(m_Vertexs[edge.J].m_Point));
                plines.Add(line);
            }

            return true;

        }

        /// <summary>
        /// Renumbers the binding for vertexIndex after deletion
        /// </summary>
        /// <param name="vertexIndex">the index of the deleted vertex</param>
        internal void RemoveVertexAndShift(int vertexIndex)
        {
            for (var i = 0; i < m_Edges.Count; i++)
            {
                // Edge is a class, so this changes the stored edge in place. Edges touching
                // vertexIndex are shifted here too, though they are dropped from edgeDirectory
                // below.
                if (m_Edges[i].I >= vertexIndex)
                {
                    m_Edges[i].I--;
                }

                if (m_Edges[i].J >= vertexIndex)
                {
                    m_Edges[i].J--;
                }
            }

            //Handling with indexes in the dictionaries!
            var newVertexEdges = new Dictionary<int, List<int>>();
            foreach (var kvp in vertexEdges)
            {
                var kvpKey = -1;
                if (kvp.Key > vertexIndex)
                {
                    kvpKey = kvp.Key - 1;
                }

                if (kvp.Key < vertexIndex)
                {
                    kvpKey = kvp.Key;
                }

                // Keys are never negative, so kvpKey is -1 only for the removed vertex's own key,
                // and that entry is dropped. The edge lists are reused as they are, with their
                // edge indices unchanged.
                if (kvpKey != -1)
                {
                    newVertexEdges.Add(kvpKey, kvp.Value);
                }
            }

            vertexEdges = newVertexEdges;

            var newEdgeDirectory = new Dictionary<edgeKey, int>(new edgeKey.EqualityComparer());
            foreach (var kvp in edgeDirectory)
            {
                var maxInd = kvp.Key.GetMax();
                var minInd = kvp.Key.GetMin();
                // Keys touching the removed vertex are dropped and the rest shift; edge indices
                // keep their values. Example: with vertexIndex 3, (2,5) becomes (2,4) and (3,5) is
                // dropped.
                if (maxInd != vertexIndex && minInd != vertexIndex)
                {
                    if (maxInd >= vertexIndex)
                    {
                        maxInd--;
                    }
                    if (minInd >= vertexIndex)
                    {
                        minInd--;
                    }
                    bool key;
                    // The flag needs no check: a pair that avoids vertexIndex stays distinct and
                    // ordered, since only ends above vertexIndex move down by one.
                    newEdgeDirectory.Add(new edgeKey(maxInd, minInd, out key), kvp.Value);
                }
            }

            edgeDirectory = newEdgeDirectory;
        }

        /// <summary>
        /// Querries the indices of all edges in the mesh that are not crease edges
        /// </summary>
        /// <returns>IEnumerable of the indices</returns>
        internal IEnumerable<int> GetNonCreaseEdges()
        {
            var out1 = new List<int>();
            for (var i = 0; i < m_Edges.Count; i++)
            {
                // List.Contains makes the cost the edge count times the crease edge count.
                if (!CreaseEdges.Contains(i))
                {
                    out1.Add(i);
                }
            }

            return out1;
        }


        #endregion
    }
}
