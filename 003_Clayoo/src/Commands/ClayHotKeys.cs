/*
 * Rhino command that turns on the plug-in's hotkey capture. On the first run it builds a
 * HotKeysManager from the plug-in's commands and a Hotkeys.xml file in the user folder, then keeps
 * it on the plug-in for later runs. Each run picks a default mode, enables capture in that mode,
 * resets the hook, records in the settings whether hooking is active and redraws the views. The
 * hotkey attribute refers by name to the static Hotkey, HotkeyIcon and HotkeyTitle methods.
 */
using Clay4Rhino.App;
using System;
using System.Drawing;
using System.IO;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Runtime.InteropServices;
using HotKeysDefinition;
using Rhino.UI;
using static Clay4Rhino.App.Settings;
using HotKeys;
using Clayoo.Commandos.Options;

namespace Clayoo.Commands
{
    [HotKeysDefinition.HotKeysDefinition("6F3D0EE0-D42B-4193-B167-143694387254", HotKeysDefinition.DefaultModes.RhinoAndPlugins, HotKeysDefinition.UiCategory.General, 10, typeof(ClayHotKeys), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
    [CommandStyle(Style.ScriptRunner)]
    [Guid("cb5a9972-e62d-44a5-aad3-e6efbbefb139")]
    public class ClayHotKeys : Command
    {
        /// <summary>
        /// Set by every construction, so Instance returns the most recently created command object,
        /// or null before one exists.
        /// </summary>
        static ClayHotKeys _instance;
        public ClayHotKeys()
        {
            _instance = this;
        }

        ///<summary>The only instance of the ClayHotKeys command.</summary>
        public static ClayHotKeys Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return LocalizationGlobal.Localization.Common._ClayHotKeys; }
        }

        public override string LocalName
        {
            get
            {
                return LocalizationGlobal.Localization.Localize._ClayHotKeys;
            }
        }

        public static void Hotkey()
        {
            // Runs this command by its English name through the script runner, with a double quote
            // (character 34) placed before the name.
            RunScriptHelper.Run(((char)(34)) + "" + LocalizationGlobal.Localization.Common._ClayHotKeys, false, "");
        }

        public static System.Drawing.Bitmap HotkeyIcon(System.Guid guid)
        {
            return ImageResources.ICO_CLAYOO_VIEWPORT_HOTKEYS;
        }

        public static string HotkeyTitle(System.Guid guid)
        {
            return LocalizationGlobal.Localization.Localize.cHotKeys;
        }

        #region RHINOCOMMON
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (ClayooPlugIn.ThePlugIn.HotKeys == null)
            {
                string fileName = Path.Combine(ClayooPlugIn.ThePlugIn.UserFolder, "Hotkeys.xml");
                ClayooPlugIn.ThePlugIn.HotKeys = new HotKeysManager(ClayooPlugIn.ThePlugIn.GetCommands(), fileName);
            }

            HotKeysDefinition.DefaultModes defaultMode;
            // Mode priority: an enabled sculpt scene comes first, then an active selection
            // callback, and otherwise the Rhino-and-plugins mode.
            if(ClayooPlugIn.ThePlugIn.SculptScene.Enabled)
            {
                defaultMode = HotKeysDefinition.DefaultModes.ClaySculpt;
            }
            else if(Gumballs.SelectionCallback.Instance.IsActive)
            {
                defaultMode = HotKeysDefinition.DefaultModes.ClayOnly;
            }   
            else 
            {
                defaultMode = HotKeysDefinition.DefaultModes.RhinoAndPlugins;
            }
                

            ClayooPlugIn.ThePlugIn.HotKeys.EnableCapture(defaultMode);
            ClayooPlugIn.ThePlugIn.HotKeys.ResetHook();


            // Records the hook state as it stands right after the reset above.
            ClaySettings.HotkeysActiveAtStart = ClayooPlugIn.ThePlugIn.HotKeys.IsHooking;
            doc.Views.Redraw();

            return Result.Success;
        }

        #endregion

    }
}
