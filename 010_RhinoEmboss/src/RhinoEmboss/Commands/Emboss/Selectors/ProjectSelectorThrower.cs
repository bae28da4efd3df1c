using System.Collections.Generic;
using Rhino;
using Rhino.DocObjects;

namespace RhinoEmboss.Commands.Emboss.Selectors
{
  /// <summary>Opens the project selector, one at a time.</summary>
  public static class ProjectSelectorThrower
  {
    /// <summary>True while a selector is open.</summary>
    public static bool IsOpen { get; private set; }

    /// <summary>
    /// Lets the user pick one of the projects or a new one. okPressed tells whether a choice was
    /// made; the result is the chosen project's object, or null for a new project.
    /// </summary>
    public static RhinoObject OpenSelector(List<RhinoObject> projects, out bool okPressed)
    {
      IsOpen = true;
      try
      {
        using (SelectorProjectDlg dialog = new SelectorProjectDlg(projects))
        {
          dialog.ShowDialog(RhinoApp.MainWindow());
          okPressed = dialog.ExecuteRhinoEmboss;
          return okPressed ? dialog.SelectedRhinohObject : null;
        }
      }
      finally
      {
        IsOpen = false;
      }
    }
  }
}
