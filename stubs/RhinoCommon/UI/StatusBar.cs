// Stand-in for RhinoCommon (Rhino's SDK, not served): the host's status bar, which has nothing to
// show here.
namespace Rhino.UI
{
  public static class StatusBar
  {
    public static int ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete) => 1;
    public static int UpdateProgressMeter(int position, bool absolute) => position;
    public static void HideProgressMeter() { }
  }
}
