/*
 * Builds the WinForms panel behind the analytics options page, with two switches for usage
 * statistics and release candidates plus explanatory labels. On load the switches are set from
 * ClaySettings. Their ValueChanged handlers copy each switch into an internal field, which
 * AnalyticsOptionsPage reads on Apply. SetText replaces the label text assigned in
 * InitializeComponent with localized text.
 */
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using LocalizationGlobal.Localization;
using Clayoo.Commandos.Options;
using Rhino;

namespace Clayoo.Commandos.Settings
{
    public class PanelAnalyticsControl : UserControl
    {
        /// <summary>
        /// Both start false and change only in the switch handlers.
        /// </summary>
        internal bool AnalyticsEnabled;
        internal bool ReleaseCandidateEnabled;

        private System.ComponentModel.IContainer components;
        private LabelX labelUpdateStats;
        private LabelX statsLabel;
        private SwitchButton switchButtonClayooStats;
        private LabelX labelReleaseCandidates;
        private LabelX labelReleaseCandidatesHelp;
        private LabelX labelRCCandidatesText;
        private SwitchButton switchButtonReleaseCandidates;
        private LabelX labelUpdates;

        public PanelAnalyticsControl()
        {
            // Must run before SetText, which writes to labels that InitializeComponent creates; in
            // the reverse order SetText would dereference null fields.
            InitializeComponent();

            SetText();
        }

        private void SetText()
        {
            // Each label's localized text sits between the same two looked-up strings, and the
            // longer texts use string.Format to put line breaks at their placeholders.
            statsLabel.Text = StringLookup.GetString(17974)+ Localize.sUnderstanding_Usage_Statistics+ StringLookup.GetString(17991);
            labelUpdateStats.Text = StringLookup.GetString(17974) + Localize.sEnable_Updates_and_Usage_Statistics + StringLookup.GetString(17991);
            labelUpdates.Text = StringLookup.GetString(17974)+string.Format(Localize.sUsage_statistics_help_us_prioritize_the_features_and_improvements_we_should_work_on_etc,Environment.NewLine)+StringLookup.GetString(17991);
            labelReleaseCandidates.Text = StringLookup.GetString(17974) + Localize.sEnable_Release_Candidates +StringLookup.GetString(17991);
            labelReleaseCandidatesHelp.Text = StringLookup.GetString(17974) + Localize.sUnderstanding_Release_Candidates + StringLookup.GetString(17991);
            labelRCCandidatesText.Text = StringLookup.GetString(17974)+ string.Format(Localize.sRelease_candidate_text,Environment.NewLine) + StringLookup.GetString(17991);
        }

        private void PanelAnalyticsControl_Load(object sender, EventArgs e)
        {
            // Runs when the control first loads, so the switches show the stored settings rather
            // than their default values.
            switchButtonClayooStats.Value = Clay4Rhino.App.Settings.ClaySettings.Analytics;
            switchButtonReleaseCandidates.Value = Clay4Rhino.App.Settings.ClaySettings.ReleaseCandidate;
        }


        private void SwitchButtonClayooStatsValueChanged(object sender, EventArgs e)
        {
            AnalyticsEnabled = switchButtonClayooStats.Value;
        }

        private void SwitchButtonReleaseCandidatesValueChanged(object sender, EventArgs e)
        {
            ReleaseCandidateEnabled = switchButtonReleaseCandidates.Value;
        }

        /// <summary>
        /// Disposes the designer component container, when there is one, before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelUpdateStats = new LabelX();
            this.statsLabel = new LabelX();
            this.switchButtonClayooStats = new SwitchButton();
            this.labelReleaseCandidates = new LabelX();
            this.labelReleaseCandidatesHelp = new LabelX();
            this.labelRCCandidatesText = new LabelX();
            this.switchButtonReleaseCandidates = new SwitchButton();
            this.labelUpdates = new LabelX();
            this.SuspendLayout();
            // 
            // labelUpdateStats
            // 
            this.labelUpdateStats.BackgroundStyle.CornerType = eCornerType.Square;
            this.labelUpdateStats.Location = new System.Drawing.Point(16, 21);
            this.labelUpdateStats.Name = StringLookup.GetString(18010);
            this.labelUpdateStats.Size = new System.Drawing.Size(281, 20);
            this.labelUpdateStats.TabIndex = 11;
            this.labelUpdateStats.Text = StringLookup.GetString(18051);
            this.labelUpdateStats.TextLineAlignment = System.Drawing.StringAlignment.Near;
            // 
            // statsLabel
            // 
            this.statsLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.statsLabel.BackgroundStyle.CornerType = eCornerType.Square;
            this.statsLabel.Location = new System.Drawing.Point(16, 49);
            this.statsLabel.Name = StringLookup.GetString(18156);
            this.statsLabel.Size = new System.Drawing.Size(371, 20);
            this.statsLabel.TabIndex = 10;
            this.statsLabel.Text = StringLookup.GetString(18211);
            this.statsLabel.TextLineAlignment = System.Drawing.StringAlignment.Near;
            // 
            // switchButtonClayooStats
            // 
            this.switchButtonClayooStats.BackgroundStyle.CornerType = eCornerType.Square;
            this.switchButtonClayooStats.Location = new System.Drawing.Point(322, 21);
            this.switchButtonClayooStats.Name = StringLookup.GetString(18306);
            this.switchButtonClayooStats.Size = new System.Drawing.Size(66, 22);
            this.switchButtonClayooStats.Style = eDotNetBarStyle.StyleManagerControlled;
            this.switchButtonClayooStats.TabIndex = 1;
            this.switchButtonClayooStats.ValueChanged += new EventHandler(this.SwitchButtonClayooStatsValueChanged);
            // 
            // labelReleaseCandidates
            // 
            this.labelReleaseCandidates.BackgroundStyle.CornerType = eCornerType.Square;
            this.labelReleaseCandidates.Location = new System.Drawing.Point(16, 260);
            this.labelReleaseCandidates.Name = StringLookup.GetString(18337);
            this.labelReleaseCandidates.Size = new System.Drawing.Size(281, 20);
            this.labelReleaseCandidates.TabIndex = 11;
            this.labelReleaseCandidates.Text = StringLookup.GetString(18051);
            this.labelReleaseCandidates.TextLineAlignment = System.Drawing.StringAlignment.Near;
            // 
            // labelReleaseCandidatesHelp
            // 
            this.labelReleaseCandidatesHelp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelReleaseCandidatesHelp.BackgroundStyle.CornerType = eCornerType.Square;
            this.labelReleaseCandidatesHelp.Location = new System.Drawing.Point(16, 284);
            this.labelReleaseCandidatesHelp.Name = StringLookup.GetString(18394);
            this.labelReleaseCandidatesHelp.Size = new System.Drawing.Size(391, 20);
            this.labelReleaseCandidatesHelp.TabIndex = 10;
            this.labelReleaseCandidatesHelp.Text = StringLookup.GetString(18211);
            this.labelReleaseCandidatesHelp.TextLineAlignment = System.Drawing.StringAlignment.Near;
            // 
            // labelRCCandidatesText
            // 
            this.labelRCCandidatesText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelRCCandidatesText.BackgroundStyle.CornerType = eCornerType.Square;
            this.labelRCCandidatesText.Location = new System.Drawing.Point(16, 309);
            this.labelRCCandidatesText.Name = StringLookup.GetString(18465);
            this.labelRCCandidatesText.Size = new System.Drawing.Size(381, 169);
            this.labelRCCandidatesText.TabIndex = 9;
            this.labelRCCandidatesText.Text = StringLookup.GetString(18518);
            this.labelRCCandidatesText.TextLineAlignment = System.Drawing.StringAlignment.Near;
            this.labelRCCandidatesText.WordWrap = true;
            // 
            // switchButtonReleaseCandidates
            // 
            this.switchButtonReleaseCandidates.BackgroundStyle.CornerType = eCornerType.Square;
            this.switchButtonReleaseCandidates.Location = new System.Drawing.Point(322, 260);
            this.switchButtonReleaseCandidates.Name = StringLookup.GetString(18561);
            this.switchButtonReleaseCandidates.Size = new System.Drawing.Size(66, 22);
            this.switchButtonReleaseCandidates.Style = eDotNetBarStyle.StyleManagerControlled;
            this.switchButtonReleaseCandidates.TabIndex = 2;
            this.switchButtonReleaseCandidates.ValueChanged += new EventHandler(this.SwitchButtonReleaseCandidatesValueChanged);
            // 
            // labelUpdates
            // 
            this.labelUpdates.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelUpdates.BackgroundStyle.CornerType = eCornerType.Square;
            this.labelUpdates.Location = new System.Drawing.Point(16, 81);
            this.labelUpdates.Name = StringLookup.GetString(18608);
            this.labelUpdates.Size = new System.Drawing.Size(381, 169);
            this.labelUpdates.TabIndex = 9;
            this.labelUpdates.Text = StringLookup.GetString(18518);
            this.labelUpdates.TextLineAlignment = System.Drawing.StringAlignment.Near;
            this.labelUpdates.WordWrap = true;
            // 
            // PanelAnalyticsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.labelUpdateStats);
            this.Controls.Add(this.statsLabel);
            this.Controls.Add(this.labelUpdates);
            this.Controls.Add(this.switchButtonClayooStats);
            this.Controls.Add(this.labelReleaseCandidates);
            this.Controls.Add(this.labelReleaseCandidatesHelp);
            this.Controls.Add(this.labelRCCandidatesText);
            this.Controls.Add(this.switchButtonReleaseCandidates);
            this.Name = StringLookup.GetString(18645);
            this.Size = new System.Drawing.Size(411, 528);
            this.Load += new EventHandler(this.PanelAnalyticsControl_Load);
            this.ResumeLayout(false);
        }
    }
}
