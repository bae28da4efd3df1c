// Stand-in for the maker's Accounting library (not in the first commit): the Grasshopper components
// import the namespace and call nothing in it, so it holds only this internal marker, which makes
// the namespace exist.
namespace Accounting
{
  internal static class Namespace
  {
  }
}
