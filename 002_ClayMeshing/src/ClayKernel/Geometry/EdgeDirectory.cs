using System;
using System.Collections.Generic;

namespace ClayKernel.Geometry
{
    /// <summary>
    /// Finds an edge's index from its two vertices.
    /// </summary>
    internal class EdgeDirectory
    {
        /// <summary>
        /// The two vertices of an edge, smaller first, so both directions give the same key.
        /// </summary>
        internal struct EdgeKey : IEquatable<EdgeKey>
        {
            internal EdgeKey(int i, int j)
            {
                Key = Edge.SortIndices(i, j);
            }

            internal Tuple<int, int> Key { get; }

            internal int GetFirst()
            {
                return Key.Item1;
            }

            internal int GetSecond()
            {
                return Key.Item2;
            }

            public bool Equals(EdgeKey other)
            {
                return Key.Equals(other.Key);
            }

            public override bool Equals(object obj)
            {
                return obj is EdgeKey && Equals((EdgeKey) obj);
            }

            public override int GetHashCode()
            {
                return Key.GetHashCode();
            }
        }

        internal Dictionary<EdgeKey, int> Directory { get; }

        internal EdgeDirectory()
        {
            Directory = new Dictionary<EdgeKey, int>();
        }

        /// <summary>
        /// Starts with every edge of the clay.
        /// </summary>
        internal EdgeDirectory(Clay clay) : this()
        {
            for (int i = 0; i < clay.Edges.Length; i++)
            {
                Directory[new EdgeKey(clay.Edges[i].I, clay.Edges[i].J)] = i;
            }
        }

        internal bool ContainsEdge(int i, int j, out int edgeIndex)
        {
            return Directory.TryGetValue(new EdgeKey(i, j), out edgeIndex);
        }
    }
}
