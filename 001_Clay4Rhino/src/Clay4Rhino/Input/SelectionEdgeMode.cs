/*
 * Four edge selection modes, numbered from zero: Free, SnappingToVertex, NoSnappingToVertex,
 * Vertex.
 */
namespace Clay4Rhino.Input
{
    public enum SelectionEdgeMode
    {
        Free,
        SnappingToVertex,
        NoSnappingToVertex,
        Vertex
    }
}
