/*
 * Rhino command that switches the shared sculpt scene to the smooth operation, along with static
 * hotkey hooks that the HotKeysDefinition attribute names as strings. Because the binding is by
 * name, Hotkey, HotkeyIcon and HotkeyTitle must keep their names unless the attribute changes with
 * them. The hotkey runs the dashed English command name on Rhino's command line, so it goes
 * through RunCommand.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Rhino;
using Rhino.Commands;

using Clayoo.Kernel.Sculpt;
using Clayoo.Commandos.Options;

using LocalizationGlobal;

using HotKeysDefinition;

namespace Clayoo.Commandos.Sculpt
{
  [HotKeysDefinition.HotKeysDefinition("19F24024-2726-40AE-8620-D287D3E1F222", DefaultModes.Clay, UiCategory.ClaySculpt, 6, typeof(ClaySculptSmooth), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.S)]
  [System.Runtime.InteropServices.GuidAttribute("28496b17-9bb1-4421-82c5-0648243600fd")]
  public class ClaySculptSmooth : Command
  {
#pragma warning disable 1591
    static ClaySculptSmooth s_command;
#pragma warning restore 1591

    public ClaySculptSmooth()
    {
      // The static Instance property returns this field, which stays null until Rhino builds the
      // command.
      s_command = this;
    }

    ///<summary>Gets the only instance of toolbar command object.</summary>
    public static ClaySculptSmooth Instance { get { return s_command; } }

    public override string EnglishName
    {
      get { return LocalizationGlobal.Localization.Common._ClaySculptSmooth; }
    }

    public override string LocalName
    {
      get { return LocalizationGlobal.Localization.Localize._ClaySculptSmooth; }
    }

    public static void Hotkey()
    {
      // The dash asks Rhino for the command-line form, and the English name keeps the script
      // independent of the UI language.
      Clay4Rhino.App.RunScriptHelper.Run("-" + LocalizationGlobal.Localization.Common._ClaySculptSmooth, true, "");
    }

    public static string HotkeyTitle(Guid guid)
    {
      return LocalizationGlobal.Localization.Localize.cSculptSmooth;
    }

    public static Bitmap HotkeyIcon(Guid guid)
    {
      return ImageResources.Smooth;
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // If the scene does not accept smooth, the command returns Result.Failure.
      if (!ClayooPlugIn.ThePlugIn.SculptScene.SetOperation(OperationTypes.Smooth))
      {
        return Result.Failure;
      }
      return Result.Success;
    }
  }
}
