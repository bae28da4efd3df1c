/*
 * Makes an order-independent key for a vertex pair: the constructor stores the smaller and larger
 * index, so (i, j) and (j, i) give equal keys, and the nested comparer compares and hashes those
 * two fields for dictionary lookups.
 */
namespace ClayKernel.Geometry.Deprecated.V11
{
    [System.Serializable]
    [System.Obsolete("This class is from the old Clayoo 1.1")]
    public class EdgeKey
    {
        [System.Serializable]
        [System.Obsolete("This class is from the old Clayoo 1.1")]
        public class EqualityComparer : System.Collections.Generic.IEqualityComparer<EdgeKey>
        {
            public bool Equals(EdgeKey x, EdgeKey y)
            {
                return (x._maxInd == y._maxInd && x._minInd == y._minInd);
            }

            public int GetHashCode(EdgeKey x)
            {
                // Only the sum of the indices is hashed, so different keys with the same sum
                // collide and Equals tells them apart; (1, 3) and (0, 4) both give 4 * 5 / 2 + 1 =
                // 11.
                return (x._maxInd + x._minInd) * (x._maxInd + x._minInd + 1) / 2 + 1;
            }
        }

        #region Fields

        private readonly int _minInd;
        private readonly int _maxInd;

        #endregion

        #region Constructors

        public EdgeKey(int i1, int i2, out bool key)
        {
            key = true;
            // A negative or repeated index sets key to false and leaves both fields at zero.
            if (i1 < 0 || i2 < 0 || i1 == i2)
            {
                key = false;
                return;
            }

            _minInd = System.Math.Min(i1, i2);
            _maxInd = System.Math.Max(i1, i2);
        }

        public EdgeKey(EdgeKey other)
        {
            _minInd = other._minInd;
            _maxInd = other._maxInd;
        }

        #endregion

        #region Methods

        public bool ContainsVertex(int i)
        {
            if (_minInd == i) return true;
            if (_maxInd == i) return true;
            return false;
        }

        public int GetMin()
        {
            return _minInd;
        }

        public int GetMax()
        {
            return _maxInd;
        }

        #endregion
    }
}
