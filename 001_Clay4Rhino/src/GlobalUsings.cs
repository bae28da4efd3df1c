// Names the part's files use without importing them: the localization resources and the kernel's
// string table.
global using Localization = LocalizationGlobal.Localization;
global using StringTable = ClayMeshing.StringTable;
// Other names the part's files give the kernel's types.
global using ComputeResult = ClayMeshing.ClayResult;
global using EdgeDivisionParameters = ClayMeshing.BreakPoint;
global using DivisionParameterList = ClayMeshing.BreakPointList;
global using SymmetryGroupMap = ClayMeshing.SymmetryGroupMap;
global using SymmetryVertexRef = ClayMeshing.SymmetryMapping;
global using ClayFaceSetResult = ClayMeshing.IndexPair2;
global using ExtrudeRequest = ClayMeshing.OpInset;
global using ExtrudeOptions = ClayMeshing.OffsetSettings;
