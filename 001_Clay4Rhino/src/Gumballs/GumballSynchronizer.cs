/*
 * Drives a set of on-screen transform handles for the clay objects currently selected in Rhino,
 * keeping one group of handles per selected object and one handle per selected region, face, edge
 * or vertex. Activate builds or refreshes the groups from the document selection, and
 * UpdateGumballDictionary records each handle's (group, slot) position. The drag events then use
 * that map to copy one handle's motion to every other handle and apply the results to each
 * object's selection groups. When a drag ends, the edited clay replaces the document objects
 * inside one undo record, and each handle's plane is captured so later rebuilds can reuse it. The
 * lists gumballGroups and selectedObjects are indexed in step with the order of the selected
 * objects, so the same i refers to the same object in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using ClayKernel.Geometry;
using ClayKernel;
using ClayToNurbs;

namespace Gumballs
{
	/// <summary>
	/// Coordinates handles across all selected clay objects so that dragging any one of them moves
	/// every selected part in the same way.
	/// </summary>
	internal sealed class GumballSynchronizer : GumballController
	{
		/// <summary>
		/// One entry per selected object, in document selection order: the object's editing wrapper
		/// paired with its handles, one per split selection region.
		/// </summary>
		private readonly List<Tuple<SymmetryClayObject, List<Clay4Rhino.Gumballs.Gumball3D>>> gumballGroups;
		/// <summary>
		/// Reverse lookup from a handle to its (group index, slot index) in gumballGroups. It is
		/// rebuilt by UpdateGumballDictionary after every change to the groups.
		/// </summary>
		private Dictionary<Clay4Rhino.Gumballs.Gumball3D, Tuple<int, int>> gumballIndex;
		/// <summary>
		/// Snapshot of each group's selected indices at the last dictionary rebuild, which
		/// SelectionChanged compares against the current selection.
		/// </summary>
		private readonly List<List<int>> previousSelections;
		/// <summary>
		/// Document objects matching gumballGroups by index; after a drag these entries are swapped
		/// for the replacement objects.
		/// </summary>
		private readonly List<Clay4Rhino.DocObjects.ClayObjectBase> selectedObjects;
		/// <summary>
		/// The drag target read from the handle at the start of a drag and passed to every follower
		/// handle during that drag.
		/// </summary>
		private AxisGumball.DragMode dragMode;
		/// <summary>
		/// Holds (object id, (gumball, slot index)) entries taken at the end of a drag. They are
		/// used to put handles back where they were when a selection is rebuilt.
		/// </summary>
		private List<KeyValuePair<Guid, Tuple<Clay4Rhino.Gumballs.Gumball3D, int>>> capturedGumballs;

		internal GumballSynchronizer() {
			gumballGroups = new List<Tuple<SymmetryClayObject, List<Clay4Rhino.Gumballs.Gumball3D>>>();
			capturedGumballs = new List<KeyValuePair<Guid, Tuple<Clay4Rhino.Gumballs.Gumball3D, int>>>();
			selectedObjects = new List<Clay4Rhino.DocObjects.ClayObjectBase>();
			previousSelections = new List<List<int>>();
		}

		internal List<Tuple<SymmetryClayObject, List<Clay4Rhino.Gumballs.Gumball3D>>> GumballGroups {
			get {
				return gumballGroups;
			}
		}

		/// <summary>
		/// While selection tracking is inactive or the controller is disabled, only the stored mode
		/// changes, and switching to OptionC also clears the lock. Otherwise a new mode is pushed
		/// to every existing handle, and the handles are rebuilt through Activate unless refresh is
		/// false. Calling with the current mode does nothing.
		/// </summary>
		internal override void ApplyMode(OptionKind mode, bool refresh = true) {
			if (!SelectionCallback.Instance.IsActive || !Enabled)
			{
				GumballController.Mode = mode;
				if (GumballController.Mode == OptionKind.OptionC)
				{
					if (IsLock)
						IsLock = false;
				}
				return;
			}
			if (mode == GumballController.Mode)
				return;

			GumballController.Mode = mode;

			foreach (var st in gumballGroups)
			{
				foreach (var gumball in st.Item2)
				{
					gumball.GumballMode = mode;
				}
			}

			if (refresh)
				Activate(false, default(Rhino.Geometry.Plane));
		}

		/// <summary>
		/// Returns true as soon as any indexed handle reports IsOn; it returns false when no index
		/// has been built yet.
		/// </summary>
		public override bool CanToggle() {
			if (gumballIndex != null)
				foreach (var instance in gumballIndex)
				{
					if (instance.Key.IsOn)
						return true;
				}
			return false;
		}

		/// <summary>
		/// With selection tracking off, every handle is disposed and the tracked objects are
		/// forgotten, so the next activation starts fresh.
		/// </summary>
		internal override void Activate(bool rebuild = false, Rhino.Geometry.Plane plane = default(Rhino.Geometry.Plane)) {
			if (!SelectionCallback.Instance.IsActive)
			{
				DisposeGumballs();
				selectedObjects.Clear();
				return;
			}
			if (!Enabled)
				return;

			var objects = DocumentTools.GetSelectedObjects<Clay4Rhino.DocObjects.ClayObjectBase>();
			// With no clay selected, SetEnabled(false) releases the handles and clears the
			// captured planes. Enabled is then set back to true so the next selection can build
			// handles again.
			if (objects.Count == 0)
			{
				if (gumballGroups.Count > 0)
					SetEnabled(false);
				Enabled = true;
				return;
			}

			// A full rebuild happens when nothing has been built yet, when no objects are tracked,
			// or when the caller forces it. Otherwise the existing handles are only refreshed
			// below.
			if (gumballGroups.Count == 0 || selectedObjects.Count == 0 || rebuild)
			{
				DisposeGumballs();
				gumballGroups.Clear();
				selectedObjects.Clear();
				CreateGumballs(objects);
			}
			if (IsLock)
				return;

			UpdateGumballs(objects);
		}

		/// <summary>
		/// Builds a fresh group for each selected object, with one handle per region returned by
		/// SplitSelection. Each handle is placed on the centroid and normal of its region, and the
		/// method finishes by rebuilding the handle index.
		/// </summary>
		private void CreateGumballs(List<Clay4Rhino.DocObjects.ClayObjectBase> objects) {
			if (GumballController.Mode == OptionKind.OptionD)
				return;

			// Rhino's own automatic gumball is switched off so that it does not appear alongside
			// these handles.
			Rhino.ApplicationSettings.ModelAidSettings.AutoGumballEnabled = false;

			foreach (var @object in objects)
			{
				var indexSet = @object.GetSelectionData().Item1;
				var gumballList = new List<Clay4Rhino.Gumballs.Gumball3D>();

				selectedObjects.Add(@object);

				var form = @object is SymmetricClayObject
					? new SymmetryClayObject(@object as SymmetricClayObject, GumballController.Mode == OptionKind.OptionB)
					: new SymmetryClayObject(@object as Clay4Rhino.DocObjects.ClayObject, GumballController.Mode == OptionKind.OptionB);

				foreach (var arrayOfPoints in SplitSelection(@object.PrimitiveClay, indexSet))
				{
					// Get Plane
					var mode = SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Object ? ClayKernel.SelectionMode.Vertex : SelectionCallback.Instance.SelectionMode;
					var gumballCenter = ClayMeshing.PointExtensions.GetSelectionCentroid(@object.PrimitiveClay, arrayOfPoints, mode);
					var gumballNormal = ClayMeshing.PointExtensions.GetSelectionNormal(@object.PrimitiveClay, arrayOfPoints, mode);
					var plane = GetPlaneFromNormal(gumballCenter, gumballNormal);
					// A degenerate normal gives an invalid plane. The fallback is a world-Z plane
					// at the centroid, or at the origin when the centroid itself is invalid.
					if (!plane.IsValid)
					{
						plane = new Rhino.Geometry.Plane(gumballCenter.IsValid ? gumballCenter : new Rhino.Geometry.Point3d(0, 0, 0), new Rhino.Geometry.Vector3d(0, 0, 1));
					}

					// Make gumball;
					var gumball = CreateGumball(plane);

					HookGumballEvents(gumball);

					gumballList.Add(gumball);
				}

				var tuple = new Tuple<SymmetryClayObject, List<Clay4Rhino.Gumballs.Gumball3D>>(
					form,
					new List<Clay4Rhino.Gumballs.Gumball3D>(gumballList));
				gumballGroups.Add(tuple);
			}

			Enabled = true;
			UpdateGumballDictionary();
		}

		/// <summary>
		/// Maps the current mode to a handle type: OptionA rotates, OptionB moves along an axis and
		/// OptionC moves in a plane. OptionD and any other mode produce no handle.
		/// </summary>
		private Clay4Rhino.Gumballs.Gumball3D CreateGumball(Rhino.Geometry.Plane plane) {
			switch (GumballController.Mode)
			{
				case OptionKind.OptionA:
					return new RotationGumball(plane);
				case OptionKind.OptionB:
					return new AxisGumball(plane);
				case OptionKind.OptionC:
					return new PlaneGumball2(plane);
				case OptionKind.OptionD:
					return null;
				default:
					return null;
			}
		}

		/// <summary>
		/// Brings the handles in line with the current selection. If the selection changed, the
		/// groups are rebuilt as empty shells; then each slot is kept and moved to its region's new
		/// plane, or replaced with a handle of the right type. A locked controller is only updated
		/// in OptionC.
		/// </summary>
		private void UpdateGumballs(List<Clay4Rhino.DocObjects.ClayObjectBase> objects) {
			if (!Enabled || (GumballController.Mode == OptionKind.OptionD || gumballGroups == null))
				return;
			if (IsLock && GumballController.Mode != OptionKind.OptionC)
				return;

			bool redraw = false;
			if (SelectionChanged(objects))
			{
				DisposeGumballs();
				gumballGroups.Clear();

				selectedObjects.Clear();

				foreach (var @object in objects)
				{
					selectedObjects.Add(@object);
					if (@object is SymmetricClayObject)
						gumballGroups.Add(new Tuple<SymmetryClayObject, List<Clay4Rhino.Gumballs.Gumball3D>>(
							new SymmetryClayObject(@object as SymmetricClayObject, GumballController.Mode == OptionKind.OptionB),
							new List<Clay4Rhino.Gumballs.Gumball3D>()));
					else
						gumballGroups.Add(new Tuple<SymmetryClayObject, List<Clay4Rhino.Gumballs.Gumball3D>>(
							new SymmetryClayObject(@object as Clay4Rhino.DocObjects.ClayObject, GumballController.Mode == OptionKind.OptionB),
							new List<Clay4Rhino.Gumballs.Gumball3D>()));
				}
				// The groups built just above have empty handle lists, so redraw tells the loop
				// below to fill each one with placeholder slots first.
				redraw = true;
			}

			for (int i = 0; i < objects.Count; i++)
			{
				var @object = objects[i];
				var indexSet = @object.GetSelectionData().Item1;
				var arrayIndexSet = SplitSelection(@object.PrimitiveClay, indexSet);
				Rhino.Geometry.Plane plane;

				if (redraw)
				{
					foreach (var g in gumballGroups[i].Item2)
						g.Dispose();
					gumballGroups[i].Item2.Clear();

					// One null placeholder is added per region, so the slot index j lines up with
					// arrayIndexSet[j]. Example: three selected vertices give three slots.
					for (int j = 0; j < arrayIndexSet.Count; j++)
						gumballGroups[i].Item2.Add(null);
				}

				// The wrapper is refreshed from its source object before the planes are computed.
				gumballGroups[i].Item1.OnClayChanged(gumballGroups[i].Item1.SourceObject);

				// In Object mode each object has one handle at slot 0. It sits on a world-Z plane
				// through the centroid of every vertex, unless a plane already exists or one was
				// captured for this object id.
				if (SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Object)
				{
					// Deal with AllGumball;
					var selectedInt = new int[@object.PrimitiveClay.Vertices.Length];
					for (int j = 0; j < selectedInt.Length; j++)
					{
						selectedInt[j] = j;
					}

					Rhino.Geometry.Point3d center;
					if (gumballGroups[i].Item2[0] == null)
					{
						center = ClayMeshing.PointExtensions.GetSelectionCentroid(@object.PrimitiveClay,
							selectedInt.ToList<int>(), ClayKernel.SelectionMode.Vertex);

						plane = new Rhino.Geometry.Plane(
							center, new Rhino.Geometry.Vector3d(0, 0, 1));
					}
					else
					{
						gumballGroups[i].Item2[0].Dispose();
						plane = gumballGroups[i].Item2[0].GetPlane();
					}

					foreach (var pair in capturedGumballs)
					{
						if (gumballGroups[i].Item1.ObjectId == pair.Key)
						{
							plane = pair.Value.Item1.GetPlane();
							break;
						}
					}

					var gumball = CreateGumball(plane);

					HookGumballEvents(gumball);

					gumballGroups[i].Item2[0] = gumball;
				}
				else
				{
					for (int j = 0; j < arrayIndexSet.Count; j++)
					{
						var indexPoints = arrayIndexSet[j];
						var center = ClayMeshing.PointExtensions.GetSelectionCentroid(@object.PrimitiveClay, indexPoints, SelectionCallback.Instance.SelectionMode);
						var normal = ClayMeshing.PointExtensions.GetSelectionNormal(@object.PrimitiveClay, indexPoints, SelectionCallback.Instance.SelectionMode);
						plane = GetPlaneFromNormal(center, normal);
						if (!plane.IsValid)
						{
							plane = new Rhino.Geometry.Plane(center, new Rhino.Geometry.Vector3d(0, 0, 1));
						}

						var currentGumball = gumballGroups[i].Item2[j];
						// Captured planes are searched in list order, and the first one matching
						// both this object's id and slot j takes priority over the freshly
						// computed plane.
						foreach (var pair in capturedGumballs)
						{
							// A captured plane is reused when its stored slot index matches this
							// group's slot, so a handle keeps its placement when the same part is
							// selected again.
							if (@object.Id == pair.Key && pair.Value.Item2 == j)
							{
								plane = pair.Value.Item1.GetPlane();
								break;
							}
						}

						bool needToAddEvent = false;

						// update gumball;
						switch (GumballController.Mode)
						{
							case OptionKind.OptionA:
							{
								if (!(currentGumball is RotationGumball))
								{
									needToAddEvent = true;
									if (currentGumball == null)
										currentGumball = new RotationGumball(plane);
									else
									{
										currentGumball.Dispose();
										currentGumball = new RotationGumball(gumballGroups[i].Item2[j].GetPlane());
									}
									// Only OptionB sets the copy flag to true; switching to
									// OptionA or OptionC sets it to false.
									gumballGroups[i].Item1.SetCopyFlag(false);
								}
								else if (currentGumball != null)
									currentGumball.SetPlane(plane);
							}
							break;

							case OptionKind.OptionB:
							{
								if (!(currentGumball is AxisGumball))
								{
									//Extrude
									needToAddEvent = true;
									if (currentGumball == null)
										currentGumball = new AxisGumball(plane);
									else
									{
										currentGumball.Dispose();
										currentGumball = new AxisGumball(gumballGroups[i].Item2[j].GetPlane());
									}
									gumballGroups[i].Item1.SetCopyFlag(true);
									// Extrude events are hooked for axis handles only in Face
									// mode, and for plane handles in Edge or Face mode.
									if (SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Face)
										currentGumball.OnChangeExtrude += OnGumballChangeExtrude;
								}
								else if (currentGumball != null)
									currentGumball.SetPlane(plane);
							}
							break;

							case OptionKind.OptionC:
							{
								if (!(currentGumball is PlaneGumball2))
								{
									//Transform
									needToAddEvent = true;
									if (currentGumball == null)
										currentGumball = new PlaneGumball2(plane);
									else
									{
										currentGumball.Dispose();
										currentGumball = new PlaneGumball2(gumballGroups[i].Item2[j].GetPlane());
									}
									gumballGroups[i].Item1.SetCopyFlag(false);
									if (SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Edge ||
										SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Face)
										currentGumball.OnChangeExtrude += OnGumballChangeExtrude;
								}
								else if (currentGumball != null)
									currentGumball.SetPlane(plane);
							}
							break;

							case OptionKind.OptionD:
								continue;

							default:
								continue;
						}

						// Move events are attached only to newly created handles; handles that are
						// reused already have them.
						if (needToAddEvent)
						{
							currentGumball.OnBeginMove += OnGumballBeginMove;
							currentGumball.OnChange += OnGumballChange;
							currentGumball.OnEndMove += OnGumballEndMove;
						}

						gumballGroups[i].Item2[j] = currentGumball;
					}
				}
			}

			UpdateGumballDictionary();
			// Redraws every view so that new or moved handles appear at once.
			Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
		}

		/// <summary>
		/// Splits selected indices into the groups that each get one handle: connected regions in
		/// Face mode, connected face groups in Edge mode, one list of all vertices in Object mode,
		/// and otherwise one single-index list per index. Example: Vertex mode with indices [4, 7,
		/// 9] gives [[4], [7], [9]], so three handles are made.
		/// </summary>
		internal static List<List<int>> SplitSelection(ClayKernel.Geometry.Clay clay, List<int> indices) {
			var arrayIndex = new List<List<int>>();
			switch (SelectionCallback.Instance.SelectionMode)
			{
				case ClayKernel.SelectionMode.Face:
					arrayIndex = ClayMeshing.RegionTopology.SplitIntoRegions(clay, indices).PrimaryGroups;
					break;
				case ClayKernel.SelectionMode.Edge:
					arrayIndex = ClayMeshing.RegionTopology.FindConnectedFaceGroups(clay, indices);
					break;
				case ClayKernel.SelectionMode.Object:
					var allGumball = new List<int>(clay.Vertices.Length);
					for (int i = 0; i < clay.Vertices.Length; i++)
					{
						allGumball.Add(i);
					}
					arrayIndex.Add(allGumball);
					break;
				default:
					foreach (int index in indices)
					{
						arrayIndex.Add(new List<int>() { index });
					}
					break;
			}
			return arrayIndex;
		}

		/// <summary>
		/// Builds a plane on center whose x axis is world Z projected onto the plane, so planes
		/// rebuilt from the same normal get the same in-plane orientation. Example: normal (1,0,0)
		/// projects Z to (0,0,1); y = normal × x = (0,-1,0), and x × y gives back (1,0,0). If the
		/// normal is parallel to Z the projection is zero, so the plane built by the constructor is
		/// returned.
		/// </summary>
		private Rhino.Geometry.Plane GetPlaneFromNormal(Rhino.Geometry.Point3d center, Rhino.Geometry.Vector3d normal) {
			var tempPlane = new Rhino.Geometry.Plane(center, normal);

			// Get the projection of the normal from the constructed plane,
			// This section is needed because this function may be used to reconstruct a previously existing
			// gumball plane from its normal, in this case the orientation of the x and y axes of the reconstructed
			// plane is not necessarily the same as the orientation in the old plane. The projected vector should be similar
			// to the normal inserted
			var normalVector = Rhino.Geometry.Vector3d.ZAxis;
			normalVector.Transform(Rhino.Geometry.Transform.PlanarProjection(tempPlane));
			// A zero projection cannot serve as an axis, so only a nonzero one replaces the
			// default orientation.
			if (normalVector.X != 0 || normalVector.Y != 0 || normalVector.Z != 0)
			{
				var yAxis = Rhino.Geometry.Vector3d.CrossProduct(normal, normalVector);
				var newPlane = new Rhino.Geometry.Plane(center, normalVector, yAxis);
				return newPlane;
			}

			return tempPlane;
		}

		/// <summary>
		/// Reports a change when the object count differs, when an object's first vertex differs
		/// from the tracked one, when no earlier snapshot exists at that position, or when the
		/// selected indices differ from the snapshot.
		/// </summary>
		private bool SelectionChanged(List<Clay4Rhino.DocObjects.ClayObjectBase> objects) {
			if (objects.Count != selectedObjects.Count)
				return true;
			for (int i = 0; i < objects.Count; i++)
			{
				if ((object)objects[i].PrimitiveClay.Vertices[0] != (object)selectedObjects[i].PrimitiveClay.Vertices[0])
					return true;

				var indexSet = objects[i].GetSelectionData().Item1;
				if (previousSelections.Count <= i)
					return true;

				var oldSet = previousSelections[i];

				if (AreIndexSetsDifferent(indexSet, oldSet))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Compares position by position, so the same indices in a different order count as a
		/// change.
		/// </summary>
		private bool AreIndexSetsDifferent(List<int> set1, List<int> set2) {
			if (set1.Count != set2.Count)
				return true;
			for (int i = 0; i < set1.Count; i++)
				if (set1[i] != set2[i])
					return true;
			return false;
		}

		/// <summary>
		/// Both the handle map and the selection snapshots are rebuilt from gumballGroups, so the
		/// map's (i, j) pairs always point at current slots.
		/// </summary>
		private void UpdateGumballDictionary() {
			gumballIndex = new Dictionary<Clay4Rhino.Gumballs.Gumball3D, Tuple<int, int>>();
			previousSelections.Clear();

			for (int i = 0; i < gumballGroups.Count; i++)
			{
				var item = gumballGroups[i];
				previousSelections.Add(new List<int>(item.Item1.GetCurrentSelection()));
				for (int j = 0; j < item.Item2.Count; j++)
					gumballIndex.Add(item.Item2[j], new Tuple<int, int>(i, j));
			}
		}

		/// <summary>
		/// At the start of a drag the drag target is recorded, the source objects are hidden and
		/// preview drawing is turned on. With only Control held the drag is marked ready instead,
		/// and the method stops before hiding anything, so the end of the drag commits nothing to
		/// the document.
		/// </summary>
		protected override void OnGumballBeginMove(object sender, EventArgs e) {
			base.OnGumballBeginMove(sender, e);

			var gumball = sender as Clay4Rhino.Gumballs.Gumball3D;
			if (gumball == null)
			{
				throw new ArgumentNullException(StringTable.GetString(18058));
			}
			dragMode = gumball.GetDragTarget();
			if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
			{
				isReady = true;
				gumball.ControlPressed = true;
				return;
			}
			foreach (var instance in selectedObjects)
			{
				if (instance.Document != null)
					instance.Document.Objects.Hide(instance.Id, true);
			}

			// When a rotation handle is dragged, every other rotation handle is disabled so that
			// only the dragged one responds to the mouse.
			if (gumball is RotationGumball)
			{
				var thisGumball = gumball as RotationGumball;

				foreach (var item in gumballIndex)
				{
					var thatGumball = item.Key as RotationGumball;
					if (thatGumball == null)
						return;

					if (thisGumball != thatGumball)
					{
						thatGumball.Enabled = false;
					}
				}
			}
			SetDisplayHooks(true);
		}

		/// <summary>
		/// Copies the dragged handle's motion to every indexed handle and applies each handle's
		/// transform to its own slot group. If there is no sender handle or no group, all handles
		/// are cleared instead.
		/// </summary>
		protected override void OnGumballChange(object sender, EventArgs e) {
			var gumball = sender as Clay4Rhino.Gumballs.Gumball3D;
			if (gumball == null || gumballGroups.Count == 0)
			{
				DisposeGumballs();
				selectedObjects.Clear();

				return;
			}

			if (gumball is PlaneGumball2)
			{
				var thisGumball = (gumball as PlaneGumball2);

				Rhino.Geometry.Vector3d move;
				// The dragged plane handle reports the distance and direction moved along
				// dragMode. Each other handle turns that same move into its own axis transform,
				// and the dragged handle uses its full transform.
				var moveValue = thisGumball.GetAxisDistance(dragMode, out move);

				//Refreh all gumball
				foreach (var pair in gumballIndex)
				{
					var thatGumball = pair.Key as PlaneGumball2;
					if (thatGumball == null)
					{
						return;
					}

					var newTransform = thisGumball == thatGumball
						? thisGumball.GetTransform()
						: thatGumball.GetAxisTransform(move, moveValue, dragMode);

					if (newTransform.IsValid)
					{
						gumballGroups[pair.Value.Item1].Item1.TransformSelectionGroup(newTransform, pair.Value.Item2);
						thatGumball.CommitPlane();
					}
				}
			}

			if (gumball is RotationGumball)
			{
				// With Shift held during a rotation, every group is re-initialized before the
				// transforms are applied.
				if (gumball.ShiftPressed)
				{
					foreach (var instance in gumballGroups)
					{
						instance.Item1.Initialize();
					}
				}
				var thisGumball = (gumball as RotationGumball);
				foreach (var pair in gumballIndex)
				{
					var thatGumball = pair.Key as RotationGumball;
					if (thatGumball == null)
					{
						return;
					}

					if (thisGumball != thatGumball)
					{
						// Each follower restarts its drag at the dragged handle's current angle,
						// so every handle rotates by the same amount about its own plane.
						thatGumball.StartDrag(thisGumball.CurrentAngle, dragMode);
					}

					var newTransform = thatGumball.GetTransform();
					if (newTransform.IsValid)
					{
						gumballGroups[pair.Value.Item1].Item1.TransformSelectionGroup(newTransform, pair.Value.Item2);
					}
				}
			}

			if (gumball is AxisGumball)
			{
				var thisGumball = (gumball as AxisGumball);

				Rhino.Geometry.Vector3d move;
				// Followers move by the same vector and distance as the dragged axis handle after
				// taking on its drag mode.
				double distance = thisGumball.GetDragDistance(out move);

				foreach (var pair in gumballIndex)
				{
					var thatGumball = pair.Key as AxisGumball;
					if (thatGumball == null)
					{
						return;
					}

					thatGumball.Mode = dragMode;
					if (thisGumball != thatGumball)
					{
						thatGumball.MoveHandle(move, distance);
					}
					var newTransform = thatGumball.GetTransform();
					if (newTransform.IsValid)
					{
						gumballGroups[pair.Value.Item1].Item1.TransformSelectionGroup(newTransform, pair.Value.Item2);
					}
				}
			}
			Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
		}

		/// <summary>
		/// On the first extrude event of a drag (isDirty false), Face mode merges each group's
		/// selection groups once, using the HashSet so a group with several handles is not merged
		/// twice. Other modes apply each plane handle's transform to its slot. isDirty is then set,
		/// so later events in the same drag go to OnGumballChange; OnGumballEndMove clears it.
		/// </summary>
		protected override void OnGumballChangeExtrude(object sender, EventArgs e) {
			var gumball = sender as Clay4Rhino.Gumballs.Gumball3D;
			if (gumball == null || gumballGroups.Count == 0)
			{
				DisposeGumballs();

				selectedObjects.Clear();

				return;
			}

			if (SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Face)
			{
				if (!isDirty)
				{
					if (gumball is PlaneGumball2)
					{
						var indexSet = new HashSet<int>();
						foreach (var pair in gumballIndex)
						{
							if (!(pair.Key is PlaneGumball2))
								return;

							if (!indexSet.Contains(pair.Value.Item1))
							{
								gumballGroups[pair.Value.Item1].Item1.MergeSelectionGroups();
								indexSet.Add(pair.Value.Item1);
							}
						}
					}
					else if (gumball is AxisGumball)
					{
						var indexSet = new HashSet<int>();
						foreach (var pair in gumballIndex)
						{
							if (!(pair.Key is AxisGumball))
								return;

							if (!indexSet.Contains(pair.Value.Item1))
							{
								gumballGroups[pair.Value.Item1].Item1.MergeSelectionGroups();
								indexSet.Add(pair.Value.Item1);
							}
						}
					}
				}
				else
				{
					OnGumballChange(sender, e);
					return;
				}
			}
			else
			{
				if (isDirty)
				{
					OnGumballChange(sender, e);
					return;
				}
				foreach (var pair in gumballIndex)
				{
					if (!(pair.Key is PlaneGumball2))
						return;

					gumballGroups[pair.Value.Item1].Item1.TransformGroup(pair.Key.GetTransform(), pair.Value.Item2);
				}
			}

			Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
			isDirty = true;
		}

		/// <summary>
		/// Ends a drag by returning all handles to hover state, then writing the edits back unless
		/// the drag was marked ready by Control. Finally each handle's plane is captured for reuse.
		/// </summary>
		protected override void OnGumballEndMove(object sender, EventArgs e) {
			base.OnGumballEndMove(sender, e);
			Clay4Rhino.Gumballs.Gumball3D gumball = sender as Clay4Rhino.Gumballs.Gumball3D;

			// Restore all instance
			if (gumballGroups.Count == 0)
				return;

			foreach (var pair in gumballIndex)
				pair.Key.MoveDragStateToHover();

			Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;

			if (!isReady)
			{
				foreach (var instance in selectedObjects)
				{
					if (instance.Document != null)
						instance.Document.Objects.Show(instance.Id, true);
				}

				// All object replacements go inside one undo record, so a single undo reverts the
				// drag for every selected object.
				IsApplyingChanges = true;
				var uiid = doc.BeginUndoRecord(LocalizationGlobal.Localization.Localize.sGumball_Replacement);

				for (int i = 0; i < gumballGroups.Count; i++)
				{
					var tuple = gumballGroups[i];
					tuple.Item1.OnDeselect();

					doc.Objects.Show(selectedObjects[i].Id, true);
					// Fast preview is turned off before the meshes are fully rebuilt, so the
					// replaced document object carries final meshes. The selected indices are then
					// put back on the new object.
					tuple.Item1.clayObject.FastPreview = false;
					tuple.Item1.clayObject.RebuildMeshes(true);
					var objRef = new Rhino.DocObjects.ObjRef(selectedObjects[i].Id);
					doc.Objects.Replace(objRef, tuple.Item1.clayObject);
					gumballGroups[i].Item1.clayObject.SetSelectedIndices(gumballGroups[i].Item1.GetCurrentSelection(), true);
				}
				// object handle update
				SetDisplayHooks(false);
				doc.EndUndoRecord(uiid);
				// This runs after the undo record closes. The tracked objects and wrappers are
				// pointed at the replacement objects so the next drag edits the current document
				// objects.
				for (int i = 0; i < gumballGroups.Count; i++)
				{
					var newChild = gumballGroups[i].Item1.clayObject;
					selectedObjects[i] = newChild;
					Clay4Rhino.DocObjects.ClayObjectBase obj;
					if (gumballGroups[i].Item1.clayObject is SymmetricClayObject)
						obj = gumballGroups[i].Item1.clayObject as SymmetricClayObject;
					else
						obj = gumballGroups[i].Item1.clayObject as Clay4Rhino.DocObjects.ClayObject;

					gumballGroups[i].Item1.OnClayChanged(obj);
				}
				IsApplyingChanges = false;
			}
			isDirty = false;
			isReady = false;

			if (gumball != null)
			{
				gumball.ControlPressed = false;
				// j counts slots across all groups, so capturedGumballs is a flat list holding one
				// entry per handle. Example: groups with 2 and 1 handles give entries 0, 1 and 2,
				// tagged with slot indices 0, 1 and 0. Existing entries are overwritten by
				// position, and longer lists keep their extra tail.
				int j = 0;
				for (int i = 0; i < gumballGroups.Count; i++)
				{
					var tuple = new Tuple<Clay4Rhino.Gumballs.Gumball3D, int>(gumball, j);
					foreach (var g in gumballGroups[i].Item2)
					{
						Tuple<int, int> value;
						if (gumball == g)
						{
							if (gumballIndex.TryGetValue(gumball, out value))
								tuple = new Tuple<Clay4Rhino.Gumballs.Gumball3D, int>(gumball, value.Item2);
						}
						else if (gumballIndex.TryGetValue(g, out value))
						{
							tuple = new Tuple<Clay4Rhino.Gumballs.Gumball3D, int>(g, value.Item2);
						}

						var pair = new KeyValuePair<Guid, Tuple<Clay4Rhino.Gumballs.Gumball3D, int>>(selectedObjects[i].Id, tuple);
						if (capturedGumballs.Count > j)
							capturedGumballs[j] = pair;
						else
							capturedGumballs.Add(pair);
						j++;
					}
				}
			}

			Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
		}

		/// <summary>
		/// Enabling re-runs Activate. Disabling drops every captured plane and releases the
		/// handles, so the next build uses freshly computed planes.
		/// </summary>
		private void SetEnabled(bool enabled) {
			Enabled = enabled;
			if (enabled)
				Activate(false, default(Rhino.Geometry.Plane));
			else
			{
				// Delete Capture Dictionary
				capturedGumballs = new List<KeyValuePair<Guid, Tuple<Clay4Rhino.Gumballs.Gumball3D, int>>>();
				ReleaseGumballs();
			}
		}
	}

}
