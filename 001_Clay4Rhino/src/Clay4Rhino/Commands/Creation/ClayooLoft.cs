/*
 * Runs an interactive loft: the user picks at least two curves in order, which feed a reusable
 * CurveBlend, and the command then loops on the command line until Enter or Cancel. While it
 * loops, command-line options and a LoftViewModel shown in the Clay panel mirror each other, and
 * gumballs on each curve let the user flip open curves or move the seam of closed ones. On Enter
 * the view model's first clay object is added to the document. With history recording on, the
 * source curves and blend settings go into a HistoryRecord on a hidden point, and ReplayHistory
 * rebuilds and replaces the mesh from that record.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using static Clay4Rhino.App.Settings;

namespace Clay4Rhino.Commands.Creation
{
	[System.Runtime.InteropServices.Guid("c8ca155d-71ae-40e9-8e10-b8bc58ad9273")]
	[HotKeysDefinition.HotKeysDefinition("B6BFC63A-C149-4894-99F9-18E206A2FDD2", DefaultModes.Design, UiCategory.Creation, 3, typeof(ClayooLoft), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
	public sealed class ClayooLoft : ClayBaseCommand<LoftViewModel>
	{
		/// <summary>
		/// Set by the constructor, so Instance returns the most recently constructed command.
		/// </summary>
		private static ClayooLoft sm_Instance;
		/// <summary>
		/// Cap modes are seeded from the blend's FirstIndex and LastIndex in InitOptions and then
		/// kept in step with the view model's CapStart and CapEnd.
		/// </summary>
		private CapMode m_capStart;
		private CapMode m_capEnd;
		private OptionToggle optToggle_Close;
		private OptionInteger optInt_Divisions;
		private OptionInteger optInt_Steps;
		/// <summary>
		/// One gumball per entry of _viewModel.Curves, in the same order; the drag handlers find
		/// their curve by the gumball's index in this list. It exists only while the panel is open.
		/// </summary>
		private List<GumballOnCurve> m_dic_curves_ends_tweak_objs;
		/// <summary>
		/// Indexes returned by AddOptionList, compared with OptionIndex() to tell which cap list
		/// the user changed.
		/// </summary>
		private int _iCapStartOption;
		private int _iCapEndOption;
		/// <summary>
		/// Kept across runs: later runs call SetCurves on the same instance.
		/// </summary>
		private CurveBlend _clayLoft;

		public ClayooLoft()
		{
			sm_Instance = this;
		}

		public static ClayooLoft Instance => sm_Instance;

		public override string EnglishName => Localization.Common._ClayLoft;

		public override string LocalName => Localization.Localize._ClayLoft;

		public override bool ShowPanel => true;

		public static void Hotkey()
		{
			// The "_-" prefix runs the English, command-line form of the command.
			RunScriptHelper.Run(script:"_-" + Localization.Common._ClayLoft, echo:true);
		}

		public static Bitmap HotkeyIcon(Guid guid) => ImageResources.ICO_CLAYOO_CREATE_LOFT;

		public static string HotkeyTitle(Guid guid) => Localization.Localize.cLoft;

		protected override void PopulateCommandLine()
		{
			// Reads the option fields by ref, so InitOptions must have created them first.
			_commandLine.ClearCommandOptions();
			_commandLine.AddOptionInteger(Localization.Localize.sSegments, ref optInt_Divisions);
			int stepsOption = _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments_Along), ref optInt_Steps);
			_commandLine.AddOptionToggle(Localization.Localize.sType, ref optToggle_Close);
			_iCapStartOption = _commandLine.AddOptionList(new Rhino.UI.LocalizeStringPair("sCap", ToCommandLineName(Localization.Localize.sCap_Start)),
				LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int)m_capStart);
			_iCapEndOption = _commandLine.AddOptionList(new Rhino.UI.LocalizeStringPair("sCap-End", ToCommandLineName(Localization.Localize.sCap_End)),
				LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int)m_capEnd);
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			if (base.RunCommand(doc, mode) != Result.Success)
			{
				return Result.Failure;
			}

			// Select guide curves
			Result getRes = RhinoGet.GetMultipleObjects(Localization.Localize.sSelect_curves_in_order, acceptNothing:false, ObjectType.Curve, out ObjRef[] objRefs);
			// A null array means selection ended without objects, so the command stops before any
			// option setup.
			if (objRefs == null)
			{
				Dispose();
				return Result.Failure;
			}

			if (objRefs.Length < 2)
			{
				RhinoApp.WriteLine(Localization.Localize.sYou_must_select_at_least_2_curves);
				Dispose();
				return Result.Failure;
			}

			// Only references that resolve to a curve are kept.
			var curves = objRefs
				.Where(predicate:objRef => objRef.Curve() != null)
				.Select(selector:objRef => objRef.Curve())
				.ToList();

			// Create the curve blend and set options
			if (_clayLoft == null)
			{
				_clayLoft = new CurveBlend(curves);
			}
			else
			{
				_clayLoft.SetCurves(curves);
			}

			// Order matters: InitOptions reads the blend set just above, and PopulateCommandLine
			// registers the option objects InitOptions creates.
			InitCommandLine(prompt:Localization.Localize.cLoft);
			InitOptions(clayLoft:_clayLoft);
			PopulateCommandLine();

			// The view model wraps the same CurveBlend, passed by ref.
			_viewModel = new LoftViewModel(ref _clayLoft);

			// Add a LoftView for this view model as a tab of the Clay panel
			if (mode == RunMode.Interactive)
			{
				ClayControlWpf.ShowHmi(view:new LoftView(viewModel:_viewModel), title:Localization.Localize.cLoft, icon:ImageResources.ICO_CLAYOO_CREATE_LOFT);
				OnPanelOpen(isPanelOpen:true);
			}

			// FalseEvent starts false, so edits made in the panel propagate to the command line.
			_viewModel.PropertyChanged += ViewModel_PropertyChanged;
			_viewModel.FalseEvent = false;
			_viewModel.Steps = optInt_Steps.CurrentValue;

			GetResult get_result = GetResult.NoResult;

			while (get_result != GetResult.Cancel && get_result != GetResult.Nothing)
			{
				get_result = _commandLine.Get();

				// A Custom Menu Option or custom value button was clicked or value was entered
				if (get_result == GetResult.Option)
				{
					// FalseEvent is raised while command-line values are pushed into the view
					// model, so ViewModel_PropertyChanged ignores the resulting notifications
					// instead of posting messages back; the earlier value is restored afterwards.
					// CapEnd is assigned after the restore.
					bool falseEvent = _viewModel.FalseEvent;
					_viewModel.FalseEvent = true;
					_viewModel.Divisions = optInt_Divisions.CurrentValue;
					_viewModel.Steps = optInt_Steps.CurrentValue;
					_viewModel.Closed = optToggle_Close.CurrentValue;

					// Only the list option that was actually clicked changes its cap mode; any
					// other option keeps the stored value.
					if (_commandLine.OptionIndex() == _iCapStartOption)
					{
						m_capStart = (CapMode)_commandLine.Option().CurrentListOptionIndex;
					}

					_viewModel.CapStart = m_capStart;

					if (_commandLine.OptionIndex() == _iCapEndOption)
					{
						m_capEnd = (CapMode)_commandLine.Option().CurrentListOptionIndex;
					}

					_viewModel.FalseEvent = falseEvent;

					_viewModel.CapEnd = m_capEnd;
				}
				else if (get_result == GetResult.CustomMessage)
				{
					// Custom messages come from ViewModel_PropertyChanged; the result returned
					// here replaces get_result and can itself end the loop.
					get_result = ProcessCustomMessage();
				}
			}

			// if a new object is not created (user canceled operation or for another reason) viewModel.ClayObjects doesn't exist
			if (get_result == GetResult.Nothing)
			{
				// get output object from view model
				if (_viewModel?.ClayObjects != null)
				{
					RhinoDoc.ActiveDoc.Objects.AddRhinoObject((CustomMeshObject)_viewModel.ClayObjects[0]);

					if (HistorySettings.RecordingEnabled)
					{
						// Runs after the object is added, because SaveHistory looks the object up
						// in the document by its Id.
						SaveHistory(objRefs:objRefs, clayLoft:(ClayObjectBase)_viewModel.ClayObjects[0]);
					}
				}
			}

			// Cleaning
			if (mode == RunMode.Interactive)
			{
				OnPanelOpen(isPanelOpen:false);
			}

			Dispose();

			_commandLine.Dispose();

			return GetCommandResult(getResult:get_result);
		}

		private void InitOptions(CurveBlend clayLoft)
		{
			// The true flag with a limit of 1 gives both integer options a lower bound of 1.
			optInt_Divisions = new OptionInteger(clayLoft.MaxPointCount, true, 1);
			optInt_Steps = new OptionInteger(clayLoft.DefaultSampleCount, true, 1);
			// Off shows the "Regular" label, on shows "Close".
			optToggle_Close = new OptionToggle(clayLoft.IsClosed, Localization.Localize.sRegular, Localization.Localize.sClose);
			m_capStart = CapModeConverter.GetCapModeValue(clayLoft.FirstIndex);
			m_capEnd = CapModeConverter.GetCapModeValue(clayLoft.LastIndex);
		}

		/// <summary>
		/// Mirrors panel edits into the command-line options, then posts the property name as a
		/// custom message so the pending Get() returns CustomMessage.
		/// </summary>
		private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (_viewModel.FalseEvent)
			{
				return;
			}

			optInt_Divisions.CurrentValue = _viewModel.Divisions;
			optInt_Steps.CurrentValue = _viewModel.Steps;
			optToggle_Close.CurrentValue = _viewModel.Closed;
			m_capStart = _viewModel.CapStart;
			m_capEnd = _viewModel.CapEnd;

			GetBaseClass.PostCustomMessage(e.PropertyName);
		}

		private void OnPanelOpen(bool isPanelOpen)
		{
			if (isPanelOpen)
			{
				// Open curves get a gumball without a start parameter, and rebuilding it reverses
				// the curve. Closed curves get one placed at their start parameter, and dragging
				// it moves the seam. Each gumball works on a duplicate, so the view model's curves
				// change only through the handlers.
				m_dic_curves_ends_tweak_objs = new List<GumballOnCurve>();
				foreach (Curve curve in _viewModel.Curves)
				{
					if (!curve.IsClosed)
					{
						var start_obj = new GumballOnCurve(curve.DuplicateCurve()) {ShowDirection = true, Active = false, Enabled = true};
						start_obj.CurveRebuilt += OpenOnEndTweaked;

						m_dic_curves_ends_tweak_objs.Add(start_obj);
						continue;
					}

					// The closest point to the curve's own start yields the parameter of its seam.
					curve.ClosestPoint(curve.PointAtStart, out double curve_start_t);
					var close_obj = new GumballOnCurve(curve.DuplicateCurve(), curve_start_t) {Enabled = true, ShowDirection = true};
					close_obj.CurveRebuilt += OpenOnEndTweaked;
					close_obj.Dragged += ClosedCurveTweaked;

					m_dic_curves_ends_tweak_objs.Add(close_obj);
				}
			}
			else
			{
				foreach (GumballOnCurve tweak_obj in m_dic_curves_ends_tweak_objs)
				{
					// Each gumball is disabled before being disposed, and the list is dropped so a
					// later open builds a fresh one.
					tweak_obj.Enabled = false;
					tweak_obj.Dispose();
				}

				m_dic_curves_ends_tweak_objs.Clear();
				m_dic_curves_ends_tweak_objs = null;
			}
		}

		private void ClosedCurveTweaked(object sender, EventArgs e)
		{
			var gumball = sender as GumballOnCurve;

			// The gumball's list position equals its curve's position in _viewModel.Curves.
			int curve_index = m_dic_curves_ends_tweak_objs.IndexOf(item:gumball);
			Rhino.Geometry.Curve curve = _viewModel.Curves[index:curve_index];

			if (curve.IsClosed)
			{
				if (gumball != null)
				{
					Rhino.Geometry.Interval domain = curve.Domain;
					// The seam is stored normalized. For example, a domain of [0, 10] and a
					// gumball parameter of 2.5 give 0.25.
					double param = domain.NormalizedParameterAt(gumball.CurveParameter);
					_viewModel.model.Parameters[curve_index] = param;
				}
			}

			// Divisions is written back from the option after the seam change.
			_viewModel.Divisions = optInt_Divisions.CurrentValue;
		}

		private void OpenOnEndTweaked(object sender, EventArgs e)
		{
			var gumball = sender as GumballOnCurve;
			int curve_index = m_dic_curves_ends_tweak_objs.IndexOf(item:gumball);
			// Reverse flips the view model's curve in place; the returned flag is not used.
			bool reverseCurve = _viewModel.Curves[index:curve_index].Reverse();

			_viewModel.Divisions = optInt_Divisions.CurrentValue;
		}

		protected override bool ReplayHistory(Rhino.DocObjects.ReplayHistoryData replay)
		{
			// Check version
			if (replay.HistoryVersion != 3)
			{
				return false;
			}

			// Try to parse history
			if (!TryParseLoftHistory(replay:replay, oldClayObject:out ClayObjectBase oldClayObject, oldClayLoft:out CurveBlend oldClayLoft))
			{
				return false;
			}

			var createObj = ReplayStateFactory.Compute(oldClayLoft);
			if (createObj.HasError)
			{
				RhinoApp.WriteLine(Localization.Localize._ClayLoft + ": " + Localization.Localize.sRecord_History_Error + ": " + createObj.ErrorMessage);
				return false;
			}

			// Only the first clay from the replay computation is built, at the current
			// visualization and smooth level.
			ClayObjectBase newMesh = ClayMeshBuilder.CreateClayObject(createObj.Clays[0], SelectionCallback.Instance.DominantVisualization, ClaySettings.SmoothLevel, null);

			// The flag is cleared while Replace runs. The new mesh then takes over the old
			// ClayGuid, the id of the history point, so the point stays linked.
			oldClayObject.IsIdAssigned = false;
			RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(oldClayObject.Id), newMesh);
			newMesh.ClayGuid = oldClayObject.ClayGuid;
			newMesh.IsIdAssigned = true;

			// Update Rhino point
			bool updated = replay.Results[0].UpdateToPoint(oldClayLoft.Curves[0].PointAtStart, null);

			return true;
		}

		private bool TryParseLoftHistory(ReplayHistoryData replay, out ClayObjectBase oldClayObject, out CurveBlend oldClayLoft)
		{
			oldClayLoft = null;

			// Keys mirror SetLoftHistory: 9 holds the clay object id, 13 the curve count, and 100
			// upward the curves. For example, a count of 3 reads keys 100, 101 and 102. A missing
			// count reads as 0, and no curves are loaded.
			replay.TryGetInt(13, out int guidCount);
			replay.TryGetGuid(9, out Guid id);
			oldClayObject = RhinoDoc.ActiveDoc.Objects.Find(objectId:id) as ClayObjectBase;

			if (oldClayObject == null)
			{
				return false;
			}


			var loftCurves = new List<Curve>();

			for (int i = 100; i < 100 + guidCount; i++)
			{
				Curve curve = replay.GetRhinoObjRef(i).Curve();

				// References that no longer resolve to a curve are skipped.
				if (curve != null)
				{
					loftCurves.Add(item:curve);
				}
			}

			// Create CurveBlend with loftCurves
			oldClayLoft = new CurveBlend(loftCurves);

			// The keys for settings are 2, 3, 14, 6 and 7; note that 6 holds LastIndex and 7 holds
			// FirstIndex.
			replay.TryGetInt(2, out oldClayLoft.MaxPointCount);
			replay.TryGetInt(3, out oldClayLoft.DefaultSampleCount);
			replay.TryGetBool(14, out oldClayLoft.IsClosed);
			replay.TryGetInt(6, out oldClayLoft.LastIndex);
			replay.TryGetInt(7, out oldClayLoft.FirstIndex);

			return true;
		}

		private void SaveHistory(ObjRef[] objRefs, ClayObjectBase clayLoft)
		{
			var record = new HistoryRecord(command:this, version:3);

			// The curve count and settings come from the view model's blend, not from the clayLoft
			// argument, which supplies only the id.
			SetLoftHistory(record:record, objRefs:objRefs, clayLoft:_viewModel.model);
			record.SetGuid(9, clayLoft.Id);

			// The hidden point at the start of the first picked curve carries the record, and its
			// id becomes the clay object's ClayGuid, which ReplayHistory later carries over.
			Guid id = RhinoDoc.ActiveDoc.Objects.AddPoint(objRefs[0].Curve().PointAtStart, null, record, false);

			((ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(objectId:clayLoft.Id)).ClayGuid = id;
			((ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(objectId:clayLoft.Id)).IsIdAssigned = true;

			bool hidden = RhinoDoc.ActiveDoc.Objects.Hide(id, true);
		}

		private void SetLoftHistory(HistoryRecord record, ObjRef[] objRefs, CurveBlend clayLoft)
		{
			int indx2 = 100, indx1 = 0;

			// Each picked reference is stored at key 100 plus its position in objRefs.
			while (indx2 < 100 + objRefs.Length)
			{
				bool set1 = record.SetObjRef(indx2, objRefs[indx1]);

				indx2++;
				indx1++;
			}

			bool set2 = record.SetInt(13, clayLoft.Curves.Count);
			bool set3 = record.SetInt(2, clayLoft.MaxPointCount);
			bool set4 = record.SetInt(3, clayLoft.DefaultSampleCount);
			bool set5 = record.SetBool(14, clayLoft.IsClosed);
			bool set6 = record.SetInt(6, clayLoft.LastIndex);
			bool set7 = record.SetInt(7, clayLoft.FirstIndex);
		}
	}
}
