/*
 * Prepares line segments for highlighting clay edges in the viewport and translates edge indices
 * between the drawn set and their parent edges. Rebuild picks the data by the current dominant
 * visualization. Basic and Smooth keep one line per clay edge and pass indices through unchanged.
 * Cage keeps only edges with a parent, in a compacted array, plus maps in both directions between
 * compacted and parent indices. DrawEdges and GetParentEdge read the mode again on each call, so
 * Rebuild must run after the mode changes for the arrays to match.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Drawing;
using ClayKernel;
using ClayKernel.Geometry;
using Rhino.Display;
using Rhino.Geometry;

namespace Gumballs
{
    internal class SymmetryEdgeSet
    {
        /// <summary>
        /// Cage mode only: maps a parent edge index to the compacted EdgeLines indices of its child
        /// edges.
        /// </summary>
        private Dictionary<int, List<int>> _edgeToTriangles;
        /// <summary>
        /// Maps a compacted EdgeLines index to the Parent of that clay edge. GetParentEdge reads it
        /// only in Cage mode.
        /// </summary>
        private int[]  _smoothFaceToInnerClayFace;

        /// <summary>
        /// Basic and Smooth hold one line per clay edge. Cage holds only parented edges, in clay
        /// edge order.
        /// </summary>
        internal Line[] EdgeLines;

        internal SymmetryEdgeSet(ClayKernel.Geometry.Clay clay)
        {
            this.Rebuild(clay);
        }

        internal void Rebuild(ClayKernel.Geometry.Clay clay)
        {
            switch (SelectionCallback.Instance.DominantVisualization)
            {
                case VisualizationMode.Basic:
                case VisualizationMode.Smooth:
                    this.ViewModeDefaultVisualizationData(clay);
                    break;
                case VisualizationMode.Cage:
                    this.ViewModeCreaseVisualizationData(clay);
                    break;
                default:
                    // Any other mode throws instead of leaving the edge data unbuilt.
                    throw new ArgumentOutOfRangeException("Settings.ViewMode", SelectionCallback.Instance.DominantVisualization, null);
            }
        }

        //Drawline
        internal void DrawEdges(DrawEventArgs e, int index, Color c, int thickness)
        {
            switch (SelectionCallback.Instance.DominantVisualization)
            {
                case VisualizationMode.Basic:
                case VisualizationMode.Smooth:
                    e.Display.DrawLine(this.EdgeLines[index], c, thickness);
                    break;
                case VisualizationMode.Cage:
                    // In Cage mode, index is a parent edge index and every child line of that
                    // parent is drawn. A parent with no children draws nothing.
                    var indices = this.GetTrianglesForSmoothEdge(index);

                    if (indices != null)
                    {
                        foreach (int target in indices)
                        {
                            e.Display.DrawLine(this.EdgeLines[target], c, thickness);
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        //Value Mapping stuff here
        internal int GetParentEdge(int smoothIndex)
        {
            switch (SelectionCallback.Instance.DominantVisualization)
            {
                case VisualizationMode.Basic:
                case VisualizationMode.Smooth:
                    return smoothIndex;
                case VisualizationMode.Cage:
                    // Example: with clay edge parents -1, 5, 5, 2, the map is [5, 5, 2], so
                    // GetParentEdge(1) returns 5.
                    return this._smoothFaceToInnerClayFace[smoothIndex];
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        //Creates Edge to Triangles and the inversed
        private void ViewModeCreaseVisualizationData(ClayKernel.Geometry.Clay clay)
        {
            this.BuildEdgeLines(clay, true);
            this.BuildEdgeToTriangles(clay);
        }

        /// <summary>
        /// Example: edge parents -1, 5, 5, 2 give {5: [0, 1], 2: [2]}, matching EdgeLines built
        /// from edges 1, 2 and 3.
        /// </summary>
        private void BuildEdgeToTriangles(ClayKernel.Geometry.Clay clay)
        {
            // The capacity is only an initial size hint, and the dictionary grows as needed.
            this._edgeToTriangles = new Dictionary<int, List<int>>(clay.Edges.Length / 4);
            int index = 0;

            foreach (Edge edge in clay.Edges)
            {
                if (edge.Parent >= 0)
                {
                    if (!this._edgeToTriangles.ContainsKey(edge.Parent))
                    {
                        this._edgeToTriangles.Add(edge.Parent, new List<int>());
                    }
                    // Children are listed in clay edge order, by their position in the
                    // compacted EdgeLines, which keeps only parented edges.
                    this._edgeToTriangles[edge.Parent].Add(index);
                    index++;
                }
            }
        }

        private void BuildEdgeLines(ClayKernel.Geometry.Clay clay, bool onlyParentedEdges = false)
        {
            // Edges are filled into scratch arrays sized for every edge and then trimmed to the
            // kept count. With parents -1, 5, 5, 2 and onlyParentedEdges set, cnt ends at 3.
            Line[] edges = new Line[clay.Edges.Length];
            int[] tempSmoothFaceToInnerClayFace = new int[clay.Edges.Length];
            int cnt = 0;

            for (int i = 0; i < clay.Edges.Length; i++)
            {
                Edge tempEdge = clay.Edges[i];
                if (!onlyParentedEdges || tempEdge.Parent >= 0)
                {
                    tempSmoothFaceToInnerClayFace[cnt] = tempEdge.Parent;
                    edges[cnt] = new Line(clay.Vertices[tempEdge.I].Location, clay.Vertices[tempEdge.J].Location);
                    cnt++;
                }
            }
            this.EdgeLines = new Line[cnt];
            this._smoothFaceToInnerClayFace = new int[cnt];
            Array.Copy(edges, this.EdgeLines, cnt);
            Array.Copy(tempSmoothFaceToInnerClayFace, this._smoothFaceToInnerClayFace, cnt);
        }

        private void ViewModeDefaultVisualizationData(ClayKernel.Geometry.Clay clay)
        {
            this.BuildEdgeLines(clay, false);
        }

        //Get indices of triangles which are part of an edge
        private IEnumerable<int> GetTrianglesForSmoothEdge(int index)
        {
            // Returns null, not an empty list, for a parent with no children; DrawEdges checks for
            // this.
            if (!this._edgeToTriangles.ContainsKey(index))
            {
                return null;
            }

            return this._edgeToTriangles[index];
        }
    }
}
