using ClayKernel.Geometry;

namespace Clay4Rhino.DocObjects
{
    /// <summary>
    /// A class that draws edges for Clay4Rhino for a smoothed clay.
    /// The edges drawer is smoothed too.
    /// </summary>
    public class SmoothEdgesDrawer : EdgesDrawer
    {
        private Clay _primitive;

        /// <summary>
        /// The constructor of the SmoothEdgesDrawer
        /// </summary>
        /// <param name="smooth">The smoothed clay from which it will draw edges graphically</param>
        /// <param name="primitive">The control cage of the smoothed clay</param>
        /// <param name="smoothIndex">The number of subdivisions level</param>
        public SmoothEdgesDrawer(Clay smooth, Clay primitive, int smoothIndex)
           : base(smooth)
        {
            _primitive = primitive;

            // Shifting by smoothIndex multiplies by 2 for each level, so 12 cage edges at
            // smoothIndex 2 give 48. This overrides the base count before any draw.
            _edgesNumber = primitive.Edges.Length << smoothIndex;
        }

        internal override bool IsFeatureEdge(int edgeIndex)
        {
            // Reads the flag from the parent cage edge. Parent must be a valid index into the
            // cage's edges.
            return _primitive.Edges[_clay.Edges[edgeIndex].Parent].IsFeatureEdge;
        }
    }
}
