/*
 * Three add-face modes, numbered from zero in order: Point, FromEdge, Chain.
 */
namespace Clay4Rhino.Commands.Creation.AddFace;

public enum AddFaceMode
{
    Point,
    FromEdge,
    Chain
}
