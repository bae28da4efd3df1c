// Stand-in for RhinoCommon (Rhino's SDK, not served): names of command-line options.
namespace Rhino.UI
{
  /// <summary>A pair of a command-line name in English and its local translation.</summary>
  public class LocalizeStringPair
  {
    public LocalizeStringPair(string english, string local) { English = english; Local = local; }
    public string English { get; }
    public string Local { get; }
  }
}
