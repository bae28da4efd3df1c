/*
 * Implements a Rhino command that builds one clay object between two open curves, plus the history
 * replay that rebuilds it when those curves change. RunCommand asks for two curves and loads them
 * into a parameters object that is kept across runs. It wraps that object in a
 * CreateBy2CurvesViewModel that computes a preview, then loops on the command line. Options and
 * view model are kept in step both ways: TearDown copies option values into the view model, and
 * _viewModel_PropertyChanged copies view-model values back and posts a custom message to the loop.
 * On Enter the first computed clay object is added, and when history recording is on,
 * PopulateHistory and GetSettingsFromHistory write and read the same numbered keys.
 */
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;
using ClayKernel.Parameters;
using Gumballs;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;

namespace Clay4Rhino.Commands.Creation
{
	#region Command

	[System.Runtime.InteropServices.Guid("ca9a3c4e-4774-413e-9aae-4d72bcc473f0")]
	[HotKeysDefinition.HotKeysDefinition("EEDF787D-266D-4FFF-9880-263785BD9FDF", HotKeysDefinition.DefaultModes.NOT_PRESENT, HotKeysDefinition.UiCategory.RIBBON_MODELLING, 2, typeof(ClayCreateBy2Curves), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
	public sealed class ClayCreateBy2Curves : ClayBaseCommand<CreateBy2CurvesViewModel>
	{
		#region Singleton

		/// <summary>
		/// Holds the most recently constructed command; the constructor overwrites it and Instance
		/// returns it.
		/// </summary>
		private static ClayCreateBy2Curves _instance;
		public ClayCreateBy2Curves()
		{
			_instance = this;
		}
		public static ClayCreateBy2Curves Instance
		{
			get { return _instance; }
		}

		#endregion

		#region Properties 

		public override string EnglishName
		{
			get { return Localization.Common._ClayFrom2Curves; }
		}
		public override string LocalName
		{
			get { return Localization.Localize._ClayFrom2Curves; }
		}
		public override bool ShowPanel
		{
			get { return true; }
		}

		#endregion

		#region Runtime Settings

		/// <summary>
		/// Cap choices kept as enum values here, while the parameters store them as integers
		/// converted through CapModeConverter.
		/// </summary>
		private CapMode _capModeStart;
		private CapMode _capModeEnd;
		/// <summary>
		/// Created on the first run and reused afterwards, so a later run starts from the values
		/// left by the previous one; the view model writes into this same object.
		/// </summary>
		private CreateBy2CurvesParameters _parameters;

		#endregion

		#region Command Line Option

		private OptionInteger _optionDivisions;
		private OptionInteger _optionSides;
		private OptionDouble _optionHeight;
		/// <summary>
		/// Positions returned by AddOptionList, compared with the picked option's index in TearDown
		/// to tell which cap list was chosen.
		/// </summary>
		private int _capModeStartOptionIndex;
		private int _capModeEndOptionIndex;
		private OptionToggle _optionSymmetry;
		private OptionToggle _optionFlipCurve1;
		private OptionToggle _optionFlipCurve2;

		#endregion

		#region Hotkey

		public static void Hotkey()
		{
			// The leading "_-" runs the English, command-line (dash) form of the command.
			RunScriptHelper.Run("_-" + Localization.Common._ClayFrom2Curves, true, "");
		}

		public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
		{
			return ImageResources.ICO_CLAYOO_CREATE_CREATE_BY_2_CURVES;
		}

		public static string HotkeyTitle(Guid guid)
		{
			return Localization.Localize.cFrom2Curves;
		}

		#endregion

		#region Computing

		protected override void PopulateCommandLine()
		{
			// Options are cleared and re-added on every call, so the stored cap-list positions are
			// refreshed each time.
			_commandLine.ClearCommandOptions();
			_commandLine.AddOptionDouble(Localization.Localize.sDistance, ref _optionHeight);
			int optionDivisionsOptionIndex = _commandLine.AddOptionInteger(Localization.Localize.sSegments, ref _optionDivisions);
			int optionSidesOptionIndex = _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments_Along), ref _optionSides);
			int optionSymmetryOptionIndex = _commandLine.AddOptionToggle(Localization.Localize.sSymmetry, ref _optionSymmetry);
			int optionFlipCurveOptionIndex = _commandLine.AddOptionToggle(ToCommandLineName(Localization.Localize.sFlip_Curve), ref _optionFlipCurve1);
			// The enum value is passed as the list's current position, and TearDown casts a picked
			// position back to CapMode, so list order and enum values are treated as the same
			// numbers.
			_capModeStartOptionIndex = _commandLine.AddOptionList(new LocalizeStringPair("CapModeStart", ToCommandLineName(Localization.Localize.sCap_Start)), (IEnumerable<LocalizeStringPair>)LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int)_capModeStart);
			_capModeEndOptionIndex = _commandLine.AddOptionList(new LocalizeStringPair("CapModeEnd", ToCommandLineName(Localization.Localize.sCap_End)), (IEnumerable<LocalizeStringPair>)LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int)_capModeEnd);
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			if (base.RunCommand(doc, mode) == Result.Failure) return Result.Failure;
			// Anything other than exactly two selected curves ends the command with Failure after
			// Dispose.
			if (!GetInput(out var objRefOne, out var objRefTwo))
			{
				Dispose();
				return Result.Failure;
			}

			if (_parameters == null)
			{
				_parameters = new CreateBy2CurvesParameters(objRefOne.Curve(), objRefTwo.Curve());
			}
			else
			{
				_parameters.SetCurves(objRefOne.Curve(), objRefTwo.Curve());
			}

			// Checked after the curves are loaded into _parameters; if either curve is closed a
			// message is printed and no view model is created.
			if (objRefOne.Curve().IsClosed || objRefTwo.Curve().IsClosed)
			{
				RhinoApp.WriteLine(string.Format(Localization.Localize.sIf_you_choose_closed_curves, Localization.Localize._ClayLoft));
				Dispose();
				return Result.Failure;
			}

			//Create a viewmodel for the command options
			_viewModel = new CreateBy2CurvesViewModel(ref _parameters);
			InitCommandLine(HotkeyTitle(Guid.Empty));//The command hasn't run, so we don't get an input guid, so we just pass empty

			//Make options from saved properties
			PopulateOptionsFromProperties(_viewModel.Parameters);
			// Must follow PopulateOptionsFromProperties, because the Add calls take the option
			// fields by ref and those fields are created there.
			PopulateCommandLine();

			//Only show the panel when running interactively
			if (mode == RunMode.Interactive)
			{
				//Initialize the UI panel with this command and associated viewmodel
				ClayControlWpf.ShowHmi(new Commands.Creation.CreateBy2Curves.CreateBy2CurvesView(_viewModel), HotkeyTitle(Guid.Empty), ImageResources.ICO_CLAYOO_CREATE_CREATE_BY_2_CURVES);
			}

			//Update the display every time the viewmodel recomputes
			_viewModel.PropertyChanged += _viewModel_PropertyChanged;

			//The first time the geometry will be updated, we want it to go through the undo stack
			_viewModel.FalseEvent = false;

			//If we're in non-interactive mode, we need to update things/show the buffer before prompting for input
			RhinoDoc.ActiveDoc.Views.Redraw();

			GetResult getResult = GetResult.NoResult;
			while (getResult != GetResult.Cancel && getResult != GetResult.Nothing) //User didn't press Esc or Enter
			{
				getResult = _commandLine.Get();
				switch (getResult)
				{
					// Picking any option pushes every option value into the view model, not only
					// the one that was picked.
					case GetResult.Option:
						TearDown();
						break;
					case GetResult.CustomMessage:
						// The returned value replaces getResult, so handling a posted message can
						// also end the loop.
						getResult = ProcessCustomMessage();
						break;
				}

				RhinoDoc.ActiveDoc.Views.Redraw();
			}

			if (getResult == GetResult.Nothing) //The user pressed Enter
			{
				if (_viewModel?.ClayObjects != null)
				{
					// Only the first computed clay object is added to the document.
					RhinoDoc.ActiveDoc.Objects.AddRhinoObject((ClayObjectBase)_viewModel.ClayObjects[0]);
					if (Rhino.ApplicationSettings.HistorySettings.RecordingEnabled)
					{
						RecordHistory(objRefOne, objRefTwo, (ClayObjectBase)_viewModel.ClayObjects[0]);
					}
				}
			}

			// Reached on every way out of the loop, whether Enter, Esc or a result from
			// ProcessCustomMessage.
			Dispose();
			return GetCommandResult(getResult);
		}

		private void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// TearDown sets FalseEvent while it writes option values, so this early return keeps
			// those values from being copied straight back.
			if (_viewModel == null || _viewModel.FalseEvent)
				return;

			_optionDivisions.CurrentValue = _viewModel.Divisions;
			_optionSides.CurrentValue = _viewModel.Sides;
			_optionHeight.CurrentValue = _viewModel.Height;
			// Cap modes go into the enum fields instead of options, because PopulateCommandLine
			// reads the lists' current positions from these fields.
			_capModeStart = _viewModel.CapStart;
			_capModeEnd = _viewModel.CapEnd;
			_optionSymmetry.CurrentValue = _viewModel.Symmetry;
			_optionFlipCurve1.CurrentValue = _viewModel.FlipCurve1;
			_optionFlipCurve2.CurrentValue = _viewModel.FlipCurve2;

			GetBaseClass.PostCustomMessage(e.PropertyName); //Handled as a custom message in the command loop
		}

		private bool GetInput(out ObjRef objRefCrv1, out ObjRef objRefCrv2)
		{
			objRefCrv1 = null;
			objRefCrv2 = null;

			// Select two curves to operate on
			Rhino.DocObjects.ObjRef[] objRefs;
			RhinoGet.GetMultipleObjects(Localization.Localize.sSelect_two_curves,false, Rhino.DocObjects.ObjectType.Curve, out objRefs);
			// Success is judged from the returned array alone: it must be non-null with exactly
			// two entries, and the first entry becomes curve one.
			if (objRefs == null || objRefs.Length != 2)
				return false;

			objRefCrv1 = objRefs[0];
			objRefCrv2 = objRefs[1];

			return true;
		}
		private void PopulateOptionsFromProperties(CreateBy2CurvesParameters parameters)
		{
			// Divisions and sides get a lower limit of 1 and height a lower limit of 0; the
			// toggles show No when off and Yes when on. The pairings follow the view model:
			// Symmetry reads UseCurveDirection, FlipCurve1 reads IsSymmetric and FlipCurve2 reads
			// IsFlipped.
			_optionDivisions = new OptionInteger(parameters.SegmentCount, true, 1);
			_optionSides = new OptionInteger(parameters.PointCount, true, 1);
			_optionHeight = new OptionDouble(parameters.StartParameter, true, 0);
			_optionSymmetry = new OptionToggle(parameters.UseCurveDirection, Localization.Localize.sNo, Localization.Localize.sYes);
			_capModeStart = CapModeConverter.GetCapModeValue(parameters.StartIndex);
			_capModeEnd = CapModeConverter.GetCapModeValue(parameters.EndIndex);
			_optionFlipCurve1 = new OptionToggle(parameters.IsSymmetric, Localization.Localize.sNo, Localization.Localize.sYes);
			_optionFlipCurve2 = new OptionToggle(parameters.IsFlipped, Localization.Localize.sNo, Localization.Localize.sYes);
		}
		void TearDown()
		{
			// FalseEvent is set while the values are written so the change handler returns early;
			// the saved value is restored before Symmetry, so that last assignment can raise an
			// unsuppressed change when FalseEvent was false.
			bool falseEvent = _viewModel.FalseEvent;
			_viewModel.FalseEvent = true;

			//Update the viewmodel
			_viewModel.Divisions = _optionDivisions.CurrentValue;
			_viewModel.Sides = _optionSides.CurrentValue;
			_viewModel.Height = _optionHeight.CurrentValue;

			// OptionIndex is compared with the stored list positions; if neither cap list was
			// picked, the current fields are written back unchanged.
			if (_capModeStartOptionIndex == _commandLine.OptionIndex())//Check if the user picked the cap mode start
				_capModeStart = (CapMode)_commandLine.Option().CurrentListOptionIndex;

			//Check if the user changed the cap mode by any other means
			_viewModel.CapStart = _capModeStart;

			if (_capModeEndOptionIndex == _commandLine.OptionIndex())//Check if the user picked the cap mode end
				_capModeEnd = (CapMode)_commandLine.Option().CurrentListOptionIndex;

			// Check if the user changed the cap mode by any other means
			_viewModel.CapEnd = _capModeEnd;

			_viewModel.FlipCurve1 = _optionFlipCurve1.CurrentValue;
			_viewModel.FlipCurve2 = _optionFlipCurve2.CurrentValue;
			_viewModel.FalseEvent = falseEvent;
			_viewModel.Symmetry = _optionSymmetry.CurrentValue;
		}

		protected override bool ReplayHistory(ReplayHistoryData replay)
		{
			// Must equal the version given to HistoryRecord in RecordHistory; records with any
			// other version are not replayed.
			if (2 != replay.HistoryVersion)
				return false;

			//Get data from history playback
			if (!GetSettingsFromHistory(replay, out var clayObject, out var parameters))
				return false;

			// Same computation the view model's Compute runs, here on parameters rebuilt from the
			// record.
			ComputeResult result = ReplayStateFactory.Compute(parameters);
			if (result.HasError)
			{
				RhinoApp.WriteLine(Localization.Localize._ClayFrom2Curves + Localization.Localize.sRecord_History + Localization.Localize.sRecord_History_Error + result.ErrorMessage);
				return false;
			}

			var clayResult = ClayMeshBuilder.CreateClayObject(result.Clays[0], SelectionCallback.Instance.DominantVisualization, ClaySettings.SmoothLevel, null);

			// IsIdAssigned is cleared before Replace and set on the new object afterwards, and the
			// new object keeps the old ClayGuid, which RecordHistory pointed at the hidden point.
			clayObject.IsIdAssigned = false;
			bool success = RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(clayObject.Id), clayResult);

			clayResult.ClayGuid = clayObject.ClayGuid;
			clayResult.IsIdAssigned = true;

			// Moves the replay's first result, the hidden point added by RecordHistory, to the
			// start of the new first curve.
			replay.Results[0].UpdateToPoint(parameters.FirstCurve.PointAtStart, null);

			return true;
		}

		bool GetSettingsFromHistory(ReplayHistoryData replay, out ClayObjectBase clayBaseObject, out CreateBy2CurvesParameters parameters)
		{
			clayBaseObject = null;
			parameters = null;

			Curve curveOne = replay.GetRhinoObjRef(0).Curve();
			Curve curveTwo = replay.GetRhinoObjRef(1).Curve();
			if (curveOne == null || curveTwo == null)
			{
				return false;
			}
			// Key 9 holds the clay object id written by RecordHistory; if no ClayObjectBase is
			// found for it, replay stops with false.
			bool foundId = replay.TryGetGuid(9, out var geometryId);

			clayBaseObject = RhinoDoc.ActiveDoc.Objects.Find(geometryId) as ClayObjectBase;
			if (clayBaseObject == null)
			{
				return false;
			}

			parameters = new CreateBy2CurvesParameters(curveOne, curveTwo);
			// These keys must match PopulateHistory: 2 sides, 3 divisions, 5 height, 6 end cap, 7
			// start cap, 8 symmetry, 10 and 11 the flips of curve one and two.
			replay.TryGetInt(2, out parameters.PointCount);
			bool gotDiv = replay.TryGetInt(3, out parameters.SegmentCount);
			replay.TryGetDouble(5, out parameters.StartParameter);
			replay.TryGetInt(6, out parameters.EndIndex);
			replay.TryGetInt(7, out parameters.StartIndex);
			replay.TryGetBool(8, out parameters.UseCurveDirection);
			replay.TryGetBool(10, out parameters.IsSymmetric);
			replay.TryGetBool(11, out parameters.IsFlipped);

			return true;
		}

		void RecordHistory(ObjRef objRefOne, ObjRef objRefTwo, ClayObjectBase clayObject)
		{
			// Version 2 is the value ReplayHistory requires before replaying.
			HistoryRecord historyRecord = new HistoryRecord(this, 2);

			PopulateHistory(historyRecord, objRefOne, objRefTwo, _viewModel.Parameters);
			historyRecord.SetGuid(9, clayObject.Id);

			//https://discourse.mcneel.com/t/recordhistory-replace-add/75818/1
			//We need to add a dummy point object to start, so that the command undoes in the correct order
			var pointid = RhinoDoc.ActiveDoc.Objects.AddPoint(objRefOne.Curve().PointAtStart, null, historyRecord, false);
			(RhinoDoc.ActiveDoc.Objects.Find(clayObject.Id) as ClayObjectBase).ClayGuid = pointid;
			(RhinoDoc.ActiveDoc.Objects.Find(clayObject.Id) as ClayObjectBase).IsIdAssigned = true;
			// The clay object's ClayGuid now refers to this point, which is hidden; ReplayHistory
			// later moves it and copies the ClayGuid onto the replacement.
			var hideid = RhinoDoc.ActiveDoc.Objects.Hide(pointid, true);
		}
		void PopulateHistory(HistoryRecord historyRecord, ObjRef objRefOne, ObjRef objRefTwo, CreateBy2CurvesParameters parameters)
		{
			// Slots 0 and 1 hold the two curves, read back with GetRhinoObjRef; the other numbers
			// are the keys listed in GetSettingsFromHistory, with 9 set separately by
			// RecordHistory.
			historyRecord.SetObjRef(0, objRefOne);
			historyRecord.SetObjRef(1, objRefTwo);
			historyRecord.SetInt(2, parameters.PointCount);
			historyRecord.SetInt(3, parameters.SegmentCount);
			bool gotCap0 = historyRecord.SetDouble(5, parameters.StartParameter);
			bool gotCap1 = historyRecord.SetInt(6, parameters.EndIndex);
			bool gotCap = historyRecord.SetInt(7, parameters.StartIndex);
			bool gotSym = historyRecord.SetBool(8, parameters.UseCurveDirection);
			historyRecord.SetBool(10, parameters.IsSymmetric);
			historyRecord.SetBool(11, parameters.IsFlipped);
		}
		#endregion
	}
	#endregion
}
