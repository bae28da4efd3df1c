/*
 * Prepares a crease preview for a set of selected clay objects. For each object the constructor
 * turns the face selection into vertex indices, collects the outer neighbour vertices of that set
 * as boundaries, and removes symmetry-bound vertices from both lists. Compute marks either the
 * boundaries or the whole vertex selection as crease vertices, depending on OnlyBoundaries, on a
 * new Clay per object. It then hands those clays and each object's symmetry info to SetGeometry.
 */
using Clay4Rhino.Commands;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gumballs {
	internal sealed class EdgeDisplayViewModel : ClayBaseViewModel {
		/// <summary>
		/// Filled together with _previewSelection in the same loop and with the same keys; Compute
		/// pairs the two by position through ElementAt.
		/// </summary>
		private readonly Dictionary<ClayObjectBase, List<int>> _previewBounds;
		private readonly Dictionary<ClayObjectBase, List<int>> _previewSelection;
		private bool _onlyBoundaries;

		internal EdgeDisplayViewModel(Dictionary<Guid, ObjectSelectionState> firstSelectionGuidsAndIndices, bool onlyBoundaries) {
			_onlyBoundaries = onlyBoundaries;
			_previewBounds = new Dictionary<ClayObjectBase, List<int>>(firstSelectionGuidsAndIndices.Count);
			_previewSelection = new Dictionary<ClayObjectBase, List<int>>(firstSelectionGuidsAndIndices.Count);
			foreach (KeyValuePair<Guid, ObjectSelectionState> selection in firstSelectionGuidsAndIndices) {
				ClayObjectBase clayObject = selection.Value.ClayObjectSelected;

				Clay sourceClay = clayObject.GetClay();
				// The crease command routes face selections here: their vertices are creased.
				var selectManager = ClayMeshing.BitArrayHelpers.ConvertSelection(sourceClay, SelectionMode.Face, SelectionMode.Vertex, selection.Value.OperationSelection, false);
				if (selectManager.HasError) {
					throw new Exception("Selection has not been created.\nCheck the selection.");
				}
				// The outer indices come as nested lists and are flattened below; a vertex listed
				// twice is simply marked twice.
				List<List<int>> verticesAtPointBoundaries = ClayEdgeLoopBuilder.GetVertexNeighborVertices(sourceClay, selectManager.Indices).OuterIndices;
				SymmetryInfoV2 symmetryInfo = clayObject.GetSymmetryInfo();
				List<int> boundaries = verticesAtPointBoundaries.SelectMany(x => x).ToList();
				// For symmetric objects, vertices in EdgeSymmetryBounds are removed from both
				// lists, so they are never marked as creases.
				if (symmetryInfo.HasSymmetry) {
					boundaries.RemoveAll(index => symmetryInfo.EdgeSymmetryBounds.Contains(index));
					selectManager.Indices.RemoveAll(index => symmetryInfo.EdgeSymmetryBounds.Contains(index));
				}
				_previewBounds.Add(clayObject, boundaries);
				_previewSelection.Add(clayObject, selectManager.Indices);
			}
			// The first Compute runs right away, so the preview appears as soon as the view model
			// is built.
			EnableDisplay(true);
			this.PropertyChanged += PropertyChangedBase;
			Compute();
		}

		public bool OnlyBoundaries {
			get => _onlyBoundaries;
			set {
				_onlyBoundaries = value;
				RaisePropertyChangedEvent(nameof(OnlyBoundaries));
			}
		}

		protected override void Compute() {
			Clay[] alteredClay = new Clay[_previewBounds.Count];
			SymmetryInfoV2[] alteredSymmetry = new SymmetryInfoV2[_previewBounds.Count];
			for (int i = 0; i < _previewBounds.Count; ++i) {
				KeyValuePair<ClayObjectBase, List<int>> selection = _previewBounds.ElementAt(i);
				KeyValuePair<ClayObjectBase, List<int>> selection1 = _previewSelection.ElementAt(i);
				// Vertices are marked on a new Clay built from the object's clay, not on the
				// object's own clay.
				Clay clay = new Clay(selection1.Key.GetClay());
				foreach (int vertsIndex in OnlyBoundaries ? selection.Value : selection1.Value) {
					clay.Vertices[vertsIndex].TypeInPrimitive = ClayMeshVertexType.CreaseVertex;
				}

				alteredClay[i] = clay;
				alteredSymmetry[i] = selection1.Key.GetSymmetryInfo();
			}

			ComputeResult separatedSymmetry = new ComputeResult { Clays = alteredClay };
			SetGeometry(separatedSymmetry, alteredSymmetry);
		}
	}
}
