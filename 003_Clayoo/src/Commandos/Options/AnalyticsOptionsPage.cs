/*
 * Exposes a Rhino options page that hosts PanelAnalyticsControl and, on Apply, copies the panel's
 * analytics and release-candidate flags into the shared ClaySettings. The panel's switches only
 * update its own fields, so the stored settings change only through OnApply.
 */
using Clayoo.Commandos.Settings;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.UI;

namespace Clayoo.Commandos.Options
{
    class AnalyticsOptionsPage:OptionsDialogPage
    {
        private readonly PanelAnalyticsControl _panelAnalytics = new PanelAnalyticsControl();

        public AnalyticsOptionsPage()
            : base(Localize.sUpdate_and_statstics)
        {
       
        }

        public bool AnalyticsEnabled
        {  
            get
            {
               return _panelAnalytics.AnalyticsEnabled;
            }
        }

        public override object PageControl
        {
            get
            {
                return _panelAnalytics;
                       
            }
        }
      
        public bool ReleaseCandidateEnabled
        {
            get { return _panelAnalytics.ReleaseCandidateEnabled; }
        }

        /// <summary>
        /// Writes whatever the panel's fields hold right now, so a switch the user never toggled
        /// still writes its field's value.
        /// </summary>
        public override bool OnApply()
        {     
            Clay4Rhino.App.Settings.ClaySettings.Analytics = _panelAnalytics.AnalyticsEnabled;
            Clay4Rhino.App.Settings.ClaySettings.ReleaseCandidate = _panelAnalytics.ReleaseCandidateEnabled;
            return base.OnApply();
        }

       

    }
}
