using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;

namespace ClayKernel.Geometry.Deprecated.V11
{
    /// <summary>
    ///     All the vertexs in the clay
    /// </summary>
    [Serializable]
    [Obsolete("This class is from the old Clayoo 1.1")]
    public class Vertexs : IDisposable
    {
        /// <summary>
        ///     The map between vertex and faces(0 - *)
        /// </summary>
        public Dictionary<int, List<int>> VertexFaces;

        /// <summary>
        ///     the connected vertex
        /// </summary>
        public Dictionary<int, List<int>> ConnectedVertexs;

        private readonly List<Vertex> _mVertexs;

        public Vertexs()
        {
            _mVertexs = new List<Vertex>();
            VertexFaces = new Dictionary<int, List<int>>();
            ConnectedVertexs = new Dictionary<int, List<int>>();
        }

        /// <summary>
        ///     DON'T USE THIS!
        /// </summary>
        public Vertexs(Vertexs other)
        {
            _mVertexs = new List<Vertex>(other._mVertexs);
            VertexFaces = other.VertexFaces.ToDictionary(pair => pair.Key, pair => new List<int>(pair.Value));
            ConnectedVertexs = other.ConnectedVertexs.ToDictionary(pair => pair.Key, pair => new List<int>(pair.Value));
        }

        /// <summary>
        ///     The count of the vertex
        /// </summary>
        public int Count
        {
            get { return _mVertexs.Count; }
        }

        public Vertex this[int vertexIndex]
        {
            get
            {
                // The explicit check raises IndexOutOfRangeException rather than the
                // ArgumentOutOfRangeException thrown by List.
                if ((vertexIndex < 0) || (vertexIndex >= _mVertexs.Count))
                {
                    throw new IndexOutOfRangeException("Out of index!");
                }
                return _mVertexs[vertexIndex];
            }
        }

        /// <summary>
        ///     if contains a point, return its index in the list
        /// </summary>
        /// <returns> index in the list (-1 if none) </returns>
        public int Contains(Point3d point3D, double tolerance = 0)
        {
            // The tolerance is never below the active document's absolute tolerance, so an active
            // Rhino document must exist.
            if (tolerance < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance; // use at least RhinoAbs tol
            }
            List<Point3d> pts = GetAllVertexs();
            // The first match in index order wins, even if a later vertex is nearer.
            for (int i = 0; i < pts.Count; i++)
            {
                if ((pts[i] - point3D).SquareLength < tolerance * tolerance)
                {
                    return i;
                }
            }
            // This is also returned when the list is empty.
            return -1;
        }

        public void Dispose()
        {
            // The object can still be used after disposal, as an empty collection.
            _mVertexs.Clear();
            VertexFaces.Clear();
            ConnectedVertexs.Clear();
        }

        /// <summary>
        /// add a new one
        /// </summary>
        /// <returns>the index of the newVertex of all vertex </returns>
        public int Add(Vertex newVertex)
        {
            _mVertexs.Add(newVertex);
            // The returned index stays valid only until a RemoveAt below it shifts the list.
            return _mVertexs.Count - 1;
        }

        /// <summary>
        /// add a new one
        /// </summary>
        /// <returns>the index of the newVertex of all vertex </returns>
        public int Add(Point3d newVertex, bool addUnique = false, double tolerance = 0)
        {
            if (addUnique)
            {
                // This repeats the floor that Contains applies, so raising the tolerance here does
                // not change the result.
                if (tolerance < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                {
                    tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance; // use at least RhinoAbs tol
                }
                // A match returns the existing index and adds nothing.
                int index = Contains(newVertex, tolerance);
                if (index != -1)
                {
                    return index;
                }
            }
            _mVertexs.Add(new Vertex(newVertex));
            return _mVertexs.Count - 1;
        }

        /// <summary>
        ///     add new ones
        /// </summary>
        public void AddRange(IEnumerable<Point3d> newVerts)
        {
            foreach (Point3d newVertex in newVerts)
            {
                _mVertexs.Add(new Vertex(newVertex));
            }
        }

        /// <summary>
        ///     add only unique ones
        /// </summary>
        /// <returns>indexs in all vertex</returns>
        public List<int> AddRangeUnique(List<Point3d> newVerts, double tolerance = 0)
        {
            // ReSharper disable once SuggestVarOrType_SimpleTypes
            var indexs = new List<int>();
            if ((newVerts == null) || (newVerts.Count == 0))
            {
                return indexs;
            }
            // This gives one index per input point in input order. Points within tolerance of each
            // other map to the same index.
            indexs.AddRange(newVerts.Select(newVert => Add(newVert, true, tolerance)));
            return indexs;
        }

        internal List<int> AddRangeIfNotIn(List<Point3d> newVerts, List<Point3d> wholePts)
        {
            // ReSharper disable once SuggestVarOrType_SimpleTypes
            var indexs = new List<int>();
            if ((newVerts == null) || (newVerts.Count == 0))
            {
                return indexs;
            }
            // Deduplication is attempted only for points found in wholePts by exact Point3d
            // equality. All other points are always appended, even if they repeat.
            indexs.AddRange(newVerts.Select(newVert => wholePts.Contains(newVert) ? Add(newVert, true) : Add(newVert)));
            return indexs;
        }

        /// <summary>
        ///     get all the point3d
        /// </summary>
        public List<Point3d> GetAllVertexs()
        {
            return _mVertexs.Count == 0 ? new List<Point3d>() : _mVertexs.Select(vertex => vertex.MPoint).ToList();
        }

        /// <summary>
        ///     remove the vertex and the mmaps to it
        /// </summary>
        internal void RemoveAt(int vertexIndex)
        {
            // ReSharper disable once UnusedVariable
            bool result;
            // The entries keyed by the removed vertex go first, so that during renumbering no
            // other key can shift onto a slot still held by it.
            result = VertexFaces.Remove(vertexIndex);
            result = ConnectedVertexs.Remove(vertexIndex);

            // Removing a vertex shifts every later vertex down by one. Both maps are therefore
            // rebuilt so that keys and neighbour indices above vertexIndex drop by one. For
            // example, removing 2 turns key 5 into 4 and neighbour 3 into 2, and drops any
            // neighbour equal to 2.
            _mVertexs.RemoveAt(vertexIndex);

            // ReSharper disable once SuggestVarOrType_Elsewhere
            var connected = new Dictionary<int, List<int>>();
            foreach (KeyValuePair<int, List<int>> ce in ConnectedVertexs)
            {
                // ReSharper disable once SuggestVarOrType_SimpleTypes
                var nl = new List<int>();
                // Neighbour references to the removed vertex itself are dropped. The rest of the
                // list keeps its order.
                foreach (int i in ce.Value)
                {
                    if (i < vertexIndex)
                    {
                        nl.Add(i);
                        continue;
                    }
                    if (i > vertexIndex)
                    {
                        nl.Add(i - 1);
                    }
                }
                int newIndex = -1;
                // A key equal to vertexIndex leaves newIndex at -1 and is skipped. Since index -1
                // is never a valid vertex, the sentinel cannot collide.
                if (ce.Key > vertexIndex)
                {
                    newIndex = ce.Key - 1;
                }
                else if (ce.Key < vertexIndex)
                {
                    newIndex = ce.Key;
                }
                if (newIndex != -1)
                {
                    connected.Add(newIndex, nl);
                }
            }
            ConnectedVertexs = new Dictionary<int, List<int>>(connected);

            // ReSharper disable once SuggestVarOrType_Elsewhere
            var newList = new Dictionary<int, List<int>>();
            // Only the keys are renumbered here. The face indices in the values are copied
            // unchanged, because removing a vertex does not renumber faces.
            foreach (KeyValuePair<int, List<int>> c in VertexFaces)
            {
                if (c.Key == vertexIndex)
                {
                    continue;
                }
                int key;
                if (c.Key > vertexIndex)
                {
                    key = c.Key - 1;
                }
                else
                {
                    key = c.Key;
                }
                newList.Add(key, new List<int>(c.Value));
            }

            VertexFaces = new Dictionary<int, List<int>>(newList);
        }
    }

    /// <summary>
    ///     one point
    /// </summary>
    [Serializable]
    [Obsolete("This class is from the old Clayoo 1.1")]
    public class Vertex
    {
        /// <summary>
        ///     the position.
        /// </summary>
        public Point3d MPoint;

        /// <summary>
        ///     normal
        /// </summary>
        public Vector3d MNormal;

        public Vertex(Point3d n)
        {
            MPoint = n;
        }

        public Vertex(Point3f n)
            : this((Point3d) n)
        {
        }

        public Vertex(Vertex other)
        {
            MPoint = other.MPoint;
            MNormal = other.MNormal;
        }
    }
}
