/*
 * Provides a Rhino options page for hotkeys that wraps a WPF hotkeys control and forwards Apply
 * and Defaults to that control's view model, and Help to a looked-up help address.
 */
using System.IO;
using Clay4Rhino.UI.CustomUserControls.Hotkeys;
using Clay4Rhino.UI.RhinoPanels;
using Rhino.UI;

namespace Clayoo.Commandos.Options
{
    class HotkeysOptionsPage:OptionsDialogPage
    {
        private const string HotkeysSettingsName = "HotKeys";
        private readonly ClayControlHotkeysWpf _hotkeysControl;
        private readonly HotkeysBaseControl _hotkeysBaseControl;

        public HotkeysOptionsPage() : base(StringLookup.GetString(17959))

        {
            _hotkeysControl = new ClayControlHotkeysWpf();
           
              // The explicit cast throws InvalidCastException if the FrameworkElement is not a
              // HotkeysBaseControl, and every later view-model call depends on this field.
              _hotkeysBaseControl= (HotkeysBaseControl)_hotkeysControl.FrameworkElement;
           
        }

        public override object PageControl
        {
            get
            {
                return _hotkeysControl;
            }
        }
        public override bool ShowDefaultsButton
        {
            get { return true; }
        }
        public override bool OnApply()
        {
            _hotkeysBaseControl.HotkeysViewModel.SaveSettings();

            return base.OnApply();
        }

        public override void OnDefaults()
        {             
               // Defaults are loaded from a file under the plug-in's application folder before
               // base.OnDefaults runs.
               _hotkeysBaseControl.HotkeysViewModel.SetDefault(Path.Combine(ClayooPlugIn.ThePlugIn.ApplicationPath, StringLookup.GetString(17923)));
            base.OnDefaults();
        }
        public override void OnHelp()
        {
            Gumballs.DocumentTools.OpenUrl(StringLookup.GetString(17944));
            base.OnHelp();
        }
        
    }
}
