/*
 * Provides the settings form and its view model. The view model edits a copy of ClaySettings
 * through bindable properties. Color properties also expose WPF brushes for swatches, and
 * transparencies are shown scaled to percent. The options page calls SetTelemetryFlags and then
 * SaveSettingFromUI, which makes the copy the global settings and switches the dominant
 * visualization between Smooth and Cage when needed. SetDefaultSettings resets the global settings
 * and rebinds the form to them.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Clay4Rhino.App;
using Clay4Rhino.Commands;
using Clayoo.Commandos.Options;
using ClayKernel;
using Gumballs;
using static Clay4Rhino.App.Settings;

namespace Clayoo.UI.Settings
{
	public partial class SettingsControl : UserControl
	{
		/// <summary>
		/// Edits made in the form go to this view model's settings object and do not reach
		/// ClaySettings until SaveSettingFromUI runs.
		/// </summary>
		private readonly SettingsViewModel _boundSettings;

		public SettingsControl()
		{
			InitializeComponent();
			DataContext = _boundSettings = new SettingsViewModel(ClaySettings);
		}

		/// <summary>
		/// Save ui value in settings
		/// </summary>
		public void SaveSettingFromUI()
		{
			_boundSettings.ApplySettings();
		}

		/// <summary>
		/// Reset default value
		/// </summary>
		public void SetDefaultSettings()
		{
			// The global settings are reset first, then handed to the view model so every bound
			// field shows the defaults.
			ClaySettings.SetDefaultSettings();
			_boundSettings.ReplaceSettings(ClaySettings);
		}

		internal void SetTelemetryFlags(bool isAnalyticsChecked, bool isReleaseCandidateChecked)
		{
			_boundSettings.SetTelemetryFlags(isAnalyticsChecked, isReleaseCandidateChecked);
		}

	}
}

namespace Clayoo.Commandos.Options
{
	using Settings = Clay4Rhino.App.Settings;

	internal class SettingsViewModel : NotifyPropertyChanged, IDisposable
	{
		private Settings _settingsTemp;

		public SettingsViewModel(Settings settings)
		{
			// The constructor works on a copy, so changes made in the form before apply leave
			// ClaySettings untouched.
			_settingsTemp = new Settings(settings);
		}

		public System.Drawing.Color ColorBoundary
		{
			get => _settingsTemp.ColorBoundary;
			set
			{
				_settingsTemp.ColorBoundary = value;
				RaisePropertyChangedEvent(nameof(ColorBoundary));
				// The brush is derived from the same color, so it is notified too, which keeps a
				// bound swatch in step with the color.
				RaisePropertyChangedEvent(nameof(ColorBoundaryBrush)); 
			}
		}

		/// <summary>
		/// Converts the System.Drawing color channel by channel into a WPF color and builds a new
		/// brush on every read.
		/// </summary>
		public SolidColorBrush ColorBoundaryBrush =>
			new SolidColorBrush(Color.FromArgb(_settingsTemp.ColorBoundary.A,
				_settingsTemp.ColorBoundary.R, _settingsTemp.ColorBoundary.G,
				_settingsTemp.ColorBoundary.B));

		public System.Drawing.Color ColorCrease
		{
			get => _settingsTemp.ColorCrease;
			set
			{
				_settingsTemp.ColorCrease = value;
				RaisePropertyChangedEvent(nameof(ColorCrease));
				RaisePropertyChangedEvent(nameof(ColorCreaseBrush)); 
			}
		}

		
		public SolidColorBrush ColorCreaseBrush =>
			new SolidColorBrush(Color.FromArgb(_settingsTemp.ColorCrease.A,
				_settingsTemp.ColorCrease.R, _settingsTemp.ColorCrease.G,
				_settingsTemp.ColorCrease.B));

		public System.Drawing.Color ColorDefault
		{
			get => _settingsTemp.ColorDefault;
			set
			{
				_settingsTemp.ColorDefault = value;
				RaisePropertyChangedEvent(nameof(ColorDefault));
				RaisePropertyChangedEvent(nameof(ColorDefaultBrush)); 
			}
		}
		
		public SolidColorBrush ColorDefaultBrush =>
			new SolidColorBrush(Color.FromArgb(_settingsTemp.ColorDefault.A,
				_settingsTemp.ColorDefault.R, _settingsTemp.ColorDefault.G,
				_settingsTemp.ColorDefault.B));

		public System.Drawing.Color ColorOver
		{
			get => _settingsTemp.ColorOver;
			set
			{
				_settingsTemp.ColorOver = value;
				RaisePropertyChangedEvent(nameof(ColorOver));
				RaisePropertyChangedEvent(nameof(ColorOverBrush)); 
			}
		}
		
		public SolidColorBrush ColorOverBrush =>
			new SolidColorBrush(Color.FromArgb(_settingsTemp.ColorOver.A,
				_settingsTemp.ColorOver.R, _settingsTemp.ColorOver.G,
				_settingsTemp.ColorOver.B));

		public System.Drawing.Color ColorSelected
		{
			get => _settingsTemp.ColorSelected;
			set
			{
				_settingsTemp.ColorSelected = value;
				RaisePropertyChangedEvent(nameof(ColorSelected));
				RaisePropertyChangedEvent(nameof(ColorSelectedBrush)); 
			}
		}
		
		public SolidColorBrush ColorSelectedBrush =>
			new SolidColorBrush(Color.FromArgb(_settingsTemp.ColorSelected.A,
				_settingsTemp.ColorSelected.R, _settingsTemp.ColorSelected.G,
				_settingsTemp.ColorSelected.B));

		public int EdgeOverSize
		{
			get => _settingsTemp.EdgeOverSize;
			set
			{
				_settingsTemp.EdgeOverSize = value;
				RaisePropertyChangedEvent(nameof(EdgeOverSize));
			}
		}

		public int EdgeSelectedSize
		{
			get => _settingsTemp.EdgeSelectedSize;
			set
			{
				_settingsTemp.EdgeSelectedSize = value;
				RaisePropertyChangedEvent(nameof(EdgeSelectedSize));
			}
		}

		public int EdgeSize
		{
			get => _settingsTemp.EdgeSize;
			set
			{
				_settingsTemp.EdgeSize = value;
				RaisePropertyChangedEvent(nameof(EdgeSize));
			}
		}

		public bool PointsOnSurface
		{
			// The check box meaning is inverted: SmoothModeCage false reads as true here, and
			// checking it sets SmoothModeCage to false.
			get => !_settingsTemp.SmoothModeCage;
			set
			{
				_settingsTemp.SmoothModeCage = !value;
				RaisePropertyChangedEvent(nameof(PointsOnSurface));
			}
		}
		
		public int SmoothLevel
		{
			get => _settingsTemp.SmoothLevel;
			set
			{
				_settingsTemp.SmoothLevel = value;
				RaisePropertyChangedEvent(nameof(SmoothLevel));
			}
		}

		public int TransformSmoothLevel
		{
			get => _settingsTemp.PreviewSmoothingLevel;
			set
			{
				_settingsTemp.PreviewSmoothingLevel = value;
				RaisePropertyChangedEvent(nameof(TransformSmoothLevel));
			}
		}

		public double TransparencyColorOver
		{
			// The stored value is scaled for display, for example 0.25 reads as 25, and setting 40
			// stores 0.4.
			get => _settingsTemp.TransparencyColorOver * 100;
			set
			{
				_settingsTemp.TransparencyColorOver = value / 100;
				RaisePropertyChangedEvent(nameof(TransparencyColorOver));
			}
		}

		public double TransparencyColorSelection
		{
			get
			{
				return _settingsTemp.TransparencyColorSelection * 100;
			}
			set
			{
				_settingsTemp.TransparencyColorSelection = value / 100;
				RaisePropertyChangedEvent(nameof(TransparencyColorSelection));
			}
		}

		public int VertexOverSize
		{
			get => _settingsTemp.VertexOverSize;
			set
			{
				_settingsTemp.VertexOverSize = value;
				RaisePropertyChangedEvent(nameof(VertexOverSize));
			}
		}

		public int VertexSelectedSize
		{
			get => _settingsTemp.VertexSelectedSize;
			set
			{
				_settingsTemp.VertexSelectedSize = value;
				RaisePropertyChangedEvent(nameof(VertexSelectedSize));
			}
		}

		public int VertexSize
		{
			get => _settingsTemp.VertexSize;
			set
			{
				_settingsTemp.VertexSize = value;
				RaisePropertyChangedEvent(nameof(VertexSize));
			}
		}

		public void Dispose()
		{
			// This only sets the inherited FalseEvent flag and releases nothing else.
			FalseEvent = true;
		}

		/// <summary>
		/// Save ui value in settings
		/// </summary>
		internal void ApplySettings()
		{
			// Materials are refreshed before the settings become global, so the new colors take
			// effect with them.
			_settingsTemp.RefreshMaterials();

			// From here on, ClaySettings is this same object, not a copy of it.
			ClaySettings = _settingsTemp;
			// Basic mode is left as it is whatever the cage setting says.
			if (SelectionCallback.Instance.DominantVisualization == VisualizationMode.Basic) return;

			// Smooth combined with SmoothModeCage switches to Cage and redraws. Cage combined with
			// SmoothModeCage false switches to Smooth below. Every other combination keeps the
			// current mode without a redraw.
			if (SelectionCallback.Instance.DominantVisualization == VisualizationMode.Smooth && ClaySettings.SmoothModeCage)
			{
				SelectionCallback.Instance.DominantVisualization = VisualizationMode.Cage;
				UpdateDisplay();
				return;
			}
			if(SelectionCallback.Instance.DominantVisualization == VisualizationMode.Cage && !ClaySettings.SmoothModeCage)
			{
				SelectionCallback.Instance.DominantVisualization = VisualizationMode.Smooth;
				UpdateDisplay();
			}
		}

		/// <summary>
		/// These flags are not bound to any property here; they are written straight into the
		/// temporary settings.
		/// </summary>
		internal void SetTelemetryFlags(bool isAnalyticsChecked, bool isReleaseCandidateChecked)
		{
			_settingsTemp.Analytics = isAnalyticsChecked;
			_settingsTemp.ReleaseCandidate = isReleaseCandidateChecked;
		}

		internal void ReplaceSettings(Settings settingsValue)
		{
			// Unlike the constructor, this keeps the passed object itself rather than a copy, and
			// the null property name tells bindings to refresh every property.
			_settingsTemp = settingsValue;
			RaisePropertyChangedEvent(null);
		}

		private static void UpdateDisplay()
		{
			// Applies the mode chosen in ApplySettings to the active Rhino document.
			ClaySetViewMode.Instance.SetVisualizationMode(SelectionCallback.Instance.DominantVisualization, Rhino.RhinoDoc.ActiveDoc);
		}
	}
}
