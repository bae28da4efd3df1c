// Stand-in for the maker's IXVANOR_Librarium library (not in the first commit): RhinoEmboss imports
// the namespace and calls nothing in it, so it holds only this internal marker, which makes the
// namespace exist.
namespace IXVANOR_Librarium
{
  internal static class Namespace
  {
  }
}
