using System.Collections.Generic;
using System.Linq;
using ClayMeshing;


namespace ClayKernel.Geometry.Deprecated.V11
{
    [System.Serializable]
    [System.Obsolete("This class is from the old Clayoo 1.1")]
    public class Faces
    {
        public Dictionary<int, List<int>> EdgeFaces;

        private readonly List<Face> _mFaces;
        private readonly Edges _mEdges;
        private Vertexs _mVertices;

        #region Constructors

        public Faces(ref Vertexs vertices, ref Edges edges)
        {
            _mFaces = new List<Face>();

            EdgeFaces = new Dictionary<int, List<int>>();
            _mVertices = vertices;
            _mEdges = edges;
        }


        public Faces(Faces other)
        {
            _mFaces = new List<Face>(other._mFaces);
            EdgeFaces = other.EdgeFaces.ToDictionary(pair => pair.Key, pair => new List<int>(pair.Value));
            _mVertices = new Vertexs(other._mVertices);
            _mEdges = new Edges(other._mEdges);
        }

        #endregion

        #region Property

        public int Count
        {
            get => _mFaces.Count();
        }

        /// <summary>
        /// Gets a face by its Face Index
        /// </summary>
        /// <param name="faceIndex"></param>
        /// <returns>Return null if index is greater than face list</returns>
        public Face this[int faceIndex]
        {
            get
            {
                // Returns null for any index of Count or above.
                if (faceIndex < _mFaces.Count)
                    return _mFaces[faceIndex];
                return null;
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Add a new face into the Faces
        /// </summary>
        /// <param name="vertexIndices"></param>
        /// <returns></returns>
        internal int AddFace(List<int> vertexIndices)
        {
            var edges = new List<int>();
            var index = 0;
            // Links each vertex to the next and wraps the last back to the first. For example,
            // [0,1,2,3] gives the edges 0-1, 1-2, 2-3 and 3-0. A repeated consecutive index or a
            // negative index makes Add return -1, and that edge is skipped, so a face can end up
            // with fewer edges than vertices.
            while (index < vertexIndices.Count)
            {
                var perFaceEdgeIndex = _mEdges.Add(vertexIndices[index],
                    index == vertexIndices.Count - 1
                        ? vertexIndices[0]
                        : vertexIndices[index + 1]);
                if (perFaceEdgeIndex != -1) edges.Add(perFaceEdgeIndex);
                index++;
            }

            var mFace = new Face(vertexIndices, ref _mVertices);
            InsertFace(mFace, edges);
            // The face was appended last, so its index is Count - 1.
            return _mFaces.Count() - 1;
        }

        /// <summary>
        /// Add face to this container
        /// </summary>
        /// <param name="face"></param>
        /// <param name="edges"></param>
        private void
            InsertFace(Face face,
                List<int> edges)
        {
            _mFaces.Add(face);
            var faceIndex = _mFaces.Count - 1;
            // Edges are set before the back references are recorded. The Contains checks keep each
            // face listed only once per edge and per vertex.
            _mFaces[faceIndex].SetEdges(edges);
            // add face to edges
            foreach (var item in edges)
                if (!EdgeFaces.ContainsKey(item))
                    EdgeFaces.Add(item, new List<int> {faceIndex});
                else if (!EdgeFaces[item].Contains(faceIndex))
                    EdgeFaces[item].Add(faceIndex);

            // add face to vertices
            foreach (var item in face.Vertices)
                if (!_mVertices.VertexFaces.ContainsKey(item))
                    _mVertices.VertexFaces.Add(item, new List<int> {faceIndex});
                else if (!_mVertices.VertexFaces[item].Contains(faceIndex))
                    _mVertices.VertexFaces[item].Add(faceIndex);
        }

        /// <summary>
        /// Compute normal of this container for all faces
        /// </summary>
        public void ComputeNormals()
        {
            var index = 0;
            while (index < _mFaces.Count)
            {
                // Every face needs at least three vertices.
                _mFaces[index].ComputeNormal();
                index++;
            }
        }

        /// <summary>
        /// Get all faces that is connected with an edge 
        /// </summary>
        /// <param name="edg"></param>
        /// <returns></returns>
        public List<int> GetEdgeConnectedFaces(int edg)
        {
            // Returns a copy, so callers can change the result without changing the table. Returns
            // null when no face uses the edge.
            return EdgeFaces.ContainsKey(edg) ? new List<int>(EdgeFaces[edg]) : null;
        }

        /// <summary>
        /// Get all faces that is connected with a face 
        /// </summary>
        /// <param name="face"></param>
        /// <returns></returns>
        public List<int> GetConnectedFaces(int face)
        {
            return _mFaces[face].CopyEdges()
                .SelectMany(edgeIndex => GetEdgeConnectedFaces(edgeIndex),
                    (edgeIndex, faceIndex) =>
                        new IndexPair<int, int>(edgeIndex, faceIndex))
                .Where(pair => pair.k != face)
                .Select(pair => pair.k).ToList();
        }

        /// <summary>
        /// Delete the face with an index
        /// </summary>
        /// <param name="index"></param>
        public void DeleteFace(int index)
        {
            _mFaces.RemoveAt(index);
            RemoveFaceIndex(EdgeFaces.Values, index);
            RemoveFaceIndex(_mVertices.VertexFaces.Values, index);
        }

        private static void RemoveFaceIndex(IEnumerable<List<int>> faceLists, int index)
        {
            foreach (var list in faceLists)
            {
                list.Remove(index);
                for (var i = 0; i < list.Count; i++)
                    if (list[i] > index) list[i]--;
            }
        }

        /// <summary>
        ///  Return the IDs of all border edges
        /// </summary>
        internal List<int> GetBoundaryEdges()
        {
            var result = new List<int>();
            var index = 0;
            while (index < _mEdges.Count)
            {
                // A border edge is used by exactly one face. Every edge index below Count needs an
                // EdgeFaces entry, or this throws KeyNotFoundException.
                if (EdgeFaces[index].Count == 1) result.Add(index);
                index++;
            }

            return result;
        }

        #endregion
    }
}
