/*
 * Rhino command that sets the shared sculpt scene to the crease operation, plus the static hotkey
 * hooks named by string in the HotKeysDefinition attribute. Hotkey, HotkeyIcon and HotkeyTitle are
 * found through those strings, so they must keep their names and signatures. The hotkey sends the
 * dashed English command name to Rhino's command line, so it reaches RunCommand like a typed
 * command.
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
  [System.Runtime.InteropServices.GuidAttribute("041133b3-b865-47f6-8cc3-8e2acf1cfaeb")]
  [HotKeysDefinition.HotKeysDefinition("1D263E5F-0D18-4DEF-BCE4-0F09E743FA63", DefaultModes.Clay, UiCategory.ClaySculpt, 2, typeof(ClaySculptCrease), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.C)]
  public class ClaySculptCrease : Command
  {
#pragma warning disable 1591
    static ClaySculptCrease s_command;
#pragma warning restore 1591

    public ClaySculptCrease()
    {
      // The constructor publishes this object through the static Instance property, which stays
      // null before Rhino creates the command.
      s_command = this;
    }

    ///<summary>Gets the only instance of toolbar command object.</summary>
    public static ClaySculptCrease Instance { get { return s_command; } }

    public override string EnglishName
    {
      get { return LocalizationGlobal.Localization.Common._ClaySculptCrease; }
    }

    public override string LocalName
    {
      get { return LocalizationGlobal.Localization.Localize._ClaySculptCrease; }
    }

    public static void Hotkey()
    {
      // The English name is used rather than the local one, so the script stays the same under
      // every language.
      Clay4Rhino.App.RunScriptHelper.Run("-" + LocalizationGlobal.Localization.Common._ClaySculptCrease, true, "");
    }

    public static Bitmap HotkeyIcon(Guid guid)
    {
      return ImageResources.Crease;
    }

    public static string HotkeyTitle(Guid guid)
    {
      return LocalizationGlobal.Localization.Localize.cSculptCrease;
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // A refused switch turns into Result.Failure.
      if (!ClayooPlugIn.ThePlugIn.SculptScene.SetOperation(OperationTypes.Crease))
      {
        return Result.Failure;
      }
      return Result.Success;
    }
  }
}
