/*
 * Holds one mesh edge as two vertex indices, kept in the order given; the copy constructor copies
 * both indices, and GetVerts returns them in a new two-element array with the start vertex first.
 */
namespace ClayKernel.Geometry.Deprecated.V11
{
    [System.Obsolete("This class is from the old Clayoo 1.1")]
    
    [System.Serializable]
    public class Edge
    {
        public int StartVertex;

        public int EndVertex;

        #region Constructors

        public Edge(int i, int j)
        {
            StartVertex = i;
            EndVertex = j;
        }

        public Edge(Edge other)
        {
            StartVertex = other.StartVertex;
            EndVertex = other.EndVertex;
        }

        #endregion

        #region Methods

        public int[] GetVerts()
        {
            return new[] {StartVertex, EndVertex};
        }

        #endregion
    }
}
