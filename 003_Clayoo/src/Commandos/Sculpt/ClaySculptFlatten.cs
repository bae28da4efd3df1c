/*
 * Rhino command that puts the shared sculpt scene into the flatten operation, and exposes static
 * hotkey hooks that the HotKeysDefinition attribute refers to by string. Renaming Hotkey,
 * HotkeyIcon or HotkeyTitle requires matching edits in the attribute. Hotkey does not change the
 * operation directly; it runs the dashed English command name through Rhino, which lands in
 * RunCommand.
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
  [System.Runtime.InteropServices.GuidAttribute("c8e359e6-65ce-4338-b360-898a915a7b9e")]
  [HotKeysDefinition.HotKeysDefinition("903A0507-2925-497B-A3B0-AA38A026C332", DefaultModes.Clay, UiCategory.ClaySculpt, 3, typeof(ClaySculptFlatten), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.F)]
  public class ClaySculptFlatten : Command
  {
#pragma warning disable 1591
    static ClaySculptFlatten s_command;
#pragma warning restore 1591

    public ClaySculptFlatten()
    {
      // Stores the instance Rhino creates, so Instance returns null before that happens.
      s_command = this;
    }

    ///<summary>Gets the only instance of toolbar command object.</summary>
    public static ClaySculptFlatten Instance { get { return s_command; } }

    public override string EnglishName
    {
      get { return LocalizationGlobal.Localization.Common._ClaySculptFlatten; }
    }

    public override string LocalName
    {
      get { return LocalizationGlobal.Localization.Localize._ClaySculptFlatten; }
    }

    public static void Hotkey()
    {
      // The English name with a leading dash asks for the command-line form, independent of the UI
      // language.
      Clay4Rhino.App.RunScriptHelper.Run("-" + LocalizationGlobal.Localization.Common._ClaySculptFlatten, true, "");
    }

    public static string HotkeyTitle(Guid guid)
    {
      return LocalizationGlobal.Localization.Localize.cSculptFlatten;
    }

    public static Bitmap HotkeyIcon(Guid guid)
    {
      return ImageResources.Flatten;
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // When the scene refuses the flatten operation, Rhino receives Result.Failure.
      if (!ClayooPlugIn.ThePlugIn.SculptScene.SetOperation(OperationTypes.Flatten))
      {
        return Result.Failure;
      }
      return Result.Success;
    }
  }
}
