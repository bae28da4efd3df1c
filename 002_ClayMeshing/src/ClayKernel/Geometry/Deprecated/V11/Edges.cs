/*
 * Keeps a mesh's edge list together with lookup tables that must agree with it: EdgeDirectory maps
 * each unordered vertex pair to its edge index, VertexEdges maps each vertex to the edges touching
 * it, and the shared Vertexs object's ConnectedVertexs holds vertex-to-vertex adjacency. Add is
 * where edges come in, and it reuses the existing index when the pair is already present.
 * RemoveEdge takes an edge out of all three tables and then renumbers the later indices. Queries
 * find edges by index, by vertex pair, by shared endpoint or by crease status, and build midpoints
 * and polylines from the vertex positions.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;


namespace ClayKernel.Geometry.Deprecated.V11
{
    [System.Serializable]
    [System.Obsolete("This class is from the old Clayoo 1.1")]
    public class Edges : System.IDisposable
    {
        /// <summary>
        /// The comparer makes lookups ignore vertex order, so (2, 5) and (5, 2) reach the same edge
        /// index.
        /// </summary>
        public Dictionary<EdgeKey, int> EdgeDirectory;

        /// <summary>
        /// RemoveEdge replaces this dictionary with a new one, so references taken earlier stop
        /// tracking changes.
        /// </summary>
        public Dictionary<int, List<int>> VertexEdges;

        private readonly List<Edge> _mEdges;
        /// <summary>
        /// The first constructor keeps the caller's Vertexs object here, so Add, RemoveEdge and
        /// Dispose act on that shared instance.
        /// </summary>
        private readonly Vertexs _mVertexs;

        /// <summary>
        /// The first constructor leaves this unset, so assign CreaseEdges before calling
        /// GetNonCreaseEdges or Dispose, both of which read it.
        /// </summary>
        private List<int> _mCreaseEdges;

        #region Constructors

        /// <summary>
        /// Edges constructor
        /// </summary>
        /// <param name="vertices"> The vertices that belong to this mesh</param>
        public Edges(ref Vertexs vertices)
        {
            _mEdges = new List<Edge>();
            EdgeDirectory = new Dictionary<EdgeKey, int>(new EdgeKey.EqualityComparer());
            VertexEdges = new Dictionary<int, List<int>>();
            _mVertexs = vertices;
        }

        public Edges(Edges other)
        {
            // The new list holds the same Edge objects as the source, so editing an edge's fields
            // through one container shows in the other; the VertexEdges lists are copied.
            _mEdges = new List<Edge>(other._mEdges);
            EdgeDirectory = new Dictionary<EdgeKey, int>(other.EdgeDirectory, new EdgeKey.EqualityComparer());
            VertexEdges = other.VertexEdges.ToDictionary(kv => kv.Key, kv => new List<int>(kv.Value));
            _mVertexs = new Vertexs(other._mVertexs);
            CreaseEdges = new List<int>(other._mCreaseEdges);
        }

        #endregion

        #region Properties

        public List<int> CreaseEdges
        {
            get { return _mCreaseEdges; }
            set { _mCreaseEdges = value; }
        }

        public int Count
        {
            get { return _mEdges.Count; }
        }

        /// <summary>
        ///  Return the edge depending on an id
        /// </summary>
        /// <param name="edgeIndex"> Edge index</param>
        /// <returns></returns>
        public Edge this[int edgeIndex]
        {
            get { return _mEdges[edgeIndex]; }
        }

        #endregion

        #region Methods

        /// <summary>
        ///  Delete edge and maintain consistency with other data container
        /// </summary>
        /// <param name="edgeIndex"></param>
        internal void RemoveEdge(int edgeIndex)
        {
            var ee = _mEdges[edgeIndex];
            // Argument order does not matter because the key sorts the pair, and Add stores only
            // valid pairs, so the validity flag is discarded.
            var eek = new EdgeKey(ee.EndVertex, ee.StartVertex, out _);

            EdgeDirectory.Remove(eek);
            // The dictionary indexer throws if an endpoint has no entry; Add creates entries for
            // both endpoints of every edge it stores.
            VertexEdges[ee.StartVertex].Remove(edgeIndex);
            VertexEdges[ee.EndVertex].Remove(edgeIndex);
            _mVertexs.ConnectedVertexs[ee.StartVertex].Remove(ee.EndVertex);
            _mVertexs.ConnectedVertexs[ee.EndVertex].Remove(ee.StartVertex);

            // Removing the edge moves every later edge down one position, so every stored index
            // above edgeIndex is renumbered next.
            _mEdges.RemoveAt(edgeIndex);


            // Removing edge 3 from edges 0 to 5 turns stored value 4 into 3 and 5 into 4, and
            // leaves 0 to 2 unchanged.
            var dict = new Dictionary<EdgeKey, int>(new EdgeKey.EqualityComparer());
            foreach (var kv in EdgeDirectory)
            {
                if (kv.Value > edgeIndex)
                {
                    dict.Add(kv.Key, kv.Value - 1);
                }
                else
                {
                    dict.Add(kv.Key, kv.Value);
                }
            }

            EdgeDirectory = dict;


            // The incident-edge lists are renumbered the same way, one vertex at a time.
            var oldVertexEdges = new Dictionary<int, List<int>>();

            foreach (var vertexEdge in VertexEdges)
            {
                var i = vertexEdge.Key;
                var list = new List<int>();
                foreach (var index in vertexEdge.Value)
                    if (index > edgeIndex)
                        list.Add(index - 1);
                    else
                        list.Add(index);
                oldVertexEdges.Add(i, list);
            }

            VertexEdges = oldVertexEdges;
        }

        /// <summary>
        /// Get the vertices of a edge
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public int[] GetVertex(int i)
        {
            // An index out of range returns null, where the indexer would throw.
            if (i >= 0 && i < Count)
                return new[] {_mEdges[i].StartVertex, _mEdges[i].EndVertex};
            return null;
        }

        /// <summary>
        ///  Return the edges that are connected with this one
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public List<int> GetConnectedEdges(int i)
        {
            var result = new List<int>();
            var mE = Edge(i);
            int ev1 = mE.StartVertex, ev2 = mE.EndVertex;

            foreach (var eek in EdgeDirectory)
            {
                // Scans every directory entry. For edge (2, 5) it keeps edges such as (2, 7) or
                // (5, 9) and skips i itself, so the cost grows with the total number of edges.
                if (!eek.Key.ContainsVertex(ev1) && !eek.Key.ContainsVertex(ev2)) continue;
                if (eek.Value != i && !result.Contains(eek.Value)) result.Add(eek.Value);
            }

            return result;
        }

        /// <summary>
        /// Return index if EdgeKey found in EdgeDirectory
        /// returns -1 if EdgeKey is incorrect
        /// returns -2 if nothing is found
        /// </summary>
        /// <param name="edge0Index"></param>
        /// <param name="edge1Index"></param>
        /// <returns></returns>
        internal int FindEdgeIndex(int edge0Index, int edge1Index)
        {
            // -1 means a negative or degenerate pair and -2 means a valid pair with no edge; any
            // other value is the stored index, in either vertex order.
            var ed = new EdgeKey(edge0Index, edge1Index, out var correct);
            if (!correct) return -1;
            if (EdgeDirectory.ContainsKey(ed)) return EdgeDirectory[ed];
            return -2;
        }

        private Edge Edge(int id)
        {
            return _mEdges[id];
        }

        internal Point3d GetEdgeMidpoint(int edgeIndex)
        {
            // Adds both endpoint positions to the origin and halves the sum, so endpoints (0,0,0)
            // and (2,4,6) give (1,2,3).
            return (new Point3d(0, 0, 0) + new Point3d(_mVertexs[_mEdges[edgeIndex].StartVertex].MPoint) +
                    new Point3d(_mVertexs[_mEdges[edgeIndex].EndVertex].MPoint)) / 2.0;
        }

        internal bool TryGetPolylines(out List<Polyline> polylines)
        {
            polylines = null;
            if (_mEdges == null) return false;
            // Makes one two-point polyline per edge, in index order, running from the start vertex
            // to the end vertex.
            polylines = _mEdges.Select(edge =>
            {
                var polyline = new Polyline();
                polyline.Add(new Point3d(_mVertexs[edge.StartVertex].MPoint));
                polyline.Add(new Point3d(_mVertexs[edge.EndVertex].MPoint));
                return polyline;
            }).ToList();
            return true;
        }

        /// <summary>
        ///  Return the IDs of all smooth edges
        /// </summary>
        internal IEnumerable<int> GetNonCreaseEdges()
        {
            var result = new List<int>();
            // Contains is a linear search for each edge, so the cost is edges times creases; the
            // result comes out in ascending index order.
            for (var i = 0; i < _mEdges.Count; i++)
                if (!CreaseEdges.Contains(i))
                    result.Add(i);

            return result;
        }

        /// <summary>
        /// Clean mesh variables.
        /// </summary>
        public void Dispose()
        {
            _mEdges.Clear();
            EdgeDirectory.Clear();
            VertexEdges.Clear();

            // This disposes the Vertexs instance shared with the code that built this container,
            // not just this container's own tables.
            _mVertexs.Dispose();

            _mCreaseEdges.Clear();
        }

        /// <summary>
        /// Add an edge between 2 vertexes
        /// </summary>
        /// <param name="indx1"></param>
        /// <param name="indx2"></param>
        /// <returns>Index of the added edge</returns>
        public int Add(int indx1, int indx2)
        {
            var ed = new EdgeKey(indx1, indx2, out var correct);
            // A negative or equal pair returns -1 before any table is changed.
            if (!correct) return -1;
            // A pair that already exists returns its index and changes nothing, so Add(5, 2) after
            // Add(2, 5) creates no new edge.
            if (EdgeDirectory.ContainsKey(ed))
                return EdgeDirectory[ed];

            // Add edge
            _mEdges.Add(new Edge(ed.GetMin(), ed.GetMax())); // make sure StartVertex and EndVertex are sorted
            var edgeIndex = _mEdges.Count - 1;
            // The directory entry comes first, then incidence for both endpoints, then adjacency;
            // RemoveEdge undoes these same three.
            EdgeDirectory.Add(ed, edgeIndex);

            // Add vertex to edge table

            if (!VertexEdges.ContainsKey(indx1))
                VertexEdges.Add(indx1, new List<int> {edgeIndex});
            else if (!VertexEdges[indx1].Contains(edgeIndex))
                VertexEdges[indx1].Add(edgeIndex);

            // As with indx1, a list is created on first use, and the Contains check stops the
            // index from appearing twice for one vertex.
            if (!VertexEdges.ContainsKey(indx2))
                VertexEdges.Add(indx2, new List<int> {edgeIndex});
            else if (!VertexEdges[indx2].Contains(edgeIndex))
                VertexEdges[indx2].Add(edgeIndex);


            // Each endpoint is recorded as a neighbour of the other, at most once in each
            // direction.
            if (_mVertexs.ConnectedVertexs.ContainsKey(indx1))
            {
                if (!_mVertexs.ConnectedVertexs[indx1].Contains(indx2))
                    _mVertexs.ConnectedVertexs[indx1].Add(indx2);
            }
            else
            {
                _mVertexs.ConnectedVertexs.Add(indx1, new List<int> {indx2});
            }

            if (_mVertexs.ConnectedVertexs.ContainsKey(indx2))
            {
                if (!_mVertexs.ConnectedVertexs[indx2].Contains(indx1))
                    _mVertexs.ConnectedVertexs[indx2].Add(indx1);
            }
            else
            {
                _mVertexs.ConnectedVertexs.Add(indx2, new List<int> {indx1});
            }

            return edgeIndex;
        }

        #endregion
    }
}
