/*
 * Deletes the current selection from clay objects in the active Rhino document. Objects are
 * removed whole in object-selection mode or when they report selection state 2. Otherwise a copy
 * of the clay loses the selected vertices, edges or faces through ClayCutter. A single selected
 * vertex first has its surrounding edges dissolved into faces by AutoDeleteEdge. A rebuilt object
 * with the old attributes and symmetry then replaces the original, with IsReplacingObjects held
 * true while the replacement loop runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Operations;
using ClayKernel.Symmetry;
using ClayToNurbs;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Gumballs;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using RhinoWindows;
using HotKeysDefinition;
using Triangulation;
using Guid = System.Guid;
using Result = Rhino.Commands.Result;

namespace Clay4Rhino.Commands.Edition
{


    /// <summary>
    /// Represents the ClayooDelete command.
    /// </summary>
    [System.Runtime.InteropServices.Guid("14537ec1-ad11-4d1f-a98f-a5fe2172c8a6")]
    public sealed class ClayooDelete : ClayBaseCommand<ClayBaseViewModel>
    {
        #region Public fields

        /// <summary>
        /// Gets the only instance of the ClayooDelete command.
        /// </summary>
        #region Singleton

        private static ClayooDelete _ClayooDelete;

        /// <summary>
        /// Set true before the replacement loop and cleared on both return paths that follow, so
        /// code reaching the command through Instance can see when a replacement is in progress.
        /// </summary>
        public bool IsReplacingObjects = false;
        /// <summary>
        /// Initializes a new instance of the ClayooDelete class.
        /// </summary>
        public ClayooDelete()
        {
            // Each construction overwrites the static reference, so Instance returns the most
            // recently created command.
            _ClayooDelete = this;
        }

        /// <summary>
        /// Gets the only instance of the command.
        /// </summary>
        public static ClayooDelete Instance => _ClayooDelete;
        #endregion

        #region Mandatory Methods
        /// <summary>
        /// this methods return the English name of the command for the macro recording 
        /// to be language-independent.
        /// </summary>
        public override string EnglishName => Localization.Common._ClayDelete;

        /// <summary>
        /// this methods return the Local name of the command for the command history. 
        /// It can be the same as the English one. 
        /// </summary>
        public override string LocalName => Localization.Localize._ClayDelete;
        #endregion

        /// <summary>
        /// Determines if this command can be used within a Command Macro.
        /// </summary>
        public override bool MandatoryEdit => true;
        #endregion

        #region Run command
        /// <summary>
        /// Callback function on run command.
        /// </summary>
        /// <param name="doc"> parameter. </param>
        /// <param name="mode"> parameter. </param>
        /// <returns> Result of the command (Cancel, Failed, ...). </returns>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Any non-success result from the base command, including cancel or nothing, is
            // reported as a failure.
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;
            // Without an active selection the command releases itself and fails without touching
            // the document.
            if (!SelectionCallback.Instance.IsSelectionActive)
            {
                Dispose();
                return Result.Failure;
            }
            IsReplacingObjects = true;
            foreach (var v in DocumentTools.GetSelectedObjects<ClayObjectBase>())
            {
                if (v != null)
                {
                    // Item1 holds the selected element indices that are passed on to the delete
                    // operation; Item2 is not read here.
                    Tuple<List<int>, System.Collections.BitArray> list = v.GetSelectionSnapshot();
                    if (SelectionCallback.Instance.SelectionMode == SelectionMode.ClayObject ||
                        v.IsSelected(false) == 2)
                    {
                        // Whole-object deletion skips the rebuild below entirely.
                        bool deletedObj = Rhino.RhinoDoc.ActiveDoc.Objects.Delete(v, true);
                        continue;
                    }
                    // Edits are made on a new Clay built from the object's clay, and the result
                    // goes into a new object through Replace.
                    Clay clay = new Clay(v.GetClay());
                    if (SelectionCallback.Instance.SelectionMode == SelectionMode.Vertices)
                    {
                        // The edge-dissolving pre-step runs only when exactly one vertex is
                        // selected.
                        if (list.Item1.Count == 1 )
                        {
                            AutoDeleteEdge(ref clay, list.Item1);
                        }
                    }
                    // Vertices is the default for vertex mode and for any mode not matched below.
                    DeleteType deleteType = DeleteType.Vertices;
                    switch (SelectionCallback.Instance.SelectionMode)
                    {
                        case SelectionMode.Edges:
                            deleteType = DeleteType.Edges;
                            break;
                        case SelectionMode.Faces:
                            deleteType = DeleteType.Faces;
                            break;
                        case SelectionMode.ClayObject:
                            IsReplacingObjects = false;
                            Dispose();
                            return Result.Failure;
                    }
                    var operationResult = ClayMeshing.ClayCutter.DeleteElements(clay,
                        list.Item1, deleteType);
                    // On error the message is printed and the unmodified copy is still rebuilt and
                    // used to replace the object.
                    if (operationResult.HasError)
                    {
                        RhinoApp.WriteLine(v.Name + " : " + operationResult.ErrorMessage);
                    }
                    else
                    {
                        clay = operationResult.Clays[0];
                    }
                    // The new object gets a new SymmetryInfoV2 built from the old object's
                    // symmetry info, with its view mode and smooth level carried over.
                    SymmetryInfoV2 symInfoClone = new SymmetryInfoV2(v.GetSymmetryInfo());
                    var objectBase = ClayMeshBuilder.CreateClayObject(clay, v.ViewMode, v.SmoothLevel, symInfoClone);
                    objectBase.Attributes = v.Attributes.Duplicate();
                    bool replaceByGated =
                        doc.Objects.Replace(new ObjRef(v.Id), objectBase);
                    objectBase.SetSelectedIndices(null, true);
                }
            }
            IsReplacingObjects = false;
            Dispose();
            return Result.Success;
        }

        /// <summary>
        /// For each vertex index, collects the edges of the faces around that vertex that do not
        /// touch it and groups them into loops. Loops with more than one edge are ordered and
        /// rebuilt as faces by BuildFromLoops. An empty loop set or a build error returns from the
        /// whole method, so any remaining indices are not processed.
        /// </summary>
        private static void AutoDeleteEdge(ref Clay clay, IEnumerable<int> aEdges)
        {
            
                foreach (int individualEdgeIndex in aEdges)
                {
                // A fresh visit stamp is written into the Id of every face around the vertex and
                // passed to BuildFromLoops with the loops.
                uint operationIndex = clay.NextVisitStamp();
                int[] ed = clay.Vertices[individualEdgeIndex].Edges;
                //we store all the closer edges, and create faces for each.
                bool delEdger = clay.Vertices[individualEdgeIndex].CurrentEdges == 2;
                Dictionary<int, List<int>> newPreFaces = new Dictionary<int, List<int>>();
                if (!delEdger)
                {
                    newPreFaces.Add(0, new List<int>());
                }
                int afNum = 0;
                for (int i = 0; i < clay.Vertices[individualEdgeIndex].CurrentEdges; i++)
                {
                    int afIndex = ed[i];
                    Edge af = clay.Edges[afIndex];
                    int[] afFaces = af.Faces;
                    for (int j = 0; j < af.FacesAdj; j++)
                    {
                        int indexInFacesList = afFaces[j];
                        Face f = clay.Faces[indexInFacesList];
                        f.Id = operationIndex;
                        int[] afirstf = f.Edges;
                        if (delEdger)
                        {
                            afNum = indexInFacesList;
                            if (!newPreFaces.ContainsKey(afNum))
                            {
                                newPreFaces.Add(afNum, new List<int>());
                            }
                        }
                        for (int k = 0; k < f.CurrentEdges; k++)
                        {
                            int indexInEdgesList = afirstf[k];
                            // An edge shared by two collected faces is added only once.
                            if (newPreFaces[afNum].Contains(indexInEdgesList)) continue;
                            // Edges with either endpoint at the vertex are dropped, so the loops
                            // run only around its outer ring.
                            if (clay.Edges[indexInEdgesList].I == individualEdgeIndex) continue;
                            if (clay.Edges[indexInEdgesList].J == individualEdgeIndex) continue;
                            newPreFaces[afNum].Add(indexInEdgesList);
                        }
                    }
                }
                // Key 0 is always present outside the two-edge case, so an empty dictionary only
                // happens there when no adjacent faces were found.
                if (newPreFaces.Count < 1)
                {
                    continue;
                }
                List<List<List<int>>> prefaces = new List<List<List<int>>> { new List<List<int>>() };
                foreach (var fNum in newPreFaces)
                {
                    // A list with one edge cannot form a closed loop and is left out.
                    if (fNum.Value.Count > 1)
                    {
                        var orderedLoop = ClayMeshing.RegionTopology.OrderLoopEdges(clay, fNum.Value);
                        prefaces[0].Add(orderedLoop.StartIndices);
                    }
                }
                if (prefaces[0].Count < 1)
                    return;
                var create = ClayMeshing.ClayCutter.BuildFromLoops(clay, prefaces, operationIndex);
                if (create.HasError)
                {
                    RhinoApp.WriteLine(create.ErrorMessage);
                    return;
                }
                // The rebuilt clay replaces the working copy, so the next index and the caller see
                // the result.
                clay = create.Clays[0];
            }
        }
    }
    #endregion
}
