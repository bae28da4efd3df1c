/*
 * Rhino command that switches the shared sculpt scene to the twist operation, with static hotkey
 * hooks that the HotKeysDefinition attribute refers to by name. Those string references mean
 * Hotkey, HotkeyIcon and HotkeyTitle cannot be renamed without editing the attribute. The hotkey
 * passes the dashed English command name to Rhino's command line, so the switch still happens
 * inside RunCommand.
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
  [HotKeysDefinition.HotKeysDefinition("A52051CC-5DC4-4026-8871-7E995DA403E5", DefaultModes.Clay, UiCategory.ClaySculpt, 7, typeof(ClaySculptTwist), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.T)]
  [System.Runtime.InteropServices.GuidAttribute("4ca725ba-f9f4-40ee-b1d1-32a989e6c642")]
  public class ClaySculptTwist : Command
  {
#pragma warning disable 1591
    static ClaySculptTwist s_command;
#pragma warning restore 1591

    public ClaySculptTwist()
    {
      // This static field is what Instance returns, and it is null until Rhino constructs the
      // command.
      s_command = this;
    }

    ///<summary>Gets the only instance of toolbar command object.</summary>
    public static ClaySculptTwist Instance { get { return s_command; } }

    public override string EnglishName
    {
      get { return LocalizationGlobal.Localization.Common._ClaySculptTwist; }
    }

    public override string LocalName
    {
      get { return LocalizationGlobal.Localization.Localize._ClaySculptTwist; }
    }

    public static void Hotkey()
    {
      // The dash selects the command-line form, and the English name keeps the script working
      // under any UI language.
      Clay4Rhino.App.RunScriptHelper.Run("-" + LocalizationGlobal.Localization.Common._ClaySculptTwist, true, "");
    }

    public static Bitmap HotkeyIcon(Guid guid)
    {
      return ImageResources.Twist;
    }

    public static string HotkeyTitle(Guid guid)
    {
      return LocalizationGlobal.Localization.Localize.cSculptTwist;
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // When SetOperation refuses twist, Rhino gets Result.Failure.
      if (!ClayooPlugIn.ThePlugIn.SculptScene.SetOperation(OperationTypes.Twist))
      {
        return Result.Failure;
      }
      return Result.Success;
    }
  }
}
