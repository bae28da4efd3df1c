using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClayKernel.Geometry.Deprecated.V1
{
    /// <summary>
    /// Container with all the faces
    /// </summary>
    [Serializable]
    [Obsolete("This class is from the old Clayoo 1.0")]
    public class Faces
    {

        #region Private fields

        private List<Face> m_Faces;
        private Vertexs m_Vertices;
        private Edges m_Edges;
        #endregion

        #region Public Fields
        /// <summary>
        /// The dictionary of all the faces per edge
        /// </summary>
        public Dictionary<int, List<int>> edgeFaces;
        #endregion

        /// <summary>
        /// Constructor for Faces
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="edges"></param>
        public Faces(ref Vertexs vertices, ref Edges edges)
        {
            m_Faces = new List<Face>();
            edgeFaces = new Dictionary<int, List<int>>();
            m_Vertices = vertices;
            m_Edges = edges;
        }


        /// <summary>
        /// To return the number of faces
        /// </summary>
        /// <returns>the number of faces</returns>
        public int Count
        {
            get
            {
                return m_Faces.Count();
            }
        }

        /// <summary>
        /// To return a face
        /// </summary>
        /// <param name="faceIndex"></param>
        /// <returns>the face</returns>
        public Face this[int faceIndex]
        {
            get
            {
                // Indices past the end give null; a negative index throws
                // ArgumentOutOfRangeException from the list.
                if (faceIndex < m_Faces.Count)
                    return m_Faces[faceIndex];

                return null;


            }
            set
            {
                // Replacing a face here does not update edgeFaces or vertexFaces.
                m_Faces[faceIndex] = value;
            }
        }

        ///<summary>
        ///The destructor clears all the entries of the dictionary and lists
        ///</summary>
        public void Dispose()
        {

            m_Faces.Clear();
            // This also disposes the Vertexs and Edges passed in, and Edges.Dispose disposes its
            // own Vertexs reference as well.
            m_Vertices.Dispose();
            m_Edges.Dispose();
            edgeFaces.Clear();
        }

        /// <summary>
        /// To add a new face
        /// </summary>
        /// <param name="f">face to be added</param>
        /// <param name="Edges">list of the index of the edges' of the face</param>
        public void Add(Face f, List<int> Edges)
        {
            try
            {
                // The face's index is its list position, which edgeFaces and vertexFaces record.
                // If a later step throws, the face stays in the list.
                m_Faces.Add(f);
                int index = m_Faces.Count - 1;
                m_Faces[index].SetEdges(Edges);
                foreach (int edge in Edges)
                {
                    if (!edgeFaces.ContainsKey(edge))
                        edgeFaces.Add(edge, new List<int>(new int[] { index }));

                    else if (!edgeFaces[edge].Contains(index))
                        edgeFaces[edge].Add(index);
                }
                
                //Add this face to the list of faces that each vertex is a part of.
                foreach(var item in f.Vertices)
                {
                    
                    if (!m_Vertices.vertexFaces.ContainsKey(item))
                    {
                        m_Vertices.vertexFaces.Add(item, new List<int>(new[] { index }));
                    }
                    else if (!m_Vertices.vertexFaces[item].Contains(index))
                    {
                        m_Vertices.vertexFaces[item].Add(index);
                    }

                }
            }

            catch (Exception e)
            {
                // The rethrown Exception carries only the message; the original exception type and
                // stack trace are not kept.
                throw new Exception("In 'Faces.cs' -> \'AddFace\' method: " + e.Message.ToString());
            }

        }


        /// <summary>
        /// To create a face by giving the vertex indexes
        /// </summary>
        /// <param name="Vertices">vertex indexes</param>
        /// <returns>the id of added face</returns>
        internal int AddFace(List<int> Vertices)
        {
            try
            {
                List<int> edgeRetList = new List<int>();
                for (int i = 0; i < Vertices.Count; i++)
                {
                    int resVal;
                    // The last vertex closes the loop back to the first. Example: [0, 1, 2] yields
                    // edges (0,1), (1,2) and (2,0).
                    if (i == Vertices.Count - 1)
                        resVal = m_Edges.Add(Vertices[i], Vertices[0]);
                    
                    else
                        resVal = m_Edges.Add(Vertices[i], Vertices[i + 1]);

                    // Invalid pairs, such as two equal consecutive vertices, are skipped, so a
                    // face can end up with fewer edges than vertices.
                    if (resVal != -1)
                        edgeRetList.Add(resVal);
                }

                // The edges are already stored at this point, even if building or adding the face
                // throws.
                Face f1 = new Face(Vertices, ref m_Vertices);

                Add(f1, edgeRetList);

                return m_Faces.Count - 1;
            }
            catch (Exception e)
            {

                throw new Exception("In 'Faces.cs' -> \'GetFaceFromVertexIndices\' method: " + e.Message.ToString());
            }
        }




        /// <summary>
        /// Calculates normals of all the faces
        /// </summary>
        public void ComputeNormals()
        {
            for (int i = 0; i < m_Faces.Count; i++)
            {
                m_Faces[i].ComputeNormal();
            }
        }





        /// <summary>
        /// Querries the indices of all the faces connected to a specific edge
        /// </summary>
        /// <param name="edg">Edge index </param>
        /// <returns>List of indices of the connected faces</returns>
        public List<int> GetEdgeConnectedFaces(int edg)
        {
            if (!edgeFaces.ContainsKey(edg)) return null;
            // Returns a copy, so callers may change it freely. An edge that no face uses gives
            // null.
            return new List<int>(edgeFaces[edg]);
        }


        /// <summary>
        /// This method gets a list of the items connected to the current faceIndex,
        /// </summary>
        /// <param name="face">the face index which searches other faces connected to this face</param>
        /// <returns>the indexes of the faces connected to the current faceIndex, 'form list of those indexes'</returns>
        public List<int> GetConnectedFaces(int face)
        {
            var connectedFaces = new List<int>();
            foreach (var edge in m_Faces[face].GetEdges())
            {
                // Every edge of a face added through Add has an entry here. A face sharing two
                // edges with this one is listed twice.
                foreach (var item in GetEdgeConnectedFaces(edge))
                {
                    if (item != face)
                        connectedFaces.Add(item);
                }
            }
            return connectedFaces;
        }

        /// <summary>
        /// This method removes a face from the list of faces based on its index.
        /// </summary>
        /// <param name="index"></param>
        public void DeleteFace(int index)
        {
            // The faces above index each move down one, so edgeFaces and vertexFaces drop the
            // removed index and shift the higher ones down to match.
            m_Faces.RemoveAt(index);
            foreach (var list in edgeFaces.Values)
                ShiftFaceIndices(list, index);
            foreach (var list in m_Vertices.vertexFaces.Values)
                ShiftFaceIndices(list, index);
        }

        private static void ShiftFaceIndices(List<int> list, int index)
        {
            list.RemoveAll(f => f == index);
            for (var i = 0; i < list.Count; i++)
                if (list[i] > index) list[i]--;
        }


        /// <summary>
        /// Gets the midpoint of the faces, based on their centers
        /// </summary>
        /// <param name="faceList">list of the face indices</param>
        /// <returns>the midpoint</returns>
        internal Point3d ComputeFacesCentroid(List<int> faceList)
        {
            var out1 = new Point3d();
            foreach (var item in faceList)
            {
                out1 += m_Faces[item].Center;
            }

            // An empty list divides by zero and yields non-finite coordinates. Each face counts
            // equally. Example: centres (0,0,0) and (2,0,0) give (1,0,0).
            out1 /= faceList.Count;

            return out1;
        }


        /// <summary>
        /// Replaces a vertex in all faces and the edges of those faces with their mapped values from the dictionary
        /// </summary>
        /// <param name="replDict"></param>
        internal void ReplaceVertexInFaces(Dictionary<int, int> replDict, int keyVal, int valReplaced)
        {
            // replDict maps old edge index to new edge index; valReplaced is the vertex index
            // swapped for keyVal.
            var k = valReplaced;
            for (var i = 0; i < m_Faces.Count; i++)
            {
                var fEds = m_Faces[i].GetEdges();
                var fVerts = m_Faces[i].Vertices;
                // Only the first occurrence of valReplaced in each face is replaced.
                var rTmp = fVerts.FindIndex(mem => mem == k);
                if (rTmp != -1)
                {
                    fVerts[rTmp] = keyVal;
                    var keys = replDict.Keys.ToList();
                    var newEdgs = new List<int>();
                    foreach (var edg in fEds)
                    {
                        if (keys.Contains(edg))
                        {
                            newEdgs.Add(replDict[edg]);
                            // Moves the old edge's faces onto the new edge without duplicates, so
                            // edgeFaces must hold the old edge. The first face reaching a mapped
                            // edge moves all its faces, and later faces find that list already
                            // empty.
                            if (!edgeFaces.ContainsKey(replDict[edg]))
                            {
                                edgeFaces.Add(replDict[edg], new List<int>(edgeFaces[edg]));
                            }
                            else
                            {
                                foreach (var item in edgeFaces[edg])
                                {
                                    if (!edgeFaces[replDict[edg]].Contains(item))
                                    {
                                        edgeFaces[replDict[edg]].Add(item);
                                    }
                                }
                            }

                            // The key stays with an empty list, so GetBoundaryEdges does not count
                            // it.
                            edgeFaces[edg].Clear();
                        }
                        else newEdgs.Add(edg);
                    }


                    m_Faces[i].SetEdges(newEdgs);
                }
            }
        }

        /// <summary>
        /// Queries all the edges that belong to one and only one face
        /// </summary>
        /// <returns>A list of the indices of the edges that border exactly one face</returns>
        internal List<int> GetBoundaryEdges()
        {
            var out1 = new List<int>();
            for (var i = 0; i < m_Edges.Count; i++)
            {
                try
                {
                    // An edge with no entry throws KeyNotFoundException, which is swallowed below.
                    // Such edges are skipped, like edges with zero or several faces.
                    if (edgeFaces[i].Count == 1)
                    {
                        out1.Add(i);
                    }
                }
                catch
                {
                }
            }

            return out1;
        }

    }
}
