/*
 * Asks the user to pick a curve, takes its own plane (or the active construction plane when the
 * curve is not planar), and builds clay from it through a view model that recomputes a preview
 * whenever its parameters change. The command-line options, the WPF panel and a one-axis gumball
 * all edit the same CreateByCurveParameters object. Panel edits are copied into the options and
 * then post a custom message, and option edits are written back into the view model. Pressing
 * Enter adds the first computed clay object and, when history recording is on, a hidden point that
 * carries the history record. ReplayHistory rebuilds the parameters from that record and replaces
 * the old clay object.
 */
using Clay4Rhino.App;
using Clay4Rhino.Commands.Creation.CreateByCurve;
using Clay4Rhino.DocObjects;
using Clay4Rhino.Gumballs;
using Clay4Rhino.UI.RhinoPanels;
using ClayKernel;
using Gumballs;
using HotKeysDefinition;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using static Clay4Rhino.App.Settings;

namespace Clay4Rhino.Commands.Creation {
	[Guid("ba8b9691-2742-438f-8c54-b02fbf89feac")]
	[HotKeysDefinition.HotKeysDefinition("612A7477-C0A0-4814-9BAE-8C9AE8AF9ADB", DefaultModes.SingleAutoHide, UiCategory.Command, 1, typeof(ClayooCreateByCurveCommand), nameof(Hotkey), nameof(HotkeyIcon), nameof(HotkeyTitle), Keys.None, Keys.None)]
	public sealed class ClayooCreateByCurveCommand : ClayBaseCommand<CreateByCurveViewModel> {
		/// <summary>
		/// Cap choices mirrored between the command-line lists and the view model's CapStart and
		/// CapEnd.
		/// </summary>
		private CapMode _capStart;
		private CapMode _capEnd;

		private OptionDouble _distance;
		private OptionInteger _divisionsCurve;
		private OptionInteger _divisionsHeight;

		private Gumball1D2way _gimball1D2way;

		/// <summary>
		/// Kept on the instance between runs, so later runs reuse the last option values and only
		/// the profile curve, plane and normal are replaced.
		/// </summary>
		private CreateByCurveParameters _objBefore;
		private OptionToggle _bothSides;

		/// <summary>
		/// -1 until the lists are added; CommandLineNumberValue compares these with OptionIndex()
		/// to tell which cap list changed.
		/// </summary>
		private int _optionIndexCapStart = -1;
		private int _optionIndexCapEnd = -1;
		private static ClayooCreateByCurveCommand s_instance;

		public ClayooCreateByCurveCommand() => Instance = this;

		public static ClayooCreateByCurveCommand Instance { get => s_instance; set => s_instance = value; }

		public override string EnglishName => LocalizationGlobal.Localization.Common._ClayFromCurve;

		public override string LocalName => LocalizationGlobal.Localization.Localize._ClayFromCurve;

		public override bool ShowPanel => true;

		public static void Hotkey() => RunScriptHelper.Run("_-" + LocalizationGlobal.Localization.Common._ClayFromCurve, true);

		public static Bitmap HotkeyIcon(Guid guid) => ImageResources.ICO_CLAYOO_CREATE_CREATE_BY_CURVE;

		public static string HotkeyTitle(Guid guid) => LocalizationGlobal.Localization.Localize.cFromCurve;

		/// <summary>
		/// Options are cleared and added again on every call, so the stored cap list indices are
		/// refreshed each time.
		/// </summary>
		protected override void PopulateCommandLine() {
			_commandLine.ClearCommandOptions();

			_commandLine.AddOptionDouble(LocalizationGlobal.Localization.Localize.sDistance, ref _distance);
			_commandLine.AddOptionInteger(LocalizationGlobal.Localization.Localize.sSegments, ref _divisionsCurve);

			var id3 = _commandLine.AddOptionInteger(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSegments_Along), ref _divisionsHeight);
			_commandLine.AddOptionToggle(LocalizationGlobal.Localization.Localize.sSymmetry, ref _bothSides);

			// The list index is cast to and from CapMode, so the order of the localized pairs must
			// match the enum values.
			_optionIndexCapStart = _commandLine.AddOptionList(new LocalizeStringPair("CapStart", ToCommandLineName(LocalizationGlobal.Localization.Localize.sCap_Start)), LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int)_capStart);
			_optionIndexCapEnd = _commandLine.AddOptionList(new LocalizeStringPair("CapEnd", ToCommandLineName(LocalizationGlobal.Localization.Localize.sCap_End)), LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int)_capEnd);
			base.PopulateCommandLine();
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode) {
			if (base.RunCommand(doc, mode) == Result.Failure) {
				return Result.Failure;
			}

			// Fails when selection is cancelled or the object yields no curve.
			if (!TryGetObjRefPer(out var objRef, out var plane)) {
				Dispose();
				return Result.Failure;
			}

			if (_objBefore == null) {
				_objBefore = new CreateByCurveParameters(objRef.Curve(), plane);
			}
			else {
				_objBefore.ProfileCurve = objRef.Curve();
				_objBefore.ProfilePlane = plane;
				_objBefore.PlaneNormal = plane.Normal;
			}

			// The view model shares _objBefore and computes a first preview in its constructor.
			_viewModel = new CreateByCurveViewModel(ref _objBefore);

			InitCommandLine(HotkeyTitle(Guid.Empty));

			// InitParameter creates the option objects that PopulateCommandLine passes by ref, so
			// it has to run first.
			InitParameter(_viewModel.parameters);
			PopulateCommandLine();

			// The panel and gumball exist only in interactive runs; scripted runs change values
			// through the command-line options alone.
			if (mode == RunMode.Interactive) {
				ClayControlWpf.ShowHmi(new CreateByCurveView(_viewModel), HotkeyTitle(Guid.Empty), ImageResources.ICO_CLAYOO_CREATE_CREATE_BY_CURVE);

				SetupGumball(plane);
			}

			// Clearing FalseEvent lets panel edits flow back into the command-line options.
			_viewModel.PropertyChanged += ViewModelPropertyChanged;
			_viewModel.FalseEvent = false;

			RhinoDoc.ActiveDoc.Views.Redraw();

			var res = GetResult.NoResult;
			// Enter (Nothing) accepts the result and Cancel aborts; every other result keeps the
			// loop going.
			while (res != GetResult.Cancel && res != GetResult.Nothing) {
				res = _commandLine.Get();
				switch (res) {
					case GetResult.Option:
						CommandLineNumberValue();
						break;

					// Custom messages are posted by ViewModelPropertyChanged after a panel or
					// gumball edit; the gumball then takes the distance that handler copied into
					// _distance.
					case GetResult.CustomMessage:
						res = ProcessCustomMessage();
						if (_gimball1D2way != null) {
							_gimball1D2way.Distance = _distance.CurrentValue;
						}
						break;
				}

				RhinoDoc.ActiveDoc.Views.Redraw();
			}

			// Geometry is added only when the user accepts, and only the first clay object is
			// used.
			if (res == GetResult.Nothing) {
				if (_viewModel?.ClayObjects != null) {
					RhinoDoc.ActiveDoc.Objects.AddRhinoObject(_viewModel.ClayObjects[0]);
					if (Rhino.ApplicationSettings.HistorySettings.RecordingEnabled) {
						AddHistoryRecordForThis(objRef, _viewModel.ClayObjects[0]);
					}
				}
			}

			DisposeGimball();

			Dispose();
			return GetCommandResult(res);
		}

		/// <summary>
		/// Only records written with version 1, as in AddHistoryRecordForThis, can be replayed.
		/// </summary>
		protected override bool ReplayHistory(ReplayHistoryData replay) {
			if (replay.HistoryVersion != 1) {
				return false;
			}

			if (!Get(replay, out var oldObject, out var model)) {
				return false;
			}

			var result = ReplayStateFactory.Compute(model);
			if (result.HasError) {
				RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize._ClayFromCurve + ": " + LocalizationGlobal.Localization.Localize.sRecord_History_Error + " " + result.ErrorMessage);
				return false;
			}

			var newObject = ClayMeshBuilder.CreateClayObject(result.Clays[0], SelectionCallback.Instance.DominantVisualization, ClaySettings.SmoothLevel, null);

			// The old object's Id flag is cleared during Replace, then the new object takes over
			// ClayGuid so it stays linked to the same hidden history point.
			oldObject.IsIdAssigned = false;
			_ = RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(oldObject.Id), newObject);

			newObject.ClayGuid = oldObject.ClayGuid;
			newObject.IsIdAssigned = true;

			//add point for gumball
			replay.Results[0].UpdateToPoint(model.ProfileCurve.PointAtStart, null);

			return true;
		}

		/// <summary>
		/// Reads the same slots GetInputs writes: 0 curve, 2 PointCount, 3 StartIndex, 4 Margin, 6
		/// LastIndex, 7 SelectedIndex, 8 IsSelected, plus 9 for the clay object's id.
		/// </summary>
		private bool Get(ReplayHistoryData replay, out Clay4Rhino.DocObjects.ClayObjectBase m, out CreateByCurveParameters model) {
			m = null;
			model = null;

			var curve = replay.GetRhinoObjRef(0).Curve();
			if (curve == null) {
				return false;
			}

			_ = replay.TryGetGuid(9, out var id);

			m = RhinoDoc.ActiveDoc.Objects.Find(id) as ClayObjectBase;
			if (m == null) {
				return false;
			}

			// Uses the same plane fallback as TryGetObjRefPer.
			if (!curve.IsPlanar() || !curve.TryGetPlane(out var plane)) {
				plane = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
			}

			model = new CreateByCurveParameters(curve, plane);

			// PointCount keeps the constructor's value when slot 2 is absent.
			if (replay.TryGetInt(2, out var d2)) {
				model.PointCount = d2;
			}

			_ = replay.TryGetInt(3, out model.StartIndex);
			_ = replay.TryGetDouble(4, out model.Margin);
			_ = replay.TryGetInt(6, out model.LastIndex);
			_ = replay.TryGetInt(7, out model.SelectedIndex);
			_ = replay.TryGetBool(8, out model.IsSelected);

			return true;
		}

		/// <summary>
		/// The history record is attached to a point at the curve start, not to the clay object;
		/// the clay object stores that point's id in ClayGuid.
		/// </summary>
		private void AddHistoryRecordForThis(ObjRef cp, ClayObjectBase m) {
			var historyRecord = new HistoryRecord(this, 1);
			GetInputs(historyRecord, cp, _viewModel.parameters);

			// Slot 9 lets Get find the clay object to replace during replay.
			_ = historyRecord.SetGuid(9, m.Id);

			//the only record about clay
			var id = RhinoDoc.ActiveDoc.Objects.AddPoint(cp.Curve().PointAtStart, null, historyRecord, false);
			((ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(m.Id)).ClayGuid = id;
			((ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(m.Id)).IsIdAssigned = true;

			_ = RhinoDoc.ActiveDoc.Objects.Hide(id, true);
		}

		private void GetInputs(HistoryRecord historyRecord, ObjRef cp, CreateByCurveParameters model) {
			_ = historyRecord.SetObjRef(0, cp);
			_ = historyRecord.SetInt(2, model.PointCount);
			_ = historyRecord.SetInt(3, model.StartIndex);
			_ = historyRecord.SetDouble(4, model.Margin);
			_ = historyRecord.SetInt(6, model.LastIndex);
			_ = historyRecord.SetInt(7, model.SelectedIndex);
			_ = historyRecord.SetBool(8, model.IsSelected);
		}

		private void DisposeGimball() {
			_gimball1D2way?.Dispose();
			_gimball1D2way = null;
		}

		private void SetupGumball(Plane plane) {
			_gimball1D2way = new Gumball1D2way(plane.Origin, plane.Normal);
			_gimball1D2way.OnDragging -= GimballOnDragging;

			// The gumball starts at the current distance so that the first drag continues from it.
			_gimball1D2way.Distance = _viewModel.Distance;
			_gimball1D2way.OnDragging += GimballOnDragging;
			_gimball1D2way.Enabled = true;
		}

		private bool TryGetObjRefPer(out ObjRef objRef, out Plane test) {
			test = Plane.Unset;
			if (RhinoGet.GetOneObject(LocalizationGlobal.Localization.Localize.sSelect_a_Curve, false, ObjectType.Curve, out objRef) != Result.Success) {
				return false;
			}

			if (objRef.Curve() == null) {
				return false;
			}

			if (!objRef.Curve().IsPlanar() || !objRef.Curve().TryGetPlane(out test)) {
				test = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
			}

			return true;
		}

		/// <summary>
		/// Setting Distance raises PropertyChanged, so ViewModelPropertyChanged updates _distance
		/// and posts a message that wakes the command-line loop.
		/// </summary>
		private void GimballOnDragging(object sender, EventArgs e) {
			_viewModel.Distance = _gimball1D2way.Distance;
		}

		/// <summary>
		/// Margin maps to the distance option (lower limit 0), PointCount and StartIndex to the two
		/// segment counts (lower limit 1), IsSelected to the symmetry toggle, and SelectedIndex and
		/// LastIndex to the caps.
		/// </summary>
		private void InitParameter(CreateByCurveParameters parameter) {
			_distance = new OptionDouble(parameter.Margin, true, 0d);
			_divisionsCurve = new OptionInteger(parameter.PointCount, true, 1);
			_divisionsHeight = new OptionInteger(parameter.StartIndex, true, 1);
			_bothSides = new OptionToggle(parameter.IsSelected, StringTable.GetString(14413), StringTable.GetString(14420));

			_capStart = CapModeConverter.GetCapModeValue(parameter.SelectedIndex);
			_capEnd = CapModeConverter.GetCapModeValue(parameter.LastIndex);
		}

		private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
			// FalseEvent is set while CommandLineNumberValue writes into the view model, so those
			// writes are not echoed back.
			if (_viewModel == null || _viewModel.FalseEvent) {
				return;
			}

			_capStart = _viewModel.CapStart;
			_capEnd = _viewModel.CapEnd;
			_distance.CurrentValue = _viewModel.Distance;

			_divisionsCurve.CurrentValue = _viewModel.DivisionsCurve;
			_divisionsHeight.CurrentValue = _viewModel.DivisionsHeight;
			_bothSides.CurrentValue = _viewModel.BothSides;
			// The posted message makes _commandLine.Get return CustomMessage so the loop redraws.
			GetBaseClass.PostCustomMessage(e.PropertyName);
		}

		private void CommandLineNumberValue() {
			var index = _commandLine.OptionIndex();

			// The previous FalseEvent value is restored before DivisionsHeight is set, so that
			// last setter raises a handled event which copies every value back into the options
			// and posts a message.
			var test = _viewModel.FalseEvent;
			_viewModel.FalseEvent = true;

			_viewModel.Distance = _distance.CurrentValue;

			_viewModel.BothSides = _bothSides.CurrentValue;
			// Only the list that was just changed is read; the other cap keeps its stored value.
			if (index == _optionIndexCapStart) {
				_capStart = (CapMode)_commandLine.Option().CurrentListOptionIndex;
			}

			_viewModel.CapStart = _capStart;

			if (index == _optionIndexCapEnd) {
				_capEnd = (CapMode)_commandLine.Option().CurrentListOptionIndex;
			}

			_viewModel.CapEnd = _capEnd;

			_viewModel.DivisionsCurve = _divisionsCurve.CurrentValue;
			_viewModel.FalseEvent = test;

			_viewModel.DivisionsHeight = _divisionsHeight.CurrentValue;
		}
	}
}
