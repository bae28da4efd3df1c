/*
 * Records a break across a clay as two ends, each on a vertex or on an edge with its break point,
 * and derives the break's kind from which ends are set. TryAddCandidate, called by
 * BreakPointList.BuildBreakPoints, turns a break into its symmetric counterpart. It uses vertex
 * and edge lookups prepared there and rejects pairs already recorded in a dictionary shared across
 * the whole list. Unset fields hold -1 or Point3d.Unset, and Kind reads those values.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using ClayKernel.Geometry;

namespace ClayMeshing
{
    /// <summary>
    /// A pair of break points on a clay; each end lies either on a vertex or on an edge.
    /// </summary>
    internal class BreakPoint
    {
        internal Clay Clay { get; set; }

        internal bool IsVertex1 { get; set; }

        internal bool IsVertex2 { get; set; }

        internal int VertexIndex1 { get; set; }

        internal int VertexIndex2 { get; set; }

        internal Point3d PBreak1 { get; set; }

        internal Point3d PBreak2 { get; set; }

        internal int EdgeIndex1 { get; set; }

        internal int EdgeIndex2 { get; set; }

        /// <summary>
        /// Both vertex flags give Vertex. Otherwise a vertex end leaves its edge index at -1, so
        /// one vertex end and one edge end gives Partial. Only two non-negative edge indices give
        /// Edge.
        /// </summary>
        internal BreakKind Kind
        {
            get
            {
                if (IsVertex1 && IsVertex2)
                    return BreakKind.Vertex;
                else
                {
                    if (EdgeIndex1 < 0 || EdgeIndex2 < 0)
                        return BreakKind.Partial;
                    else
                        return BreakKind.Edge;
                }
            }
        }

        internal BreakPoint()
        {
            this.Clay = null;
            this.IsVertex1 = this.IsVertex2 = false;
            this.VertexIndex1 = this.VertexIndex2 = -1;
            this.PBreak1 = this.PBreak2 = Point3d.Unset;
            this.EdgeIndex1 = this.EdgeIndex2 = -1;
        }

        /// <summary>
        /// Copies every field; the Clay reference is shared with the source, not duplicated.
        /// </summary>
        internal BreakPoint(BreakPoint other)
        {
            this.Clay = other.Clay;
            this.IsVertex1 = other.IsVertex1;
            this.IsVertex2 = other.IsVertex2;
            this.VertexIndex1 = other.VertexIndex1;
            this.VertexIndex2 = other.VertexIndex2;
            this.PBreak1 = other.PBreak1;
            this.PBreak2 = other.PBreak2;
            this.EdgeIndex1 = other.EdgeIndex1;
            this.EdgeIndex2 = other.EdgeIndex2;
        }

        private static BreakPoint emptyNeighbor = new BreakPoint() { Clay = null, IsVertex1 = false, IsVertex2 = false, VertexIndex1 = -1, VertexIndex2 = -1, PBreak1 = Point3d.Unset, PBreak2 = Point3d.Unset, EdgeIndex1 = -1, EdgeIndex2 = -1 };

        /// <summary>
        /// Returns a new instance built from the blank template, so it holds the unset values, not
        /// this instance's fields.
        /// </summary>
        internal BreakPoint Copy
        {
            get {
                return new BreakPoint(emptyNeighbor);
            }
        }

        /// <summary>
        /// Builds the break point mapped onto its symmetric vertices and edges | false if the mapped pair was already seen
        /// </summary>
        /// <param name="crossedNeighbor"></param>
        /// <param name="currentTypeArray"></param>
        /// <param name="edgeArray1d"></param>
        /// <param name="isUsed"></param>
        /// <param name="newNeighbor"></param>
        /// <returns></returns>
        internal bool TryAddCandidate(ref Dictionary<BreakKind, HashSet<Tuple<int, int>>> crossedNeighbor, Dictionary<int, Tuple<int, int>> currentTypeArray, Dictionary<int, Tuple<int, Point3d>> edgeArray1d, Clay isUsed, out BreakPoint newNeighbor)
        {
            // The kind is read once, because the rest of the method and the raw-index lookup both
            // branch on it.
            BreakKind thisType = Kind;
            if (!crossedNeighbor.ContainsKey(thisType))
                crossedNeighbor.Add(thisType, new HashSet<Tuple<int, int>>());

            newNeighbor = null;
            int u0, u1;
            var tU = GetRawIndexFunction(currentTypeArray, edgeArray1d, thisType, out u0, out u1);

            // Duplicates are found per kind. Vertex and Edge pairs are stored larger index first,
            // so the ends (3,5) and (5,3) both become (5,3) and the second is rejected.
            if (crossedNeighbor[thisType].Contains(tU))
                return false;

            crossedNeighbor[thisType].Add(tU);

            // The result starts as a copy of this break with Clay replaced by the given clay. Only
            // the indices and points for its kind are rewritten below.
            newNeighbor = new BreakPoint(this) { Clay = isUsed };

            // For a vertex break only the indices change; the break points are kept as copied.
            if (thisType == BreakKind.Vertex)
            {
                newNeighbor.VertexIndex1 = u0;
                newNeighbor.VertexIndex2 = u1;
                return true;
            }
            else if (thisType == BreakKind.Edge)
            {
                // Both ends map to the same symmetric edge, so the candidate is rejected. Its pair
                // has already been added to the seen set above.
                if (edgeArray1d[this.EdgeIndex1].Item1 == edgeArray1d[this.EdgeIndex2].Item1)
                    return false;

                // The point comes from the edge table, which BreakPointList.MapCurveTplArr has
                // already transformed into the symmetric region where needed.
                newNeighbor.PBreak1 = edgeArray1d[this.EdgeIndex1].Item2;
                newNeighbor.EdgeIndex1 = u0;

                newNeighbor.PBreak2 = edgeArray1d[this.EdgeIndex2].Item2;
                newNeighbor.EdgeIndex2 = u1;
            }
            else
            {
                // In a partial break u0 is always the vertex end and u1 the edge end, so each is
                // written back to whichever slot this break uses.
                if (IsVertex1)
                    newNeighbor.VertexIndex1 = u0;
                else
                    newNeighbor.VertexIndex2 = u0;

                if (EdgeIndex1 > -1)
                {
                    newNeighbor.PBreak1 = edgeArray1d[this.EdgeIndex1].Item2;
                    newNeighbor.EdgeIndex1 = u1;
                }
                else
                {
                    newNeighbor.PBreak2 = edgeArray1d[this.EdgeIndex2].Item2;
                    newNeighbor.EdgeIndex2 = u1;
                }
            }

            return true;
        }

        /// <summary>
        /// Discovers the raw indices
        /// </summary>
        /// <param name="currentTypeArray"></param>
        /// <param name="edgeArray1d"></param>
        /// <param name="thisType"></param>
        /// <param name="u0"></param>
        /// <param name="u1"></param>
        /// <returns></returns>
        private Tuple<int, int> GetRawIndexFunction(Dictionary<int, Tuple<int, int>> currentTypeArray, Dictionary<int, Tuple<int, Point3d>> edgeArray1d, BreakKind thisType, out int u0, out int u1)
        {
            // Dictionary indexers are used throughout, so an index absent from either lookup
            // throws KeyNotFoundException.
            switch (thisType)
            {
                case BreakKind.Vertex:
                    {
                        // Item2 of the vertex lookup is the mapped vertex index.
                        u0 = currentTypeArray[this.VertexIndex1].Item2;
                        u1 = currentTypeArray[this.VertexIndex2].Item2;
                        break;
                    }

                case BreakKind.Edge:
                    {
                        // After MapCurveTplArr, Item1 of each edge entry holds the mapped edge
                        // index.
                        u0 = edgeArray1d[this.EdgeIndex1].Item1;
                        u1 = edgeArray1d[this.EdgeIndex2].Item1;

                        break;
                    }

                default:
                    {
                        // A partial pair is returned unordered as (vertex, edge), since its two
                        // ends index different kinds of element.
                        u0 = this.IsVertex1 ? currentTypeArray[this.VertexIndex1].Item2 : currentTypeArray[this.VertexIndex2].Item2;
                        u1 = this.EdgeIndex1 > -1 ? edgeArray1d[this.EdgeIndex1].Item1 : edgeArray1d[this.EdgeIndex2].Item1;
                        return new Tuple<int, int>(u0, u1);
                    }
            }

            // Orders the pair largest first, for example u0=2 and u1=7 give (7,2).
            return new Tuple<int, int>(Math.Max(u0, u1), Math.Min(u0, u1));
        }

        internal enum BreakKind
        {
            Edge = 0,
            Vertex = 1,
            Partial = 2
        }
    }
}
