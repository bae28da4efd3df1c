/*
 * Rhino command that sets the shared sculpt scene to the pinch operation, plus static hotkey hooks
 * that the HotKeysDefinition attribute finds by their string names. Renaming Hotkey, HotkeyIcon or
 * HotkeyTitle breaks that lookup unless the attribute is changed too. The hotkey runs the dashed
 * English command name through Rhino rather than calling SetOperation, so it ends in RunCommand.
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
  [System.Runtime.InteropServices.GuidAttribute("900327b7-302e-41a0-a142-595707cd62c7")]
  [HotKeysDefinition.HotKeysDefinition("03F87AE7-9053-4172-AD59-A01A100A4414", DefaultModes.Clay, UiCategory.ClaySculpt, 5, typeof(ClaySculptPinch), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.P)]
  public class ClaySculptPinch : Command
  {
#pragma warning disable 1591
    static ClaySculptPinch s_command;
#pragma warning restore 1591

    public ClaySculptPinch()
    {
      // The constructor assigns this object to s_command, so Instance is null before Rhino creates
      // it.
      s_command = this;
    }

    ///<summary>Gets the only instance of toolbar command object.</summary>
    public static ClaySculptPinch Instance { get { return s_command; } }

    public override string EnglishName
    {
      get { return LocalizationGlobal.Localization.Common._ClaySculptPinch; }
    }

    public override string LocalName
    {
      get { return LocalizationGlobal.Localization.Localize._ClaySculptPinch; }
    }

    public static void Hotkey()
    {
      // The leading dash requests the command-line form, and the English name is the same under
      // every language.
      Clay4Rhino.App.RunScriptHelper.Run("-" + LocalizationGlobal.Localization.Common._ClaySculptPinch, true, "");
    }

    public static string HotkeyTitle(Guid guid)
    {
      return LocalizationGlobal.Localization.Localize.cSculptPinch;
    }

    public static Bitmap HotkeyIcon(Guid guid)
    {
      return ImageResources.Pinch;
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // A rejected pinch operation is reported to Rhino as Result.Failure.
      if (!ClayooPlugIn.ThePlugIn.SculptScene.SetOperation(OperationTypes.Pinch))
      {
        return Result.Failure;
      }
      return Result.Success;
    }
  }
}
