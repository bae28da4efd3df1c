/*
 * Rhino command that switches the shared sculpt scene to the brush operation, together with the
 * static hooks that the hotkey attribute names by string. The attribute refers to Hotkey,
 * HotkeyIcon and HotkeyTitle by name, so renaming any of them means changing the attribute strings
 * too. Hotkey does not call SetOperation itself; it goes through Rhino's command line.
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
  [System.Runtime.InteropServices.GuidAttribute("0877a337-c329-4403-a8bf-6a112c2749b7")]
  [HotKeysDefinition.HotKeysDefinition("D6EAE647-2ACE-4E4E-8895-8B19612FFB3E", DefaultModes.Clay, UiCategory.ClaySculpt, 1, typeof(ClaySculptBrush), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.B)]
  public class ClaySculptBrush : Command
  {
#pragma warning disable 1591
    static ClaySculptBrush s_command;
#pragma warning restore 1591

    public ClaySculptBrush()
    {
      // Instance returns null until Rhino has constructed this command.
      s_command = this;
    }

    ///<summary>Gets the only instance of toolbar command object.</summary>
    public static ClaySculptBrush Instance { get { return s_command; } }

    public override string EnglishName
    {
      get { return LocalizationGlobal.Localization.Common._ClaySculptBrush; }
    }

    public override string LocalName
    {
      get { return LocalizationGlobal.Localization.Localize._ClaySculptBrush; }
    }

    public static void Hotkey()
    {
      // The leading dash asks Rhino for the command-line form, and the English name keeps the
      // script valid whatever the UI language is.
      Clay4Rhino.App.RunScriptHelper.Run("-" + LocalizationGlobal.Localization.Common._ClaySculptBrush, true, "");
    }

    public static string HotkeyTitle(Guid guid)
    {
      return LocalizationGlobal.Localization.Localize.cSculptBrush;
    }

    public static Bitmap HotkeyIcon(Guid guid)
    {
      return ImageResources.Brush;
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // When SetOperation returns false, the failure is reported to Rhino as Result.Failure.
      if (!ClayooPlugIn.ThePlugIn.SculptScene.SetOperation(OperationTypes.Brush))
      {
        return Result.Failure;
      }
      return Result.Success;
    }
  }
}
