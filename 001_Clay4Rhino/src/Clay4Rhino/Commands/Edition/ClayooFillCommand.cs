using Gumballs;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


namespace Clay4Rhino.Commands.Edition
{
	/// <summary>
	/// Clay4Rhino command definition.
	/// Fills the holes bounded by the selected edges.
	/// </summary>
	[System.Runtime.InteropServices.Guid("9a217faa-125f-4205-b958-6c034906883a")]
	[HotKeysDefinition.HotKeysDefinition("7A27FED1-16B3-4B88-9800-10C9B295E7D1", HotKeysDefinition.DefaultModes.EditionMode, HotKeysDefinition.UiCategory.Edition, 10,
	                                     typeof(ClayooFillCommand), "Hotkey", "HotkeyIcon", "HotkeyTitle",
	                                     System.Windows.Forms.Keys.F, System.Windows.Forms.Keys.None)]
	public sealed class ClayooFillCommand : ClayBaseCommand<ClayBaseViewModel>
	{
		#region Properties

		public static ClayooFillCommand Instance { get; private set; }

		public override string EnglishName
		{
			get { return LocalizationGlobal.Localization.Common._ClayFill; }
		}

		public override string LocalName
		{
			get { return LocalizationGlobal.Localization.Localize._ClayFill; }
		}

		public override bool MandatoryEdit
		{
			get { return true; }
		}

		#endregion

		#region Constructors

		public ClayooFillCommand()
		{
			Instance = this;
		}

		#endregion

		#region Methods

		public static void Hotkey()
		{
			RunScriptHelper.Run(StringTable.GetString(9510) + LocalizationGlobal.Localization.Common._ClayFill, true, "");
		}

		public static string HotkeyTitle(Guid guid)
		{
			return LocalizationGlobal.Localization.Localize.cFill;
		}

		public static Bitmap HotkeyIcon(Guid guid)
		{
			return ImageResources.ICO_CLAYOO_EDITION_FILL;
		}

		protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			// Do the base commands checkup
			if (base.RunCommand(doc, mode) != Rhino.Commands.Result.Success)
				return Rhino.Commands.Result.Failure;

			// Save the operation settings
			SelectionMode selMode = SelectionCallback.Instance.SelectionMode;

			// Set the environment for the mesh point selector
			if (selMode != SelectionMode.Edge && selMode != SelectionMode.Object)
			{
				// A selection made in another mode cannot be read as edges, so it is cleared
				// before switching to Edge mode. Object mode is kept, so that whole objects can be
				// filled.
				doc.Objects.UnselectAll();
				SelectionCallback.Instance.SelectionMode = SelectionMode.Edge;
			}

			// Get the selected ClayObjects
			var clayObjs = DocumentTools.GetSelectedObjects<ClayObjectBase>();

			// Check the input
			Dictionary<Guid, ObjectSelectionState> graph;
			// Nothing is preselected, so the user picks edges by hand; a failed pick ends the
			// command with Nothing and leaves the document untouched.
			if (clayObjs.Count <= 0)
			{
				// Input by hand!
				if (!DocumentTools.PickObjects(LocalizationGlobal.Localization.Localize.sSelect_edges_and_press_Enter, SelectionMode.Edge, out graph, 0, 0))
				{
					RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sThere_are_no_objects_to_fill);
					Dispose();
					return Rhino.Commands.Result.Nothing;
				}
			}
			else
				graph = ObjectSelectionState.CreateSelectionStates(clayObjs);

			// Do the fill operation for every selected ClayObject
			foreach (var pair in graph)
			{
				var clayObject = pair.Value.ClayObjectSelected;
				var clay = clayObject.GetClay();
				var edges = pair.Value.OperationSelection;

				// The mode is read again after any pick. In Edge mode, only the boundary loops
				// that hold a selected edge are filled. In Object mode, every open boundary is
				// filled and the edges are ignored.
				Clay resultClay = SelectionCallback.Instance.SelectionMode == SelectionMode.Edge
					? FillSelectedEdges(clay, edges)
					: FillBoundaries(clay, clayObject.GetSymmetryInfo());

				// A null result means the fill failed and its error was already printed; that
				// object keeps its original clay.
				if (resultClay != null)
				{
					// Create the morphed mesh
					ClayObjectBase obj = ClayMeshBuilder.CreateClayObject(resultClay,
						SelectionCallback.Instance.DominantVisualization, clayObject.SmoothLevel, clayObject.GetSymmetryInfo());
					// The replacement gets a copy of the original's attributes, so it keeps its
					// layer, colour and other attributes.
					obj.Attributes = clayObject.Attributes.Duplicate();
					RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(clayObject.Id), obj);
				}
			}

			// End the operation
			RhinoDoc.ActiveDoc.Objects.UnselectAll();
			// Restores the mode saved on entry, even when it was forced to Edge above.
			SelectionCallback.Instance.SelectionMode = selMode;

			Dispose();

			return Rhino.Commands.Result.Success;
		}
		/// <summary>
		/// Returns false only when border detection fails. A selected edge that is not on any
		/// boundary is ignored. Each chain is added once and in boundary order, so three selected
		/// edges on one hole give one chain.
		/// </summary>
		private static bool GetChainsOfSelectedEdges(Clay clay, List<int> selection, out List<List<int>> selectedBoundaries)
		{
			selectedBoundaries = null;

			// Get the boundaries
			List<List<int>> bounds = GetBoundaries(clay);
			if (bounds == null)
				return false;

			// Traverse the selection
			var chains = new System.Collections.BitArray(bounds.Count);
			foreach (var edge in selection)
			{
				int bound = edge;
				for (int i = 0; i < bounds.Count; i++)
				{
					if (bounds[i].Contains(bound))
					{
						chains[i] = true;
						break;
					}
				}
			}

			// Convert the selected chain into a list
			selectedBoundaries = new List<List<int>>();
			for (int i = 0; i < chains.Count; i++)
			{
				if (chains[i])
					selectedBoundaries.Add(bounds[i]);
			}

			return true;
		}
		/// <summary>
		/// Returns null after printing the error text when the border edges cannot be found;
		/// otherwise returns one list of edge indices per boundary chain.
		/// </summary>
		private static List<List<int>> GetBoundaries(Clay clay)
		{
			// Find all edges that are at the border of the mesh
			var borderEdges = ClayMeshing.BitArrayHelpers.SelectWhere(clay, new Func<Clay, int, bool>(ClayMeshing.BitArrayHelpers.IsBoundaryEdge));

			if (borderEdges.HasError)
			{
				RhinoApp.WriteLine(borderEdges.ErrorMessage);
				return null;
			}

			// Find the boundaries (chains of border edges)
			return ClayMeshing.RegionTopology.FindConnectedFaceGroups(clay, borderEdges.Indices);
		}
		private Clay FillBoundaries(Clay clay, SymmetryInfoV2 symm)
		{
			// Get all the border edges (seperated in boundary loops)
			var borderEdges = GetBoundaries(clay);
			if (borderEdges == null)
				return null;


			// On a symmetric clay, the seam edges are left out so the mirror plane stays open.
			if (symm.HasSymmetry)
			{
				// Remove symmetry boundary
				// Because mesh fill currently does not work in symmetric mesh

				var symmetryRemovedBorderEdges = RemoveSymmBoundary(symm, borderEdges);

				// Create fill polygons between the edges and return the combined result
				return CreateFillPolygons(clay, symmetryRemovedBorderEdges);
			}

			// Create fill polygons between the edges and return the combined result
			return CreateFillPolygons(clay, borderEdges);
		}

		/// <summary>
		/// Drops the seam edges from every loop. A loop made only of seam edges is dropped
		/// completely, so the result can hold fewer loops than the input.
		/// </summary>
		List<List<int>> RemoveSymmBoundary(SymmetryInfoV2 symm, List<List<int>> borderEdges)
		{
			var borderEdgesNew = new List<List<int>>(borderEdges.Count);

			foreach (var border in borderEdges)
			{
				var listTmp = new List<int>(border.Count);

				foreach (var id in border)
				{
					if (symm.EdgeSymmetryBounds.Contains(id)) continue;
					listTmp.Add(id);
				}

				if (listTmp.Count > 0)
					borderEdgesNew.Add(listTmp);
			}

			return borderEdgesNew;
		}
		private Clay FillSelectedEdges(Clay clay, List<int> selectedEdges)
		{
			// Get chains of edges that contain selected edges
			List<List<int>> selectedBoundaries;
			return !GetChainsOfSelectedEdges(clay, selectedEdges, out selectedBoundaries)
				? null
				: CreateFillPolygons(clay, selectedBoundaries);
		}
		/// <summary>
		/// Fills first, then post-processes the first result clay. An error from either step is
		/// printed and gives null. Only ResultClays[0] is ever used.
		/// </summary>
		Clay CreateFillPolygons(Clay clay, List<List<int>> boundaries)
		{
			// Create fill polygons between the edges and return the combined result
			var fillResult = ClayMeshing.ClayCutter.MergeChainedLoops(clay, boundaries);
			if (!fillResult.HasError)
				fillResult = ClayMeshing.ClayCutter.OrientClay(fillResult.Clays[0]);

			// Error ?
			if (fillResult.HasError)
			{
				RhinoApp.WriteLine(fillResult.ErrorMessage);
				return null;
			}

			// Return
			return fillResult.Clays[0];
		}
		#endregion
	}
}
