// Stand-in for RhinoCommon (Rhino's SDK, not served): the application; its command line is standard output.
using System;

namespace Rhino
{
  public static class RhinoApp
  {
    public static void WriteLine(string message) => Console.WriteLine(message);
  }
}
