using System;

using Rhino;

namespace Clay4Rhino.App
{
  /// <summary>
  /// Helper to run scripts easily.
  /// </summary>
  public static class RunScriptHelper
  {
    /// <summary>
    /// The run script is calling the Rhino's run script method
    /// </summary>
    /// <param name="script">the script to run</param>
    /// <param name="echo">does the echo need to be saved in the console</param>
    /// <param name="scriptRepeat">the scripting api to allow of the repetition of the script called</param>
    public static void Run(String script, bool echo, String scriptRepeat = "")
    {
      // A null or empty repeat text uses the overload without one.
      if (String.IsNullOrEmpty(scriptRepeat))
      {
        // The script runs on the UI thread, so Run can be called from any thread.
        RhinoApp.InvokeOnUiThread(new Action(() => RhinoApp.RunScript(script, echo)));
        return;
      }

      RhinoApp.InvokeOnUiThread(new Action(() => RhinoApp.RunScript(script, scriptRepeat, echo)));
    }
  }
}
