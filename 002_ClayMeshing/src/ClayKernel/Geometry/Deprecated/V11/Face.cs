using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;


namespace ClayKernel.Geometry.Deprecated.V11
{
    [System.Obsolete("This class is from the old Clayoo 1.1")]
    
    [System.Serializable]
    public class Face
    {
        public List<int> MVertex;

        public List<int> MEdges;

        private readonly Vertexs _mVertexs;
        
        private Vector3d _mNormal;

        #region Constructors
        /// <summary>
        /// Initialization of face class
        /// </summary>
        /// <param name="vertex">input vertices</param>
        /// <param name="vertices">vertices property to be initialized</param>
        public Face(IEnumerable<int> vertex, ref Vertexs vertices)
        {
            _mNormal = new Vector3d();
            _mVertexs = vertices;
            MVertex = new List<int>(vertex);
            MEdges = new List<int>();
        }

        public Face(Face other)
        {
            _mNormal = other._mNormal;
            _mVertexs = new Vertexs(other._mVertexs);
            MVertex = new List<int>(other.MVertex);
            MEdges = new List<int>(other.MEdges);
        }

        #endregion

        #region properties
        
        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<int> Vertices => MVertex;

        public int Count => MVertex.Count();
        
        /// <summary>
        /// Get the normal of this Face
        /// </summary>
        public Vector3d Normal => _mNormal;

        /// <summary>
        /// Get center of this face
        /// </summary>
        public Point3d Center => ComputeCenter();

        /// <summary>
        /// Get all points of this face
        /// </summary>
        public List<Point3d> Points => MVertex.Select(vertexIndex => _mVertexs[vertexIndex].MPoint).ToList();

        public bool MIsQuad => MVertex.Count == 4;

        #endregion
        #region Methods

        /// <summary>
        /// Compute the normal of a face based on first 3 points
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static Vector3d ComputeNormal(List<Point3d> points)
        {
            // Only the first three points are used, so for a non-planar polygon this is the normal
            // of triangle 0-1-2. The direction follows the point order by the right-hand rule.
            var firstPt = points[0];
            var secondPt = points[1];
            var thirdPt = points[2];
            var firstVector = new Vector3d(secondPt - firstPt);
            var secondVector = new Vector3d(thirdPt - firstPt);
            var normalVec = Vector3d.CrossProduct(firstVector, secondVector);
            // Unitize works in place on normalVec, so the returned vector has unit length when the
            // three points are not collinear.
            normalVec.Unitize();
            return normalVec;
        }

        public void ComputeNormal()
        {
            var firstPt = _mVertexs[MVertex[0]].MPoint;
            var secondPt = _mVertexs[MVertex[1]].MPoint;
            var thirdPt = _mVertexs[MVertex[2]].MPoint;
            var firstVector = new Vector3d(secondPt - firstPt);
            var secondVector = new Vector3d(thirdPt - firstPt);
            // The result is stored in Normal and is not updated again until this method runs.
            _mNormal = Vector3d.CrossProduct(firstVector, secondVector);
            _mNormal.Unitize();
        }

        /// <summary>
        ///  Flip the vertex order of this face
        /// </summary>
        public void Flip()
        {
            // Reversing the order reverses the normal from ComputeNormal. The stored Normal keeps
            // its old value until ComputeNormal is called again.
            MVertex.Reverse();
        }

        /// <summary>
        ///  Set which edges belong to this face
        /// </summary>
        /// <param name="edges"></param>
        internal void SetEdges(IEnumerable<int> edges)
        {
            MEdges = new List<int>(edges);
        }

        internal List<int> CopyEdges()
        {
            return new List<int>(MEdges);
        }

        /// <summary>
        ///  Find the center of this face
        /// </summary>
        /// <returns></returns>
        private Point3d ComputeCenter()
        {
            // This is the plain average of the vertices. For example, (0,0,0), (2,0,0), (2,2,0)
            // and (0,2,0) give (1,1,0). A face with no vertices divides zero by zero and gives NaN
            // coordinates.
            var point = new Point3d(0, 0, 0);
            for (var i = 0; i < MVertex.Count(); i++)
                point += _mVertexs[MVertex[i]].MPoint;
            point = point / MVertex.Count();

            return point;
        }

        #endregion
    }
}
