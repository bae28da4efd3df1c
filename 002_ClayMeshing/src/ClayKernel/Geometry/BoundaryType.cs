namespace ClayKernel.Geometry
{
    /// <summary>
    /// Parent values of faces: an internal face is its own root.
    /// </summary>
    internal static class BoundaryType
    {
        internal const int Internal = -1;
    }
}
