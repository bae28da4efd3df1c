// Stand-in for RhinoCommon (Rhino's SDK, not served): namespaces that the project names in using
// directives and takes nothing from; each needs a type to exist.
namespace Rhino.UI.Gumball
{
  public enum GumballMode { None = 0, Menu = 1, TranslateFree = 2, TranslateX = 3, TranslateY = 4, TranslateZ = 5 }
}

namespace Rhino.UI.Controls
{
  internal static class NamespaceMarker { }
}

namespace Rhino.Views
{
  internal static class NamespaceMarker { }
}
