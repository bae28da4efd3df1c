// Stand-in for the maker's IXVANOR library (not in the first commit): the maker's desktop
// application, a Windows program, which is not installed here.
namespace IXVANOR.GemvisionApp
{
  public static class GemvisionAppUtils
  {
    /// <summary>False: the application is not installed on this machine.</summary>
    public static bool IsInstalled(out string path)
    {
      path = null;
      return false;
    }

    /// <summary>Plain: would start the application.</summary>
    public static void LaunchApp(string arguments) { }
  }
}
