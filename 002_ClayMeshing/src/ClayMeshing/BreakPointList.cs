using System;
using System.Collections.Generic;
using System.Linq;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using Rhino.Geometry;

namespace ClayMeshing
{
    /// <summary>
    /// Low level feature list for querying vert/edge neightbour symmetry
    /// </summary>
    internal class BreakPointList : List<BreakPoint>
    {
        internal BreakPointList(IEnumerable<BreakPoint> collection) : base(collection) { }
        internal BreakPointList() { }

        /// <summary>
        /// Generates the break points mapped onto the symmetric vertices and edges
        /// </summary>
        internal BreakPointList BuildBreakPoints(Clay clay, SymmetryInfoV2 symmetryInfo)
        {
            var edgePoints = new Dictionary<int, Tuple<int, Point3d>>();
            var vertexMarks = new Dictionary<int, int>();

            ForEach(neig =>
            {
                // A vertex index seen twice keeps a single entry, while edges are guarded with
                // ContainsKey.
                if (neig.IsVertex1)
                    vertexMarks[neig.VertexIndex1] = -1;
                else if (!edgePoints.ContainsKey(neig.EdgeIndex1))
                    edgePoints.Add(neig.EdgeIndex1, new Tuple<int, Point3d>(-1, neig.PBreak1));

                if (neig.IsVertex2)
                    vertexMarks[neig.VertexIndex2] = -1;
                else if (!edgePoints.ContainsKey(neig.EdgeIndex2))
                    edgePoints.Add(neig.EdgeIndex2, new Tuple<int, Point3d>(-1, neig.PBreak2));
            });

            // Only the indices that break points actually use are passed, with the full counts for
            // sizing.
            var groupOneLine = SymmetrySelector.BuildVertexSymmetryMap(vertexMarks.Keys.ToList(), clay.Vertices.Length, symmetryInfo);
            var groupThreeDots = SymmetrySelector.BuildEdgeSymmetryMap(edgePoints.Keys.ToList(), clay.Edges.Length, symmetryInfo);

            // Either lookup is null when its map builder returns null; later lookups then fail.
            var vertexLinks = groupOneLine?.BuildMemberLookup();
            var edgeLinks = groupThreeDots?.BuildMemberLookup();

            var seenPairs = new Dictionary<BreakPoint.BreakKind, HashSet<Tuple<int, int>>>();
            var result = new BreakPointList();

            // Indexed by the region value stored in Item1 of the edge lookup.
            var degreeOfSimilarity = symmetryInfo.GetMirrorTransforms(false);

            // Must run before the second pass: it rewrites each edge entry from (-1, point) to
            // (mapped edge, mapped point), which TryAddCandidate reads.
            this.MapCurveTplArr(clay, edgePoints, edgeLinks, degreeOfSimilarity);

            ForEach(neig =>
            {
                BreakPoint candidate;
                if (neig.TryAddCandidate(ref seenPairs, vertexLinks, edgePoints, clay, out candidate))
                    result.Add(candidate);
            });

            return result;
        }

        /// <summary>
        /// Maps each edge break point onto its symmetric edge, transforming the point where the edge lies in another symmetry region.
        /// </summary>
        /// <param name="clay"></param>
        /// <param name="oneArrayPointArray"></param>
        /// <param name="groupThreeDots"></param>
        /// <param name="degreeOfSimilarity"></param>
        private void MapCurveTplArr(Clay clay, Dictionary<int, Tuple<int, Point3d>> oneArrayPointArray, Dictionary<int, Tuple<int, int>> groupThreeDots, Transform[] degreeOfSimilarity)
        {
            // Keys are copied to a list because the loop assigns entries of the same dictionary.
            foreach (var item in oneArrayPointArray.Keys.ToList())
            {
                // Copies the point so that Transform does not change the stored tuple value.
                Point3d mappedPoint = new Point3d(oneArrayPointArray[item].Item2);
                int newIndex = item;

                // Region 0 keeps its own edge index and point; any other region takes the mapped
                // edge and the point moved by that region's transform.
                if (groupThreeDots[item].Item1 != 0)
                {
                    newIndex = groupThreeDots[item].Item2;

                    mappedPoint.Transform(degreeOfSimilarity[groupThreeDots[item].Item1]);
                }

                oneArrayPointArray[item] = new Tuple<int, Point3d>(newIndex, mappedPoint);
            }
        }
    }
}
