/*
 * Lets the user pick curves, builds a clay object from them with live preview and editing, and
 * adds it to the document on Enter, optionally recording history so it rebuilds when the curves
 * change. RunCommand hides the curves and creates the view model, the editor and the command-line
 * options, then loops on command-line input. Panel edits come back as custom messages from
 * viewModelPropertyChanged, while option changes are pushed into the view model. One set of
 * command-line options edits global, start or end parameters depending on _pipeEdition;
 * UpdateOptionValues copies values from the view model to the options, and ChangeViewModelValues
 * copies them back. History uses version 7, key 13 for the curve count, key 9 for the clay object
 * id and keys from 100 up for curve references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.Commands.Creation.MultiplePipe;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Clay4Rhino.Commands.Creation
{
	[System.Runtime.InteropServices.Guid("713cd25b-cc18-477d-861e-9db5b4dd8369"), HotKeysDefinition.HotKeysDefinition("01EF9A37-3D87-4CBF-B3B8-CBF0343680E3", DefaultModes.All, UiCategory.Create, 6, typeof(ClayMultiplePipe), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
	public sealed class ClayMultiplePipe : ClayBaseCommand<MultiplepipeViewModel>
	{
		/// <summary>
		/// Each construction overwrites the shared instance, so Instance returns the most recently
		/// created command.
		/// </summary>
		public ClayMultiplePipe()
		{
			ClayMultiplePipe.s_instance = this;
		}

		public static ClayMultiplePipe Instance
		{
			get
			{
				return ClayMultiplePipe.s_instance;
			}
		}

		public override string EnglishName
		{
			get
			{
				return Common._ClayPipe;
			}
		}

		public override string LocalName
		{
			get
			{
				return Localize._ClayPipe;
			}
		}
		private static ClayMultiplePipe s_instance;
		private OptionDouble _optionDistance;
		private OptionInteger _optionDivisions;
		/// <summary>
		/// Chooses which parameter set the shared options edit; it starts as GlobalParameters, the
		/// enum's first value.
		/// </summary>
		private ClayMultiplePipe.PipeEdition _pipeEdition;
		private MultiplePipeEditor _pipeEditor;
		/// <summary>
		/// Options are cleared and re-added on every PopulateCommandLine, so this index is
		/// reassigned each time and compared with OptionIndex in the input loop.
		/// </summary>
		private int _editModeIndex;
		private OptionDouble _optionRadius;
		private OptionDouble _optionAngle;

		public override bool ShowPanel
		{
			get
			{
				return true;
			}
		}

		public static void Hotkey()
		{
			RunScriptHelper.Run("-Clay4Rhino.Clay" + Common._ClayPipe, true, "");
		}

		public static Bitmap HotkeyIcon(Guid guid)
		{
			return ImageResources.ICO_CLAYOO_CREATE_PIPE;
		}

		public static string HotkeyTitle(Guid guid)
		{
			return Localize.cPipe;
		}

		protected override void PopulateCommandLine()
		{
			// Values are refreshed from the view model before the options are re-added, so the
			// prompt shows current values for the active mode.
			base._commandLine.ClearCommandOptions();
			this.UpdateOptionValues();
			this._editModeIndex = base._commandLine.AddOptionEnumList<ClayMultiplePipe.PipeEdition>(ToCommandLineName(Localize.cEditMode), this._pipeEdition);
			base._commandLine.AddOptionInteger(Localize.sSegments, ref this._optionDivisions);
			base._commandLine.AddOptionDouble(Localize.sRadius, ref this._optionRadius);
			base._commandLine.AddOptionDouble(Localize.sDistance, ref this._optionDistance);
			// Angle and Alignment appear only in start and end modes; Alignment carries no value,
			// and picking it falls into the loop's ChangeViewModelValues branch.
			if (this._pipeEdition != ClayMultiplePipe.PipeEdition.GlobalParameters)
			{
				base._commandLine.AddOptionDouble(Localize.sAngle, ref this._optionAngle);
				base._commandLine.AddOption(Localize.sAlignment);
			}
			base.PopulateCommandLine();
		}

		/// <summary>
		/// Runs only for history version 7, matching RecordHistory. It rebuilds from the referenced
		/// curves and replaces the existing clay object in place, keeping its ClayGuid link to the
		/// history point.
		/// </summary>
		protected override bool ReplayHistory(ReplayHistoryData replay)
		{
			ClayObjectBase clayObjectBase;
			PipeCurveSet pipeCurveSet;
			if (7 != replay.HistoryVersion)
			{
				return false;
			}
			if (!this.TryGetSourceGuidPipeParameters(replay, out clayObjectBase, out pipeCurveSet))
			{
				return false;
			}
			pipeCurveSet.Build();
			if (pipeCurveSet.Result.HasError)
			{
				RhinoApp.WriteLine(Localize._ClayPipe + " - " + Localize.sRecord_History_Error + ": " + pipeCurveSet.Result.ErrorMessage);
				return false;
			}
			// Only the first clay in the build result is used.
			ClayObjectBase previewMesh = ClayMeshBuilder.CreateClayObject(pipeCurveSet.Result.Clays[0], SelectionCallback.Instance.DominantVisualization, ClaySettings.SmoothLevel, null);
			clayObjectBase.IsIdAssigned = false;
			RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(clayObjectBase.Id), (RhinoObject)previewMesh);
			previewMesh.ClayGuid = clayObjectBase.ClayGuid;
			previewMesh.IsIdAssigned = true;
			// The first result is the hidden point that carries the history record; it moves to
			// the start of the first curve as rebuilt.
			replay.Results[0].UpdateToPoint(pipeCurveSet.PipeCurves[0].InCurve.PointAtStart, null);
			return true;
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			Result result;
			if (base.RunCommand(doc, mode) != Result.Success)
			{
				result = Result.Failure;
			}
			else
			{
				ObjRef[] curveRefs;
				bool multipleObjects = this.GetMultipleObjects(out curveRefs);
				if (!multipleObjects)
				{
					result = Result.Nothing;
				}
				else
				{
					// Copies the curves, so the view model edits copies rather than the document's
					// curve geometry.
					List<Curve> curves = (from c in curveRefs
					select c.Curve().DuplicateCurve()).ToList<Curve>();
					if (curves.Count == 0)
					{
						result = Result.Nothing;
					}
					else
					{
						// Inputs stay hidden during editing and are shown again after the loop,
						// whether the command finishes or is cancelled.
						foreach (ObjRef objRef in curveRefs)
						{
							doc.Objects.Hide(objRef, true);
						}
						// The view model must exist before PopulateCommandLine, because
						// UpdateOptionValues reads it.
						this._viewModel = new MultiplepipeViewModel(curves);
						this.InitCommandLine(HotkeyTitle(Guid.Empty));
						this.PopulateCommandLine();
						if (mode == RunMode.Interactive)
						{
							ClayControlWpf.ShowHmi(new MultiplePipeView(this._viewModel), HotkeyTitle(Guid.Empty), ImageResources.ICO_CLAYOO_CREATE_PIPE);
						}
						this._pipeEditor = new MultiplePipeEditor(ref this._viewModel);
						// With FalseEvent false, view-model changes post custom messages that the
						// loop below handles.
						this._viewModel.PropertyChanged += this.viewModelPropertyChanged;
						this._viewModel.FalseEvent = false;
						RhinoDoc.ActiveDoc.Views.Redraw();
						GetResult getResult = GetResult.NoResult;
						// Loops until Cancel or Nothing. Custom messages are processed and the
						// editor's curves refreshed, an edit-mode change rebuilds the options, and
						// any other option is pushed into the view model.
						while (getResult != GetResult.Cancel && getResult != GetResult.Nothing)
						{
							getResult = this._commandLine.Get();
							if (getResult != GetResult.Option)
							{
								if (getResult == GetResult.CustomMessage)
								{
									getResult = this.ProcessCustomMessage();
									this._pipeEditor.UpdateCurves();
								}
							}
							else if (this._commandLine.OptionIndex() == this._editModeIndex)
							{
								this._pipeEdition = this._commandLine.GetSelectedEnumValue<ClayMultiplePipe.PipeEdition>();
								this.PopulateCommandLine();
							}
							else
							{
								this.ChangeViewModelValues();
							}
							RhinoDoc.ActiveDoc.Views.Redraw();
						}
						// Only Nothing (Enter) adds a result; Cancel discards the preview.
						if (getResult == GetResult.Nothing)
						{
							if (this._viewModel != null && this._viewModel.ClayObjects != null)
							{
								// If orienting fails, the unoriented preview object is added
								// instead.
								ComputeResult computeResult = ClayMeshing.ClayCutter.OrientClay(this._viewModel.ClayObjects[0].PrimitiveClay);
								ClayObjectBase clayObject = this._viewModel.ClayObjects[0];
								if (!computeResult.HasError)
								{
									clayObject = ClayMeshBuilder.CreateClayObject(computeResult.Clays[0], SelectionCallback.Instance.DominantVisualization, clayObject.SmoothLevel, null);
								}
								RhinoDoc.ActiveDoc.Objects.AddRhinoObject(clayObject);
								if (Rhino.ApplicationSettings.HistorySettings.RecordingEnabled)
								{
									this.RecordHistory(curveRefs, clayObject);
								}
							}
						}
						foreach (ObjRef objRef in curveRefs)
						{
							doc.Objects.Show(objRef, true);
						}
						// The editor is disposed before the command itself.
						this._pipeEditor.Dispose();
						this._pipeEditor = null;
						this.Dispose();
						result = GetCommandResult(getResult);
					}
				}
			}
			return result;
		}

		private bool GetMultipleObjects(out ObjRef[] objects)
		{
			// True only for a successful selection with at least one curve.
			return RhinoGet.GetMultipleObjects(Localize.sSelect_Curves, false, ObjectType.Curve, out objects) == Result.Success && objects != null && objects.Length != 0;
		}

		private void UpdateOptionValues()
		{
			// Options are created once. Divisions are bounded below by 1, radius and distance by
			// the model's absolute tolerance, and angle runs from 0 to 360.
			if (this._optionDivisions == null)
			{
				this._optionDivisions = new OptionInteger(this._viewModel.DivisionsGlobal, true, 1);
				this._optionRadius = new OptionDouble(this._viewModel.RadiusGlobal, true, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
				this._optionDistance = new OptionDouble(this._viewModel.DistanceGlobal, true, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
				this._optionAngle = new OptionDouble(0.0, 0.0, 360.0);
			}
			// Global mode leaves the angle option at its previous value; start and end modes share
			// the same Divisions value.
			switch (this._pipeEdition)
			{
			case ClayMultiplePipe.PipeEdition.GlobalParameters:
				this._optionDivisions.CurrentValue = this._viewModel.DivisionsGlobal;
				this._optionRadius.CurrentValue = this._viewModel.RadiusGlobal;
				this._optionDistance.CurrentValue = this._viewModel.DistanceGlobal;
				break;
			case ClayMultiplePipe.PipeEdition.EndCurveParameters:
				this._optionDivisions.CurrentValue = this._viewModel.Divisions;
				this._optionRadius.CurrentValue = this._viewModel.RadiusEnd;
				this._optionDistance.CurrentValue = this._viewModel.DistanceEnd;
				this._optionAngle.CurrentValue = this._viewModel.AngleEnd;
				break;
			case ClayMultiplePipe.PipeEdition.StartCurveParameters:
				this._optionDivisions.CurrentValue = this._viewModel.Divisions;
				this._optionRadius.CurrentValue = this._viewModel.RadiusStart;
				this._optionDistance.CurrentValue = this._viewModel.DistanceStart;
				this._optionAngle.CurrentValue = this._viewModel.AngleStart;
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Reads the curve count from key 13 and the clay object id from key 9. For example, a
		/// count of 3 reads curves from keys 100, 101 and 102, skipping any that no longer resolve
		/// to a curve. Fails only if no clay object has that id.
		/// </summary>
		private bool TryGetSourceGuidPipeParameters(ReplayHistoryData replay, out ClayObjectBase mesh, out PipeCurveSet parameters)
		{
			parameters = null;
			int curveCount;
			replay.TryGetInt(13, out curveCount);
			Guid guid;
			replay.TryGetGuid(9, out guid);
			mesh = (RhinoDoc.ActiveDoc.Objects.Find(guid) as ClayObjectBase);
			bool result;
			if (mesh == null)
			{
				result = false;
			}
			else
			{
				List<Curve> curves = new List<Curve>();
				for (int i = 100; i < 100 + curveCount; i++)
				{
					Curve item = replay.GetRhinoObjRef(i).Curve();
					if (item != null)
					{
						curves.Add(item);
					}
				}
				parameters = new PipeCurveSet(curves);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// The history record is attached to a hidden point at the first curve's start, and that
		/// point's id is stored as the clay object's ClayGuid; ReplayHistory relies on this link.
		/// </summary>
		private void RecordHistory(ObjRef[] crvRefs, ClayObjectBase newMesh)
		{
			HistoryRecord historyRecord = new HistoryRecord(this, 7);
			this.SetCurveReferences(historyRecord, crvRefs);
			historyRecord.SetGuid(9, newMesh.Id);
			Guid guid = RhinoDoc.ActiveDoc.Objects.AddPoint(crvRefs[0].Curve().PointAtStart, null, historyRecord, false);
			ClayObjectBase clayObjectBase = (ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(newMesh.Id);
			clayObjectBase.ClayGuid = guid;
			clayObjectBase.IsIdAssigned = true;
			RhinoDoc.ActiveDoc.Objects.Hide(guid, true);
		}

		/// <summary>
		/// FalseEvent is true while the mode's values are written, so their change notifications do
		/// not post custom messages. Divisions are written again after the flag is restored, so
		/// that change can post a message when the restored flag is false.
		/// </summary>
		private void ChangeViewModelValues()
		{
			bool falseEvent = this._viewModel.FalseEvent;
			this._viewModel.FalseEvent = true;
			switch (this._pipeEdition)
			{
			case ClayMultiplePipe.PipeEdition.GlobalParameters:
				this._viewModel.DivisionsGlobal = this._optionDivisions.CurrentValue;
				this._viewModel.RadiusGlobal = this._optionRadius.CurrentValue;
				this._viewModel.DistanceGlobal = this._optionDistance.CurrentValue;
				break;
			case ClayMultiplePipe.PipeEdition.EndCurveParameters:
				this._viewModel.RadiusEnd = this._optionRadius.CurrentValue;
				this._viewModel.DistanceEnd = this._optionDistance.CurrentValue;
				this._viewModel.AngleEnd = this._optionAngle.CurrentValue;
				break;
			case ClayMultiplePipe.PipeEdition.StartCurveParameters:
				this._viewModel.RadiusStart = this._optionRadius.CurrentValue;
				this._viewModel.DistanceStart = this._optionDistance.CurrentValue;
				this._viewModel.AngleStart = this._optionAngle.CurrentValue;
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
			this._viewModel.FalseEvent = falseEvent;
			if (this._pipeEdition == ClayMultiplePipe.PipeEdition.GlobalParameters)
			{
				this._viewModel.DivisionsGlobal = this._optionDivisions.CurrentValue;
			}
			else
			{
				this._viewModel.Divisions = this._optionDivisions.CurrentValue;
			}
		}

		/// <summary>
		/// Forwards the changed property's name as a custom message, which RunCommand's loop
		/// handles when Get returns CustomMessage.
		/// </summary>
		private void viewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			bool falseEvent = this._viewModel.FalseEvent;
			if (!falseEvent)
			{
				GetBaseClass.PostCustomMessage(e.PropertyName);
			}
		}

		/// <summary>
		/// Key layout must match TryGetSourceGuidPipeParameters: curve i goes to key 100 + i, and
		/// the count goes to key 13.
		/// </summary>
		private void SetCurveReferences(HistoryRecord record, ObjRef[] crvRef)
		{
			int key = 100;
			int curveIndex = 0;
			while (key < 100 + crvRef.Length)
			{
				record.SetObjRef(key, crvRef[curveIndex]);
				key++;
				curveIndex++;
			}
			record.SetInt(13, crvRef.Length);
		}

		public enum PipeEdition
		{
			GlobalParameters,
			EndCurveParameters,
			StartCurveParameters
		}
	}
}
