// Stand-in for RhinoCommon (Rhino's SDK, not served): the application; its command line is standard
// output for messages and RunScript for typed lines (grammar in Input/Custom/CommandLine.cs). There is
// no main window: the host is a console program.
using System;
using System.Windows.Forms;

namespace Rhino
{
  public static class RhinoApp
  {
    private static int s_scriptDepth;

    public static void WriteLine(string message) => Console.WriteLine(message);
    public static void WriteLine(string format, object arg0) => Console.WriteLine(format, arg0);

    /// <summary>The prompt of the get that reads the command line.</summary>
    public static string CommandPrompt { get; set; } = string.Empty;

    /// <summary>Runs the typed line: each command name with the tokens its gets read. Idle follows.</summary>
    public static bool RunScript(string script, bool echo) => RunScript(script, script, echo);
    public static bool RunScript(string script, string mruDisplayString, bool echo)
    {
      s_scriptDepth++;
      try { return Input.Custom.CommandLine.Run(script, echo); }
      finally { if (--s_scriptDepth == 0) Idle?.Invoke(null, EventArgs.Empty); }
    }

    /// <summary>Raised when a typed line has run and the application waits for the next.</summary>
    public static event EventHandler Idle;

    /// <summary>The virtual-key code of a key typed in the host; the console host types none.</summary>
    public delegate void KeyboardHookEvent(int key);
    public static event KeyboardHookEvent KeyboardEvent;

    /// <summary>Runs the method at once: the console host has one thread.</summary>
    public static void InvokeOnUiThread(Delegate method, params object[] args) => method.DynamicInvoke(args);

    public static Version Version { get; } = new Version(6, 0);
    public static bool IsRunningHeadless => true;
    /// <summary>No main window: null, which dialogs take as "no owner".</summary>
    public static IWin32Window MainApplicationWindow => null;
    public static IWin32Window MainWindow() => null;
    public static void SetFocusToMainWindow() { }
    public static bool ReleaseMouseCapture() => true;
    /// <summary>The object that a loaded plug-in of that name shares; no such plug-in runs here.</summary>
    public static object GetPlugInObject(string pluginName) => null;
    public static UI.ToolbarFileCollection ToolbarFiles { get; } = new UI.ToolbarFileCollection();
  }
}
