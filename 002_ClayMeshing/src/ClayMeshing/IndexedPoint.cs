namespace ClayMeshing
{
    /// <summary>
    /// An edge index paired with the location of the edge's first vertex.
    /// </summary>
    internal sealed class IndexedPoint<TEdge, TPoint>
    {
        internal readonly TEdge edge;
        internal readonly TPoint i;

        internal IndexedPoint(TEdge edge, TPoint i)
        {
            this.edge = edge;
            this.i = i;
        }
    }
}
