/*
 * Backs a hotkey settings panel with three tabs, each tied to its own XML file in the user folder.
 * InitializeTabSettings must run before any other member that reads TabSettings. It clones the
 * live hotkey settings once per tab and updates each clone from that tab's file. Import, export
 * and SetDefault act only on the selected tab. SaveSettings writes every tab and installs the tab
 * marked active in ClaySettings into the live hook. Status changes are raised as property-changed
 * events that carry the message strings below in place of property names.
 */
using Rhino;
using System;
using System.Windows.Input;
using Clay4Rhino.Commands;
using Toolbar;
using HotKeys;
using System.IO;
using System.Windows.Forms;
using static Clay4Rhino.App.Settings;
using RhinoWindows.Input;
using Gumballs;

namespace Clay4Rhino.UI.CustomUserControls.Hotkeys
{
    public class HotkeysViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// These strings are passed as property names to RaisePropertyChangedEvent, so listeners
        /// must compare against the same text.
        /// </summary>
        internal static string DEFAULT_CONFIGURATION = "Default configuration applied";
        internal static string IMPORTED_CONFIGURATION = "Configuration imported";
        internal static string TAB_ACTIVATION = "Tab Selected";
        internal static string TAB_SELECTED = "TabSelected";

        /// <summary>
        /// Index matches the tab: 0 drawing, 1 modelling, 2 operation, as mapped in GetCurrentFile.
        /// </summary>
        internal HotkeysSettings[] TabSettings;

        private int _tabSelected;

        public HotkeysViewModel()
        {

            
        }



       

        
        public ICommand ExportCommand
        {
            get { return new DelegateCommand(OnExport); }
        }

        public ICommand ImportCommand
        {
            get { return new DelegateCommand(OnImport); }
        }
      

        public ICommand SwitchingConfigCommand
        {
            get { return new DelegateCommand(OnSwitchingActive); }
        }

        public int TabSelected
        {
            get { return _tabSelected; }
            set
            {
                _tabSelected = value;


                RaisePropertyChangedEvent(TAB_SELECTED);
            }
        }

        #region private methods
        public static string GetCurrentPath(int tabIndex)
        {
            // A tab index outside 0 to 2 maps to an empty file name, so the result is the user
            // folder itself.
            return Path.Combine(ClaySettings.UserFolder,GetCurrentFile(tabIndex));
        }

        public void SaveSettings()
        {
            for (int i = 0; i < TabSettings.Length; i++)
            {
                TabSettings[i].Save(GetCurrentPath(i));
            }

            // HotkeyConfigActive is used directly as an index and must lie in 0 to 2. The hook is
            // rewritten only after the new settings are assigned.
            SelectionCallback.Instance.Hotkeys.Settings = TabSettings[ClaySettings.HotkeyConfigActive];
            SelectionCallback.Instance.Hotkeys.WriteHook();

        }

        public void SetDefault(string applicationPath)
        {
            // Starts from a copy of the live settings, overlays the default file, and replaces the
            // tab even when UpdateHotkeys reports no change.
            var newSettings = new HotkeysSettings(SelectionCallback.Instance.Hotkeys.Settings);
            // applicationPath must be a folder holding default files under the same names the user
            // folder uses.
            bool changedAnything = newSettings.UpdateHotkeys(Path.Combine(applicationPath, GetCurrentFile(TabSelected)));
            TabSettings[TabSelected] = newSettings;

            RaisePropertyChangedEvent(DEFAULT_CONFIGURATION);
         
            
        }

        internal void InitializeTabSettings()
        {
            // The size 3 matches the three file names in GetCurrentFile.
            TabSettings = new HotkeysSettings[3];

            for (int i = 0; i < TabSettings.Length; i++)
            {
                var newSettings = new HotkeysSettings(SelectionCallback.Instance.Hotkeys.Settings);
                bool changedAnything = newSettings.UpdateHotkeys(GetCurrentPath(i));
                TabSettings[i] = newSettings;
            }
           
        }

        private static string GetCurrentFile(int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    return "drawing_command_hotkeys.xml";
                case 1:
                    return "modelling_command_hotkeys.xml";
                case 2:
                    return "operation_command_hotkeys.xml";
                default:
                    return "";
            }
        }

        #endregion

        #region PrivateCommands

      
        private void OnExport()
        {

            var saveFileDialog = new SaveFileDialog()
            {
                FileName = GetCurrentFile(TabSelected)
            };


            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {

                string path = saveFileDialog.FileName;
                // The extension is taken from a fixed file name and is always ".xml", so a chosen
                // name such as "keys.txt" is saved as "keys.xml".
                string extension = "operation_command_hotkeys.xml".Substring("operation_command_hotkeys.xml".LastIndexOf('.'));


                path = Path.ChangeExtension(path, extension);
                // Any existing file at the final path is deleted before Save writes a new one.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }


                TabSettings[TabSelected].Save(path);
                
            }
        }

        private void OnImport()
        {
            var open = new Rhino.UI.OpenFileDialog() { MultiSelect = false };

            if (open.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            var settings = new HotkeysSettings(SelectionCallback.Instance.Hotkeys.Settings);


            // If the file cannot be loaded, the tab and the user file both stay unchanged.
            if (!settings.UpdateHotkeys(open.FileName))
                return;


            TabSettings[TabSelected] = settings;
            // The in-memory tab is replaced before the copy, and overwrite is true, so the
            // imported file replaces the tab's user file.
            File.Copy(open.FileName, GetCurrentPath(TabSelected), true);
            RaisePropertyChangedEvent(IMPORTED_CONFIGURATION);
        }

        private void OnSwitchingActive()
        {
            // Only records which tab is active; the live hook changes on the next SaveSettings.
            ClaySettings.HotkeyConfigActive = TabSelected;
            RaisePropertyChangedEvent(TAB_ACTIVATION);
        }

        #endregion
    }

}
