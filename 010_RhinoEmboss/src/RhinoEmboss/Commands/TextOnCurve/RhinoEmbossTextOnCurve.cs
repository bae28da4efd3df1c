using System;
using RhinoEmboss.UI.Controls;
using Rhino;
using Rhino.Commands;
using EmbossOptions;

namespace RhinoEmboss.Commands.TextOnCurve
{
  // The command to call the /TextOnCurve command
  [System.Runtime.InteropServices.Guid("6E95DBA2-5DC5-4846-86AA-631C1CDD9242")]
  public sealed class RhinoEmbossTextOnCurve : Command
  {
    public RhinoEmbossTextOnCurve()
    {
      // Rhino only creates one instance of each command class defined in a
      // plug-in, so it is safe to store a refence in a static property.
      TheCommand = this;
    }
    
    ///<summary>The only instance of this command.</summary>
    public static RhinoEmbossTextOnCurve TheCommand { get; private set; }

    /// <returns>The command name as it appears on the Rhino command line.</returns>
    public override string EnglishName
    {
      get { return LocalizationGlobal.Localization.Common._ClayEmbossTextOnCurve; }
    }

    public override string LocalName
    {
      get { return LocalizationGlobal.Localization.Localize._ClayEmbossTextOnCurve; }
    }


    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // A missing manager and an invalid license both end the command before the panel is shown.
      // The cast assumes the manager is a HostManager.
      if (((object)EmbossContext.Instance.Manager == null) || (!((HostManager)EmbossContext.Instance.Manager).IsLicenseValid()))
      {
        return Result.Failure;
      }

      EmbossContext.ShowPanel();

      // Get RhinoEmbossControl
      RhinoEmbossControl cControl = RhinoEmbossControl.GetCurrentControl();
      if (cControl == null)
      {
        return Result.Failure;
      }

      RhinoEmbossUserControl cUserControl = null;
      if (cControl.Controls.Count > 0)
      {
        // Only the first child is inspected, and the cast throws if that child is not a
        // RhinoEmbossUserControl.
        cUserControl = (RhinoEmbossUserControl)cControl.Controls[0];
      }

      // If the text-on-curve control is already first, the panel is left as is and the command
      // reports Failure.
      if (cUserControl == null || cUserControl.GetType() != typeof(RhinoEmboss.Commands.TextOnCurve.UserControlTextOnCurve))
      {
        if (cUserControl != null)
        {
          // The control of another tool is killed before the new control is added.
          cUserControl.KillControl(true);
        }
        cControl.Controls.Add(new UserControlTextOnCurve());
        return Result.Success;
      }
      return Result.Failure;
    }
  }
}
