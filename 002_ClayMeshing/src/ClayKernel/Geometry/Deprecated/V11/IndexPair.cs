namespace ClayKernel.Geometry.Deprecated.V11
{
    /// <summary>
    /// An edge index paired with a face index next to it.
    /// </summary>
    [System.Obsolete("This class is from the old Clayoo 1.1")]
    internal sealed class IndexPair<TEdge, TFace>
    {
        internal readonly TEdge i;
        internal readonly TFace k;

        internal IndexPair(TEdge i, TFace k)
        {
            this.i = i;
            this.k = k;
        }
    }
}
