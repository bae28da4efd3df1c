/*
 * Rhino command that switches the shared sculpt scene to the inflate operation, plus static hotkey
 * hooks that the HotKeysDefinition attribute names as strings. Those hooks are bound by name, so
 * Hotkey, HotkeyIcon and HotkeyTitle cannot be renamed without editing the attribute. The hotkey
 * goes through Rhino's command line with the dashed English name, reaching RunCommand the same way
 * a typed command does.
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
  [HotKeysDefinition.HotKeysDefinition("D1736484-8709-4B6C-97B7-451E045EC625", DefaultModes.Clay, UiCategory.ClaySculpt, 4, typeof(ClaySculptInflate), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.I)]
  [System.Runtime.InteropServices.GuidAttribute("522bac94-451f-484c-8769-ab925001c108")]
  public class ClaySculptInflate : Command
  {
#pragma warning disable 1591
    static ClaySculptInflate s_command;
#pragma warning restore 1591

    public ClaySculptInflate()
    {
      // Instance is null until Rhino has constructed this object and the constructor has assigned
      // it here.
      s_command = this;
    }

    ///<summary>Gets the only instance of toolbar command object.</summary>
    public static ClaySculptInflate Instance { get { return s_command; } }

    public override string EnglishName
    {
      get { return LocalizationGlobal.Localization.Common._ClaySculptInflate; }
    }

    public override string LocalName
    {
      get { return LocalizationGlobal.Localization.Localize._ClaySculptInflate; }
    }

    public static void Hotkey()
    {
      // The dash gives the command-line form, and using the English name avoids depending on the
      // UI language.
      Clay4Rhino.App.RunScriptHelper.Run("-" + LocalizationGlobal.Localization.Common._ClaySculptInflate, true, "");
    }

    public static string HotkeyTitle(Guid guid)
    {
      return LocalizationGlobal.Localization.Localize.cSculptInflate;
    }

    public static Bitmap HotkeyIcon(Guid guid)
    {
      return ImageResources.Inflate;
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // A false result from SetOperation is passed on as Result.Failure.
      if (!ClayooPlugIn.ThePlugIn.SculptScene.SetOperation(OperationTypes.Inflate))
      {
        return Result.Failure;
      }
      return Result.Success;
    }
  }
}
