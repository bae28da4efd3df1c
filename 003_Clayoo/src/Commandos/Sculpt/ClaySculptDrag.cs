/*
 * Rhino command that sets the shared sculpt scene to the drag operation, with static hotkey hooks
 * that the HotKeysDefinition attribute locates by name. Because those names are strings in the
 * attribute, renaming Hotkey, HotkeyIcon or HotkeyTitle breaks the hotkey binding. The hotkey
 * routes through Rhino's command line using the dashed English name, so it ends in RunCommand.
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
  [System.Runtime.InteropServices.GuidAttribute("647f3a2f-32a4-4541-89c7-8140768fe3d9")]
  [HotKeysDefinition.HotKeysDefinition("F5B57FD1-4AEA-4D6F-A50C-24F765938B0C", DefaultModes.Clay, UiCategory.ClaySculpt, 8, typeof(ClaySculptDrag), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.D)]
  public class ClaySculptDrag : Command
  {
#pragma warning disable 1591
    static ClaySculptDrag s_command;
#pragma warning restore 1591

    public ClaySculptDrag()
    {
      // Instance reads this static field, so it is null until Rhino constructs the command.
      s_command = this;
    }

    ///<summary>Gets the only instance of toolbar command object.</summary>
    public static ClaySculptDrag Instance { get { return s_command; } }

    public override string EnglishName
    {
      get { return LocalizationGlobal.Localization.Common._ClaySculptDrag; }
    }

    public override string LocalName
    {
      get { return LocalizationGlobal.Localization.Localize._ClaySculptDrag; }
    }

    public static void Hotkey()
    {
      // The dash selects the command-line form, and the English name works under any UI language.
      Clay4Rhino.App.RunScriptHelper.Run("-" + LocalizationGlobal.Localization.Common._ClaySculptDrag, true, "");
    }

    public static string HotkeyTitle(Guid guid)
    {
      return LocalizationGlobal.Localization.Localize.cSculptDrag;
    }

    public static Bitmap HotkeyIcon(Guid guid)
    {
      return ImageResources.Drag;
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // If SetOperation returns false, the command reports Result.Failure.
      if (!ClayooPlugIn.ThePlugIn.SculptScene.SetOperation(OperationTypes.Drag))
      {
        return Result.Failure;
      }
      return Result.Success;
    }
  }
}
