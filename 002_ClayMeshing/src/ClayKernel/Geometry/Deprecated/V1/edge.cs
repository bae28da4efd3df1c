using System.Collections.Generic;

namespace ClayKernel.Geometry.Deprecated.V1
{
    /// <summary>
    /// Edge class that manages edges of a polyhedron
    /// </summary>
    [System.Serializable]
    [System.Obsolete("This class is from the old Clayoo 1.0")]
    public class Edge
    {
        /// <summary>
        /// Vertex indices of the two ends; Edges.Add stores the smaller one in I.
        /// </summary>
        public int I;


        public int J;

        public Edge(int i, int j)
        {
            this.I = i;
            this.J = j;
        }

        public int[] GetVerts()
        {
            return new int[] { this.I, this.J };
        }


    }

    /// <summary>
    /// Unordered vertex pair used as the edgeDirectory key. Equality and hashing come only from the
    /// nested EqualityComparer.
    /// </summary>
    [System.Serializable]
    [System.Obsolete("This class is from the old Clayoo 1.0")]
    public class edgeKey
    {
        private int minInd;
        private int maxInd;

        /// <summary>
        /// This is an overload of the edgeKey constructor method that is used to return whether or not the constructor has been passed a legitimate combination of arguments
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <param name="key">The returned boolean</param>
        /// <returns>True if the combination was sucessful. False if not</returns>
        public edgeKey(int i1, int i2, out bool key)
        {
            key = true;
            // On an invalid pair the flag is false and both indices stay 0, so such a key matches
            // any other invalid key. Callers must check the flag.
            if (i1 < 0 || i2 < 0 || i1 == i2)
            {
                key = false;
                return;
            }
            minInd = System.Math.Min(i1, i2);
            maxInd = System.Math.Max(i1, i2);

        }

        /// <summary>
        /// Resets the pair in place. A key already stored in a dictionary must not be changed this
        /// way, because its hash would change.
        /// </summary>
        public bool edgeKeyC(int i1, int i2)
        {
            if (i1 < 0 || i2 < 0 || i1 == i2)
            {
                return false;
            }
            minInd = System.Math.Min(i1, i2);
            maxInd = System.Math.Max(i1, i2);

            return true;
        }

        /// <summary>
        /// This determines whether or not a given vertex index is part of the edge in question
        /// </summary>
        /// <param name="i"></param>
        /// <returns>True if one of the vertices connecting the edge is i</returns>
        public bool ContainsVertex(int i)
        {
            if (minInd == i)
                return true;
            if (maxInd == i)
                return true;

            return false;
        }


        /// <summary>
        /// Returns the minimum index of the edge in question
        /// </summary>
        public int GetMin()
        {
            return minInd;
        }


        /// <summary>
        /// Returns the maximum index of the edge in question
        /// </summary>
        public int GetMax()
        {
            return maxInd;
        }

        [System.Serializable]
        [System.Obsolete("This class is from the old Clayoo 1.0")]
        public class EqualityComparer : IEqualityComparer<edgeKey>
        {
            public bool Equals(edgeKey x, edgeKey y)
            {
                return x.maxInd == y.maxInd && x.minInd == y.minInd;
            }

            public int GetHashCode(edgeKey x)
            {
                // Example: (2,5) and (1,6) both hash to 7. Such collisions only slow lookups,
                // since Equals still tells the keys apart.
                return x.maxInd ^ x.minInd;
            }


        }
    }
}
