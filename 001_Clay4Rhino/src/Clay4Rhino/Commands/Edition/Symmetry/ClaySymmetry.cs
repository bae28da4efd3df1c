/*
 * Lets the user set symmetry on one selected clay object and optionally bake it into the mesh. The
 * command reuses or asks for a single selected object, hides it and shows a preview object in its
 * place, then loops on command-line options. Plane and Edge loop add a symmetry axis, Threshold
 * changes the tolerance, and End symmetry mirrors the mesh and clears the symmetry info. Each
 * accepted change rebuilds the preview from the working clay and _symmetryInfo. On exit the
 * preview is deleted and the original is shown again; unless the user cancelled, the original is
 * replaced by an object built from the final state.
 */
using Clay4Rhino.Commands;
using Clay4Rhino.DocObjects;
using Clay4Rhino.Utilities;
using ClayKernel;
using ClayKernel.Operations;
using ClayKernel.Symmetry;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using ClayKernelMesh = ClayKernel.Geometry.Clay;
using Windows = System.Windows.Forms;

namespace Clay4Rhino.Commands.Edition.Symmetry {
	[HotKeysDefinition.HotKeysDefinition("449F629C-0FFB-4A2A-8081-4BE3DB7FD6B3", DefaultModes.Other, UiCategory.Edition, (int)CommandsIcons.CLAYOO_SYMMETRY, typeof(ClaySymmetry), "Hotkey", "HotkeyIcon", "HotkeyTitle", Windows.Keys.Y, Windows.Keys.None)]
	[Guid("b5df9d53-c196-44d3-924a-ba060814ea02")]
	public sealed class ClaySymmetry : ClayBaseCommand<ClayBaseViewModel> {
		/// <summary>
		/// Set by the constructor, so Instance returns the most recently constructed command.
		/// </summary>
		private static ClaySymmetry _instance;
		/// <summary>
		/// Working symmetry state. PopulateCommandLine reads it without a null check, so RunCommand
		/// assigns it before the first PopulateCommandLine call.
		/// </summary>
		private SymmetryInfoV2 _symmetryInfo;
		/// <summary>
		/// Symmetry info given to the first preview object; _symmetryInfo starts from it.
		/// </summary>
		private SymmetryInfoV2 _symmetryInfoPreview;
		/// <summary>
		/// Created only once and passed by ref to the command line, so the threshold the user typed
		/// survives each repopulation.
		/// </summary>
		private OptionDouble _oThreshold;

		public ClaySymmetry() {
			_instance = this;
		}

		public static ClaySymmetry Instance => _instance;

		public override string EnglishName => Common._ClaySymmetry;
		public override string LocalName => Localization.Localize._ClaySymmetry;
		public override bool MandatoryEdit => true;
		public static void Hotkey() {
			App.RunScriptHelper.Run("_" + Common._ClaySymmetry, true, "");
		}
		public static string HotkeyTitle(Guid guid) {
			return Localize.cSymmetry;
		}
		public static Bitmap HotkeyIcon(Guid guid) {
			return ImageResources.ICO_CLAYOO_SYMMETRY;
		}

		/// <summary>
		/// Offers only Plane and Edge loop when there is no symmetry yet. Once symmetry exists it
		/// adds Threshold and End symmetry, and drops Plane and Edge loop once the axis equals all
		/// three flags together.
		/// </summary>
		protected override void PopulateCommandLine() {
			_commandLine.ClearCommandOptions();
			if (_oThreshold == null) {
				_oThreshold = new OptionDouble(SymmetryInfoV2.Empty.Threshold);
			}
			if (_symmetryInfo.HasSymmetry) {
				// This is an exact comparison, so a partial set such as X|Y still offers more
				// axes.
				if (_symmetryInfo.Axis != (SymmetryAxis.X | SymmetryAxis.Y | SymmetryAxis.Z)) {
					AddOptionPlaneAndEdge();
				}
				int iThreshold = _commandLine.AddOptionDouble(new LocalizeStringPair(Common.sThreshold, ToCommandLineName(Localize.sThreshold)), ref _oThreshold, Localize.sThreshold);
				int iEndSymmetry = _commandLine.AddOption(new LocalizeStringPair(Common.sEndSymmetry, ToCommandLineName(Localize.sEnd_Symmetry)));
				return;
			}
			AddOptionPlaneAndEdge();
		}
		protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode) {
			if (base.RunCommand(doc, mode) != Result.Success) {
				return Result.Failure;
			}

			List<ClayObjectBase> objectSelected = DocumentTools.GetSelectedObjects<ClayObjectBase>();
			Dictionary<Guid, ObjectSelectionState> firstSelectionGuidsAndIndices = null;
			// The current selection is reused only in Object mode with something selected;
			// otherwise the selection is cleared and the user picks again.
			if (SelectionCallback.Instance.SelectionMode != SelectionMode.Object || objectSelected.Count == 0) {
				int i = doc.Objects.UnselectAll();
				if (!DocumentTools.PickObjects(Localize.sSelect_a_Clayoo_Object, SelectionMode.Object, out firstSelectionGuidsAndIndices, 0, 0)) {
					this.Dispose();
					return Result.Nothing;
				}
				objectSelected = ObjectSelectionState.GetClayObjects(firstSelectionGuidsAndIndices);
			} else {
				firstSelectionGuidsAndIndices = ObjectSelectionState.CreateSelectionStates(objectSelected);
			}
			// Exactly one object is required; two selected objects end the command with Nothing.
			if (firstSelectionGuidsAndIndices == null || objectSelected.Count != 1) {
				this.Dispose();
				return Result.Nothing;
			}
			ClayObjectBase clayObject = objectSelected[0];
			ObjRef clayObjToModifRef = new ObjRef(objectSelected[0].Id);
			ClayKernelMesh clay = new ClayKernelMesh(clayObject.GetClay());
			_symmetryInfoPreview = new SymmetryInfoV2(clayObject.GetSymmetryInfo());
			// The working info is built from the preview's info rather than assigned, so the edits
			// below are made on another instance.
			_symmetryInfo = new SymmetryInfoV2(_symmetryInfoPreview);
			
			ClayObjectBase preview = ClayMeshBuilder.CreateClayObject(new ClayKernelMesh(clay), SelectionCallback.Instance.DominantVisualization, clayObject.SmoothLevel, _symmetryInfoPreview);
			doc.Objects.AddRhinoObject(preview);
			ObjRef previewRef = new ObjRef(preview);
			// The original is hidden so only the preview is visible while options change; it is
			// shown again after the loop.
			bool bPreviewHidden = doc.Objects.Hide(clayObjToModifRef, true);

			InitCommandLine(Localize.cSymmetry);
			PopulateCommandLine();

			GetResult resGet = _commandLine.Get();
			while (resGet == GetResult.Option) {
				// Each pass edits a new instance built from the last one, not the instance given
				// to the current preview object.
				_symmetryInfo = new SymmetryInfoV2(_symmetryInfo);
				ClayObjectBase nextGeneration = null;
				bool preview_changed = false;
				if (_commandLine.Option().EnglishName == Common.sThreshold) {
					_symmetryInfo.Threshold = _oThreshold.CurrentValue;
					preview_changed = true;
				} else if (_commandLine.Option().EnglishName == Common.sEndSymmetry) {
					// Bakes the symmetry into the clay. The info is then reset to Empty, and
					// resGet is set to Nothing so the code after the loop commits instead of
					// treating the exit as a cancel.
					clay = ClayMeshing.SymmetryMirror.MakeSymmetric(new ClayKernelMesh(clay), ref _symmetryInfo);
					_symmetryInfo = SymmetryInfoV2.Empty;
					resGet = GetResult.Nothing;
					break;
				} else if (_commandLine.Option().EnglishName == Common.sPlane) {
					preview_changed = SetFromPlane(doc, clay);
				} else if (_commandLine.Option().EnglishName == Common.sEdgeLoop) {
					// The preview object is passed because edge picking reads its selection. The
					// symmetry changes only if TryAddEdgeSymmetry also accepts the picked edges.
					preview_changed = SetFromEdgeLoop(doc, preview, out List<int> edgesIndex);
					if (preview_changed) {
						preview_changed = _symmetryInfo.TryAddEdgeSymmetry(clay, edgesIndex, doc.ModelAngleToleranceRadians);
					}
				}

				if (preview_changed) {
					nextGeneration = ClayMeshBuilder.CreateClayObject(new ClayKernelMesh(clay), SelectionCallback.Instance.DominantVisualization, clayObject.SmoothLevel, _symmetryInfo);
				}
				if (nextGeneration != null) {
					// The preview is replaced in place, so previewRef keeps pointing at the
					// visible preview on the next pass.
					bool replaceResult = doc.Objects.Replace(previewRef, nextGeneration);
					doc.Views.Redraw();
				}
				PopulateCommandLine();
				resGet = _commandLine.Get();
			}
			// Cleanup runs for every way out of the loop, including Cancel.
			bool deletePreviewResult = doc.Objects.Delete(previewRef, true);
			doc.Objects.Show(clayObjToModifRef, false);
			// On Cancel the original stays unchanged. Any other non-option result, such as Nothing
			// after End symmetry, falls through and commits.
			if (resGet == GetResult.Cancel) {
				return Result.Cancel;
			}
			ClayObjectBase nextGenerationNoPreview = ClayMeshBuilder.CreateClayObject(new ClayKernelMesh(clay), SelectionCallback.Instance.DominantVisualization, clayObject.SmoothLevel, _symmetryInfo);
			doc.Objects.Replace(clayObjToModifRef, nextGenerationNoPreview);
			return Result.Success;
		}

		/// <summary>
		/// Builds a plane through the start of a user-drawn line, spanned by the line direction and
		/// the active construction plane's Z axis. DetectAxisFromPlane maps it to an axis within
		/// the angle tolerance, or to none, which returns false. For a found axis, MirrorVertices
		/// on that axis's own plane gives edge and vertex pairs, which are stored under the axis in
		/// maps created on first use.
		/// </summary>
		private bool SetFromPlane(RhinoDoc doc, ClayKernelMesh clay) {
			if (RhinoGet.GetLine(out Line line) == Result.Success) {
				Plane plane = new Plane(line.From, line.Direction, doc.Views.ActiveView.ActiveViewport.ConstructionPlane().ZAxis);
				SymmetryAxis axis = _symmetryInfo.DetectAxisFromPlane(plane, doc.ModelAngleToleranceRadians);
				if (axis != SymmetryAxis.none) {
					var separatedOperations = ClayMeshing.SymmetryMirror.MirrorVertices(clay, _symmetryInfo.GetAxisPlane(axis), _symmetryInfo.Threshold, null);
					if (_symmetryInfo.SymmetryEdgeEdges == null) {
						_symmetryInfo.SymmetryEdgeEdges = new ClayMeshing.AxisEdgeMap();
					}
					if (_symmetryInfo.SymmetryEdgeVertices == null) {
						_symmetryInfo.SymmetryEdgeVertices = new ClayMeshing.AxisEdgeMap();
					}
					_symmetryInfo.SymmetryEdgeEdges.Add(axis, separatedOperations.Pairs.Item1);
					_symmetryInfo.SymmetryEdgeVertices.Add(axis, separatedOperations.Pairs.Item2);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Switches the selection mode to Edge and locks every other document object so picks can
		/// only land on the given preview. The selected edge indices are then read from the
		/// preview's selection snapshot, and at least two are needed. The selection mode is not
		/// switched back.
		/// </summary>
		private bool SetFromEdgeLoop(RhinoDoc doc, ClayObjectBase clayObject, out List<int> edgesIndex) {
			edgesIndex = new List<int>();
			if (SelectionCallback.Instance.SelectionMode != SelectionMode.Edge) {
				SelectionCallback.Instance.SelectionMode = SelectionMode.Edge;
			}
			var objEnum = doc.Objects.GetObjectList(new ObjectEnumeratorSettings());
			var enumerator = objEnum.GetEnumerator();
			List<Guid> lockedObject = new List<Guid>();
			while (enumerator.MoveNext()) {
				if (enumerator.Current.Id != clayObject.Id) {
					bool unlock = doc.Objects.Lock(enumerator.Current.Id, false);
					lockedObject.Add(enumerator.Current.Id);
				}
			}

			bool hasEdgeLoopSelected = false;
			if (DocumentTools.PickObjects(Localize.sSelect_a_planar_edge_loop, SelectionMode.Edge, out var edgeLoopGuids, 1, 0) || edgeLoopGuids.Count > 0 && edgeLoopGuids.ElementAt(0).Key != clayObject.Id) {
				edgesIndex = clayObject.GetSelectionSnapshot().Item1;
				hasEdgeLoopSelected = edgesIndex.Count >= 2;
			}

			// Unlocks every object recorded in the loop above before returning, whatever the pick
			// result.
			RevertLock(doc, lockedObject);
			return hasEdgeLoopSelected;
		}

		private void AddOptionPlaneAndEdge() {
			_commandLine.AddOption(new LocalizeStringPair(Common.sPlane, ToCommandLineName(Localize.sPlane)));
			_commandLine.AddOption(new LocalizeStringPair(Common.sEdgeLoop, ToCommandLineName(Localize.sEdge_Loop)));
		}

		/// <summary>
		/// Unlocks each id in the list.
		/// </summary>
		private void RevertLock(RhinoDoc doc, List<Guid> lockedObject) {
			lockedObject.ForEach(s => {
				bool unlock = doc.Objects.Unlock(s, false);
			});
		}
	}
}
