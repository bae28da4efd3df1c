using System;
using System.IO;
using Rhino;
using Rhino.ApplicationSettings;

namespace Clayoo.Commandos.Options
{
    /// <summary>
    /// What the plug-in asks of the Rhino it runs in before it opens its toolbars or reaches the
    /// maker's services.
    /// </summary>
    internal static class EnvironmentChecks
    {
        /// <summary>Machine value an offline installer leaves under the plug-in's key, "1" when set.</summary>
        private const string OfflineInstallValue = "OfflineInstall";

        /// <summary>True when Rhino paints its panels dark, their background less than half bright.</summary>
        internal static bool IsDarkThemeActive()
        {
            return AppearanceSettings.GetPaintColor(PaintColor.NormalEnd).GetBrightness() < 0.5f;
        }

        /// <summary>True when the plug-in was installed for use without the maker's online services.</summary>
        internal static bool IsOfflineInstall()
        {
            return IXVANOR.Register.LoadOnLm(ClayooPlugIn.RegFolder, OfflineInstallValue) == "1";
        }

        /// <summary>
        /// True when a toolbar file of the plug-in's name is open from another path than the user's
        /// copy, which a reset would then replace.
        /// </summary>
        internal static bool DifferentToolbarIsSelected()
        {
            var userToolbar = Path.GetFullPath(ClayooPlugIn.ThePlugIn.ToolbarFile);
            foreach (var toolbarFile in RhinoApp.ToolbarFiles)
            {
                if (toolbarFile != null && toolbarFile.Name.Contains(StringLookup.GetString(738))
                    && !string.Equals(Path.GetFullPath(toolbarFile.Path), userToolbar, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
