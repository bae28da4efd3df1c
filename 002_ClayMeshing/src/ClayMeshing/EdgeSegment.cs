namespace ClayMeshing
{
    /// <summary>
    /// An edge's start reference paired with the location of its second vertex.
    /// </summary>
    internal sealed class EdgeSegment<TStart, TPoint>
    {
        private readonly TStart start;
        internal readonly TPoint j;

        internal EdgeSegment(TStart start, TPoint j)
        {
            this.start = start;
            this.j = j;
        }

        internal TStart e()
        {
            return start;
        }
    }
}
