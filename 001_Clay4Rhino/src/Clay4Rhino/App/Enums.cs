/*
 * Five mode enums whose members each carry a DescriptionAttribute, from System.ComponentModel,
 * holding a string such as "sLinear" that differs from the member name. Values are implicit and
 * count from zero in declaration order, so inserting or moving a member shifts the numbers of all
 * members after it.
 */
using System.ComponentModel;

namespace Clay4Rhino.App;

public enum BridgeMode
{
    [Description("sLinear")]
    Linear,
    [Description("sBy_Curve")]
    ByCurve,
    [Description("sTangential")]
    Tangential
}
public enum CapMode
{
    [Description("sNone")]
    None,
    [Description("sPolygonal")]
    Polygonal,
    [Description("sNgon")]
    Ngon
}
public enum ExtrudeMode
{
    [Description("sGroup")]
    Group,
    [Description("sLocal_Normals")]
    LocalNormals,
    [Description("sIndividual")]
    Individual
}
public enum FacesMode4Primitves
{
    [Description("sQuad")]
    Quad,
    [Description("sPolygonal")]
    Polygonal
}
public enum InsetMode
{
    [Description("sBy_Edge")]
    ByEdge,
    [Description("sBy_Bisector")]
    ByBisector,
    [Description("sIndividual")]
    Individual
}
