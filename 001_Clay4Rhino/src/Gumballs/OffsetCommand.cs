/*
 * Runs an interactive offset of selected clay faces. For each selection it cuts out an offset
 * copy, keeps an unchanged original of it, and maps per-vertex neighbor vectors onto the copy's
 * vertices. ApplyOffset rebuilds each copy's vertex positions from its original plus smoothed
 * offset vectors for the current distance, then recreates the previewed object. The distance comes
 * from gumball drag events or from the number prompt in TryGetOffset. Preview handlers are
 * attached in the constructor and detached only at the end of TryGetOffset, so that method must be
 * called to end the preview.
 */
using Clay4Rhino.DocObjects;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Clay4Rhino.Gumballs;
using ClayKernel.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino;
using LocalizationGlobal;

namespace Gumballs
	{
	class OffsetCommand
		{
		#region تحديدات
		readonly GetNumber getNumber = new GetNumber();
		readonly Gumball1D2way gumball;

		readonly List<Clay> clays;
		readonly List<Clay> originalClays;

		readonly List<ClayObjectBase> clayObjects;
		readonly List<ObjectAttributes> attributes;

		/// <summary>
		/// One entry per clay, parallel to clays; maps a top vertex index of the offset clay to the
		/// neighbor vectors of the matching bottom vertex of the source clay.
		/// </summary>
		readonly List<Dictionary<int, Dictionary<int, Vector3d>>> neighborVectorsPerClay;

		double distance;
		#endregion

		public OffsetCommand(Dictionary<Guid, ObjectSelectionState> selections, RunMode runMode)
			{
			clayObjects = new List<ClayObjectBase>(selections.Count);
			attributes = new List<ObjectAttributes>(selections.Count);

			clays = new List<Clay>();
			originalClays = new List<Clay>();

			neighborVectorsPerClay = new List<Dictionary<int, Dictionary<int, Vector3d>>>();

			distance = 1.0;

			foreach (var selectionState in selections.Values)
				{
				var documentSelection = selectionState.DocumentSelection;
				var outcome = ClayMeshing.ClayCutter.ComputeSelectionOffset
				(
				selectionState.ClayObjectSelected.PrimitiveClay,
				documentSelection, false
				);

				// A failing selection aborts the constructor before any display handler is
				// attached.
				if (outcome.HasError)
					throw new
						InvalidOperationException
						(outcome.ErrorMessage);

				var allNeighborVectors = ClayMeshing.ClayCutter.GetVertexFaceNormals
				(selectionState.ClayObjectSelected.PrimitiveClay);

				var selectedNeighborVectors = new
				Dictionary<Int32, Dictionary<Int32, Vector3d>>
				(allNeighborVectors.Count);


				// Keys are top indices, so Add throws if two groups map the same top index.
				foreach (var mapping in outcome.Groups)
					for (Int32 index = 0; index < mapping.BottomIndices.Count; index++)
						selectedNeighborVectors.Add
						(
						mapping.TopIndices[index],
						allNeighborVectors
						[mapping.BottomIndices[index]]
						);
				neighborVectorsPerClay.Add(selectedNeighborVectors);

				// Only the first clay of each outcome is kept.
				var clay = outcome.Clays[0];

				clays.Add(clay);
				// Each ApplyOffset starts from this unchanged copy, so offsets replace each other
				// instead of accumulating.
				originalClays.Add(
				new Clay(clay)
				);

				var offsetObject =
				ClayMeshBuilder.CreateClayObject(clay, SelectionCallback.Instance.DominantVisualization, selectionState.ClayObjectSelected.SmoothLevel, null);
				attributes.Add(selectionState.ClayObjectSelected.Attributes.Duplicate());

				offsetObject.Attributes = selectionState.ClayObjectSelected.Attributes.Duplicate();
				clayObjects.Add(offsetObject);
				}

			// Object selection and the shared gumball are turned off while this command's own
			// gumball is used; TryGetOffset turns selection back on.
			SelectionCallback.Instance.IsSelectionActive = false;
			GumballController.GetCurrent().SetEnabled(false, default(Plane));

			var faceIndices = new List<Int32>();
			// The gumball's center and direction come from every face of the first clay only, even
			// with several selections.
			for (Int32 faceIndex = 0; faceIndex < clays[0].Faces.Length; faceIndex++)
				faceIndices.Add(faceIndex);

			var center = ClayMeshing.PointExtensions.GetSelectionCentroid(clays[0], faceIndices, ClayKernel.SelectionMode.Face);
			var normal = ClayMeshing.PointExtensions.GetSelectionNormal(clays[0], faceIndices, ClayKernel.SelectionMode.Face);

			// Outside interactive mode no gumball is created and gumball stays null; TryGetOffset
			// checks for that.
			if (runMode == RunMode.Interactive)
				{
				gumball = new Gumball1D2way(center, normal);
				gumball.OnDragging += OnGumballChanged;
				gumball.OnChange += OnGumballChanged;
				gumball.Enabled = true;
				gumball.Distance = 1.0;
				}

			DisplayPipeline.PreDrawObjects += OnPreDrawObjects;
			DisplayPipeline.CalculateBoundingBox += OnCalculateBoundingBox;
			DisplayPipeline.CalculateBoundingBoxZoomExtents += OnCalculateBoundingBoxZoomExtents;
			// Builds the first preview at the starting distance of 1.0.
			ApplyOffset(distance);
			}

		void OnPreDrawObjects(object sender, DrawEventArgs e)
			{
			for (int index = 0; index < clayObjects.Count; index++)
				clayObjects?[index].DrawPreview(e);
			}

		void OnCalculateBoundingBoxZoomExtents(object sender, CalculateBoundingBoxEventArgs e)
			{
			foreach (var clayObject in clayObjects)
				if (clayObjects != null)
					e.IncludeBoundingBox(clayObject.MeshGeometry.GetBoundingBox(true));
			}

		void OnCalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e)
			{
			foreach (var clayObject in clayObjects)
				if (clayObjects != null)
					e.IncludeBoundingBox(clayObject.MeshGeometry.GetBoundingBox(true));
			}

		void OnGumballChanged(object sender, EventArgs e)
			{
			// Posting the distance as a custom message lets the pending GetNumber in TryGetOffset
			// pick it up as its new default.
			var gumballDistance = gumball.Distance;
			distance = gumballDistance;
			GetBaseClass.PostCustomMessage(distance);

			ApplyOffset(gumballDistance);
			RhinoDoc.ActiveDoc.Views.Redraw();
			}

		void ApplyOffset(double offsetDistance)
			{
			// Vectors are computed for the magnitude and then flipped; for -2.5 they are computed
			// for 2.5 and each is negated.
			var isNegative = offsetDistance < 0;
			for (int clayIndex = 0; clayIndex < clays.Count; clayIndex++)
				{
				var offsetVectors = ClayMeshing.ClayCutter.ComputeSmoothedOffsets(originalClays[clayIndex], neighborVectorsPerClay[clayIndex], Math.Abs(offsetDistance));
				var clay = clays[clayIndex];
				var originalClay = originalClays[clayIndex];
				var previousObject = clayObjects[clayIndex];
				for (int vertexIndex = 0; vertexIndex < clay.Vertices.Length; vertexIndex++)
					{
					var originalLocation = originalClay.Vertices[vertexIndex].Location;
					var location = new Point3f(originalLocation.X, originalLocation.Y, originalLocation.Z);
					var translation = Transform.Translation(isNegative ? -1.0 * offsetVectors[vertexIndex] : offsetVectors[vertexIndex]);
					location.Transform(translation);
					clay.Vertices[vertexIndex].Location = location;
					}
				// A new display object is built each time, carrying over the previous smooth level
				// and attributes.
				var offsetObject = ClayMeshBuilder.CreateClayObject(clay, SelectionCallback.Instance.DominantVisualization, previousObject.SmoothLevel, null);

				clayObjects[clayIndex] = offsetObject;
				clayObjects[clayIndex].Attributes = previousObject.Attributes.Duplicate();

				}
			}

		public Boolean TryGetOffset(out List<ClayObjectBase> offsetObjects, out List<ObjectAttributes> offsetAttributes)
			{
			RhinoDoc.ActiveDoc.Views.Redraw();

			getNumber.AcceptNothing(true);
			getNumber.AcceptCustomMessage(true);
			getNumber.SetDefaultNumber(distance);

			SelectionCallback.Instance.IsSelectionActive = false;
			getNumber.SetCommandPrompt(LocalizationGlobal.Localization.Localize.sSet_the_offset_distance);

			var result = GetResult.NoResult;


			bool confirmed = false;
			// The loop ends on Enter (Nothing, confirmed), on Cancel, or when the entered number
			// equals the current distance.
			while (result != GetResult.Nothing)
				{
				var previousDistance = distance;
				getNumber.AcceptNothing(true);
				result = getNumber.Get();
				if (result == GetResult.Nothing)
					confirmed = true;
				if (result == GetResult.Cancel)
					{
					// On cancel the method returns false, though offsetObjects is still set to the
					// current preview objects.
					clays.Clear();
					break;
					}
				if (result == GetResult.CustomMessage)
					{
					var message = getNumber.CustomMessage();

					// The message is the gumball distance posted by OnGumballChanged, which
					// becomes the prompt's default.
					getNumber.SetDefaultNumber((double)message);
					}
				if (result == GetResult.Number)
					{
					distance = getNumber.Number();
					// Typing the value already in use confirms: with distance 2, entering 2 ends
					// the loop and returns true.
					if (previousDistance == distance)
						{
						confirmed = true;
						break;
						}
					getNumber.SetDefaultNumber(distance);

					ApplyOffset(distance);
					if (gumball != null)
						gumball.Distance = distance;
					RhinoDoc.ActiveDoc.Views.Redraw();
					}
				}
			// The caller receives the live field lists, not copies.
			offsetObjects = clayObjects;
			offsetAttributes = attributes;
			// Cleanup runs on every exit from the loop, removing the gumball and preview handlers
			// and re-enabling selection.
			gumball?.Dispose();
			DisplayPipeline.PreDrawObjects -= OnPreDrawObjects;
			DisplayPipeline.CalculateBoundingBox -= OnCalculateBoundingBox;
			DisplayPipeline.CalculateBoundingBoxZoomExtents -= OnCalculateBoundingBoxZoomExtents;
			SelectionCallback.Instance.IsSelectionActive = true;

			return confirmed;
			}
		}
	}
