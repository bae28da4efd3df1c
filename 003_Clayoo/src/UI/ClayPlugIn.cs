/*
 * Defines two Rhino UI pieces: a WinForms sculpt panel that records its latest instance for static
 * lookup and takes its background from Rhino's paint colors on load, and the options dialog page
 * that hosts the settings control through a WPF wrapper. On apply, the page reads the telemetry
 * choices from its third child page, commits the edited settings and writes them to the register.
 * On defaults, it resets them.
 */
using System;
using System.Runtime.InteropServices;
using Clay4Rhino.UI.RhinoPanels;
using Rhino.UI;
using static Clay4Rhino.App.Settings;

namespace Clayoo.UI
{
	[Guid("fafd7627-5f99-4bc8-a536-a6415698fe98")]
	public class SculptPanel : System.Windows.Forms.UserControl
	{
		public const string IdString = "fafd7627-5f99-4bc8-a536-a6415698fe98";
		/// <summary>
		/// Parsed from IdString, which must stay equal to the Guid attribute value on the class.
		/// </summary>
		public static readonly Guid Id = new Guid(IdString);
		public static SculptPanel GetCurrentControl() => _sculptPanel;
		private static SculptPanel _sculptPanel;
		
		public SculptPanel()
		{
			// GetCurrentControl returns whichever panel was constructed most recently, so a later
			// panel replaces an earlier one here.
			_sculptPanel = this;
			InitializeComponent();
		}
		
		private void UiPanel_Load(object sender, EventArgs e)
		{
			BackColor = Rhino.ApplicationSettings.AppearanceSettings.GetPaintColor(Rhino.ApplicationSettings.PaintColor.NormalEnd);
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			
			base.Dispose(disposing);
		}
		
		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// SculptPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "SculptPanel";
			this.Load += new System.EventHandler(this.UiPanel_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}

namespace Clayoo.Commandos.Options
{
	internal class ClayOptionsPage : OptionsDialogPage
	{
		private const string PageTitle = "Settings1";
		private const int IndexSave1 = 0;
		private const int IndexSave2 = 1;
		private const int IndexSave3 = 2;

		private readonly ClayOptionsWpf _wrapper;
		private readonly Clayoo.UI.Settings.SettingsControl _settingsControl;

		public ClayOptionsPage() : base(LocalizationGlobal.Localization.Localize.sClayoo)
		{
			_settingsControl = new Clayoo.UI.Settings.SettingsControl();
			_wrapper = new ClayOptionsWpf(_settingsControl);
		}
		
		public override object PageControl => _wrapper;

		public override bool ShowDefaultsButton => true;

		public override bool OnApply()
		{
			var analyticsPage = Children[IndexSave3] as AnalyticsOptionsPage;
			// The telemetry flags go into the temporary settings first, so the commit below
			// carries them into ClaySettings before it is written.
			_settingsControl.SetTelemetryFlags(analyticsPage.AnalyticsEnabled, analyticsPage.ReleaseCandidateEnabled);
			_settingsControl.SaveSettingFromUI();
						
			ClaySettings.SaveSettingToRegister();
			return base.OnApply();
		}
		
		public override void OnDefaults()
		{
			_settingsControl.SetDefaultSettings();
			
			base.OnDefaults();
		}
		
		public override void OnHelp()
		{
			Gumballs.DocumentTools.OpenUrl("31-clay-global-options");
			base.OnHelp();
		}
	}
}
