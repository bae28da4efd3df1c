using System;
using RhinoEmboss.UI.Controls;
using Rhino;
using Rhino.Commands;
using Localization = LocalizationGlobal.Localization;
using EmbossOptions;

namespace RhinoEmboss.Commands.TextureCreator
{
  // The command to call the /Texture Creator command
  [System.Runtime.InteropServices.Guid("C973244D-E384-4417-B70F-334518299C66")]
  public sealed class TextureEditor : Command
  {
    public TextureEditor()
    {
      // Rhino only creates one instance of each command class defined in a
      // plug-in, so it is safe to store a refence in a static property.
      TheCommand = this;
    }
    
    ///<summary>The only instance of this command.</summary>
    public static TextureEditor TheCommand { get; private set; }

    /// <returns>The command name as it appears on the Rhino command line.</returns>
    public override string EnglishName
    {
      get { return Localization.Common._ClayEmbossTextureCreator; }
    }

    public override string LocalName
    {
      get { return Localization.Localize._ClayEmbossTextureCreator; }
    }



    /// <summary>
    /// Entry point and command logic for Texture Creator. Shows the control if it 
    /// is not already shown.
    /// </summary>
    /// <param name="doc">Current Rhino document. If a document isn't open, then doc == null.</param>
    /// <param name="mode">The run mode of the command.</param>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // A missing manager or an invalid license stops the command before the panel opens. The
      // manager must be a HostManager for the cast to succeed.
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
        // Only the first child decides which tool is showing. A child of any other type makes this
        // cast throw.
        cUserControl = (RhinoEmbossUserControl)cControl.Controls[0];
      }

      // When the Texture Creator control is already first, nothing is rebuilt.
      if (cUserControl == null || cUserControl.GetType() != typeof(RhinoEmboss.Commands.TextureCreator.TextureCreatorUserControl))
      {
        if (cUserControl != null)
        {
          // The previous tool's control is killed first so that it is not left running beside the
          // new one.
          cUserControl.KillControl(true);
        }
        cControl.Controls.Add(new TextureCreatorUserControl());
        
        return Result.Success;
      }
      // An already shown Texture Creator still counts as Success, so running the command twice
      // does not report an error.
      return Result.Success;
    }
  }
}
