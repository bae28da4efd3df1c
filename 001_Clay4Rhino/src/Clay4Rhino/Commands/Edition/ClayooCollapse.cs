/*
 * Collapses the selected parts of one or more clay objects into a single point at the average
 * location of their vertices, then writes the result back into the Rhino document. RunCommand
 * gathers the selection, from objects already selected or by prompting, and sends one object down
 * the single-object path and several down the join path. Both paths first build per-object vertex
 * index lists and one shared centroid, then build a Clay per object with those vertices moved onto
 * the centroid. The single path passes its Clay to OffsetClay, while the multiple path joins all
 * of them into one. The new object replaces the first selected object and the collapsed vertex is
 * reselected in vertex mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Clay4Rhino.App;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using LocalizationGlobal;
using Clay4Rhino.DocObjects;
using Rhino.DocObjects;
using HotKeysDefinition;
using Gumballs;

namespace Clay4Rhino.Commands.Edition
{
    [System.Runtime.InteropServices.Guid("743bf5cc-4bc1-4c43-8411-d1acf91a82eb")]
    [HotKeysDefinition.HotKeysDefinition("BB5443F1-92B8-420C-8F20-3FD84FDE8E1E", DefaultModes.All, UiCategory.Edition, 8,
        typeof(ClayooCollapse),
        "Hotkey", "HotkeyIcon", "HotkeyTitle",
        System.Windows.Forms.Keys.C, System.Windows.Forms.Keys.None)]
    public sealed class ClayooCollapse : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Holds the most recently constructed command; each constructor call overwrites it, and
        /// Instance returns it.
        /// </summary>
        static ClayooCollapse _instance;

        public ClayooCollapse()
        {
            _instance = this;
        }

        public static ClayooCollapse Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return Localization.Common._ClayCollapse; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClayCollapse; }
        }

        public override bool MandatoryEdit
        {
            get { return true; }
        }

        #region hotkeys
        public static void Hotkey()
        {
            // The "_-" prefix runs the command by its English name in its command-line form, so
            // the hotkey does not depend on the UI language.
            RunScriptHelper.Run("_-" + Localization.Common._ClayCollapse, true, "");
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cCollapse;
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_EDITION_COLLAPSE;
        }

        #endregion

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {

            // Any non-success from the base check is reported as Failure, not passed through.
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;


            Dictionary<Guid, ObjectSelectionState> objectDictionary;

            // A failed or cancelled pick ends the command with Nothing rather than Failure.
            if (!AquireObjectToEdit(out objectDictionary))
            {
                Dispose();
                return Result.Nothing;
            }

            // More than one object goes to the join path and exactly one goes to the single path.
            // An empty dictionary falls through to Dispose and Failure.
            if (objectDictionary.Count > 1)
                return multipleObjectEdition(doc, objectDictionary);
            else if (objectDictionary.Count == 1)
                return singleObjectEdition(doc, objectDictionary);

            Dispose();
            return Result.Failure;
        }




        Result singleObjectEdition(RhinoDoc doc, Dictionary<Guid, ObjectSelectionState> objectDictionary)
        {
            int operatingLayerIndex;
            ObjectSelectionState sco = objectDictionary.ElementAt(0).Value;

            // operatingLayerIndex stays -1 unless the selection is a multiple-set symmetric one.
            // In that case it is later used to map the reselected vertex.
            bool symmetry = symmetryEditionActiveAndAplicable(sco.ClayObjectSelected, out operatingLayerIndex);


            Point3d centralPoint;
            var selectionsList = getAllObjectsSelectionCollapseList(objectDictionary, symmetry, out centralPoint);
            if (selectionsList == null)
                return Result.Failure;

            // getClaysToCollapse returns one Clay per dictionary entry, so index 0 is the only
            // object here. selectionsList[0] is its list of collapsed vertex indices.
            var result = ClayMeshing.ClayCutter.OffsetClay(getClaysToCollapse(objectDictionary, selectionsList, centralPoint, symmetry)[0], RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, selectionsList[0]);

            if (result.HasError)
            {
                RhinoApp.WriteLine(result.ErrorMessage);
                Dispose();
                return Result.Failure;
            }

            var clay = result.Clays[0];

            VisualizationMode vm = SelectionCallback.Instance.DominantVisualization;

            int smoothLevel = sco.ClayObjectSelected.SmoothLevel;

            SymmetryInfoV2 symInfo;
            if (symmetry)
                symInfo = sco.ClayObjectSelected.GetSymmetryInfo();
            else
                symInfo = null;

            // Symmetry info is passed only when the symmetric path was taken, so the new object
            // has no symmetry otherwise.
            var claysObject = ClayMeshBuilder.CreateClayObject(clay, vm, smoothLevel, (symmetry? symInfo:null));

            // Locates the collapsed vertex by the centroid position and reselects it, mapped to
            // its primary symmetric index when a symmetry layer was found.
            ChangeObjectGeometry(claysObject, ClayMeshing.PointExtensions.ToPoint3f(centralPoint), operatingLayerIndex);

            changeObjectReferenceOnDocument(doc, sco.ClayObjectSelected, claysObject);

            Dispose();
            return Result.Success;
        }


        /// <summary>
        /// Returns true only for a symmetric object whose current selection maps to multiple
        /// symmetric sets. When the object has symmetry but the selection does not map that way,
        /// SelectionCallback.SymmetryBroken is set before returning false.
        /// </summary>
        private bool symmetryEditionActiveAndAplicable(ClayObjectBase mesh, out int operatingLayerIndex)
        {
            operatingLayerIndex = -1;


            SymmetryInfoV2 syminfo = mesh.GetSymmetryInfo();

            if (!syminfo.HasSymmetry)
                return false;


            Clay meshClay = mesh.GetClay();


            SymmetryGroupMap op = ClayMeshing.SymmetrySelector.BuildSymmetryMap(mesh.GetSelectionData().Item1, SelectionCallback.Instance.SelectionMode, syminfo, meshClay);

            // The first key of the symmetry map becomes the operating layer that
            // ChangeObjectGeometry uses later.
            if (op.GetSelectionType() == ClayKernel.Symmetry.Selection.SymmetrySelectionType.MultipleSetSymmetrycSelection)
                operatingLayerIndex = op.GetKeyList()[0];
            else
                SelectionCallback.Instance.SymmetryBroken = true;


            return op.GetSelectionType() == ClayKernel.Symmetry.Selection.SymmetrySelectionType.MultipleSetSymmetrycSelection;
        }



        Result multipleObjectEdition(RhinoDoc doc, Dictionary<Guid, ObjectSelectionState> objectDictionary)
        {
            Point3d c_point;
            // Symmetry is always off when joining, so each object contributes its PrimitiveClay
            // and DocumentSelection.
            var selectionsList = getAllObjectsSelectionCollapseList(objectDictionary, false, out c_point);
            if (selectionsList == null)
                return Result.Failure;

            // The per-object Clays, each with its selection already moved to the shared centroid,
            // are merged into one Clay. Result.Clays[0] is taken as the joined result.
            var result = ClayMeshing.ClayCutter.JoinClays(getClaysToCollapse(objectDictionary, selectionsList, c_point, false).ToArray(), true, true);
            if (result.HasError)
            {
                RhinoApp.WriteLine(result.ErrorMessage);
                Dispose();
                return Result.Failure;
            }

            var clay = result.Clays[0];

            VisualizationMode vm = SelectionCallback.Instance.DominantVisualization;
            
            var firstObject = objectDictionary.ElementAt(0);

            // The smooth level comes from the first dictionary entry, and the joined object gets
            // no symmetry info.
            var claysObject = ClayMeshBuilder.CreateClayObject(clay, vm, firstObject.Value.ClayObjectSelected.SmoothLevel, null);

            ChangeObjectGeometry(claysObject, ClayMeshing.PointExtensions.ToPoint3f(c_point));

            changeObjectReferenceOnDocument(doc, firstObject.Value.ClayObjectSelected, claysObject);

            // Entry 0 was replaced with the joined object above, so only entries 1 and up are
            // deleted from the document.
            for (int i = 1; i < objectDictionary.Count; i++)
            {
                var entry = objectDictionary.ElementAt(i);
                doc.Objects.Delete(entry.Key,true);
            }

            Dispose();
            return Result.Success;
        }


        /// <summary>
        /// Swaps the document object for the new clay under the same Id. It then clears the
        /// selection and deactivates the gumball, leaving only the new object selected.
        /// </summary>
        private void changeObjectReferenceOnDocument(RhinoDoc doc, ClayObjectBase objectToChange, ClayObjectBase clayObject)
        {


            doc.Objects.Replace(new ObjRef(objectToChange.Id), clayObject);
            doc.Objects.UnselectAll();

            GumballController.GetCurrent().Activate(false, default(Plane));
            
            doc.Objects.Select(new ObjRef(clayObject.Id));
        }


        private void ChangeObjectGeometry(ClayObjectBase obj, Point3f location, int deleteSymSelectionIndex = -1)
        {

            // Forces vertex mode so the single collapsed vertex can be shown as the selection.
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Vertex)
                SelectionCallback.Instance.SelectionMode = SelectionMode.Vertex;
            

            var clay = obj.GetClay();
            for (int i = 0; i < clay.Vertices.Length; i++)
            {
                // Positions are compared exactly and the loop stops at the first match. If no
                // vertex sits at the location, the selection is left unchanged.
                if (clay.Vertices[i].Location == location)
                {
                    List<int> selList = new List<int>() { i };
                    var activeSym = obj.GetSymmetryInfo();
                    // The symmetric index mapping runs only when the new object has symmetry and a
                    // positive layer index was passed.
                    if (activeSym.HasSymmetry && deleteSymSelectionIndex>0)
                    {
                        selList = ClayMeshing.SymmetrySelector.GetPrimarySymmetricIndices(selList, deleteSymSelectionIndex, clay, activeSym, SelectionMode.Vertex);
                    }
                        obj.SetSelectedIndices(selList, true);
                    return;
                }
            }
        }




        /// <summary>
        /// Builds one Clay per dictionary entry, in dictionary order. Entry i uses
        /// selectionsList[i], so both lists must come from the same dictionary, as
        /// getAllObjectsSelectionCollapseList produces them.
        /// </summary>
        private List<Clay> getClaysToCollapse(Dictionary<Guid, ObjectSelectionState> objectDictionary, List<List<int>> selectionsList, Point3d p3d, bool symmetry)
        {

            List<Clay> meshList = new List<Clay>(objectDictionary.Count);
            Point3f p3f = ClayMeshing.PointExtensions.ToPoint3f(p3d);


            for (int i = 0; i < objectDictionary.Count; i++)
            {
                var sco = objectDictionary.ElementAt(i);

                

                // The symmetric path starts from the object's current Clay; otherwise it starts
                // from its PrimitiveClay.
                Clay orig_clayCopy = new Clay(symmetry ? sco.Value.ClayObjectSelected.GetClay() : sco.Value.ClayObjectSelected.PrimitiveClay);

                for (int j = 0; j < selectionsList[i].Count; j++)
                {
                    // Each selected vertex is moved onto the same point, which is what collapses
                    // the selection.
                    orig_clayCopy.Vertices[selectionsList[i][j]].Location = p3f;
                }

                meshList.Add(orig_clayCopy);
            }
            return meshList;

        }

        /// <summary>
        /// Resolves each object's selection into vertex indices in the current selection mode. It
        /// also computes the centroid of all those vertices across every object, each vertex
        /// weighing equally.
        /// </summary>
        private List<List<int>> getAllObjectsSelectionCollapseList(Dictionary<Guid, ObjectSelectionState> objectDictionary, bool symmetry, out Point3d centerPoint)
        {

            List<List<int>> ret = new List<List<int>>(objectDictionary.Count);
            centerPoint = new Point3d(0, 0, 0);

            int verticesCount = 0;
            foreach (var key in objectDictionary)
            {
                // The clay source and the selection must be picked by the same symmetry as in
                // getClaysToCollapse. Otherwise the returned indices would refer to a different
                // vertex list.
                var clay = symmetry ? key.Value.ClayObjectSelected.GetClay() : key.Value.ClayObjectSelected.PrimitiveClay;
                // The symmetric path uses the operation selection and the plain path uses the
                // document selection.
                List<int> selectionCollapse = symmetry ? key.Value.OperationSelection : key.Value.DocumentSelection;
                ClayMeshing.SelectionState aoe = ClayMeshing.BitArrayHelpers.ResolveSelection(clay, SelectionCallback.Instance.SelectionMode, selectionCollapse);

                // On the first resolve error the command is disposed and null is returned; callers
                // then return Failure without disposing again.
                if (aoe.HasError)
                {
                    RhinoApp.WriteLine(aoe.ErrorMessage);
                    Dispose();
                    return null;
                }

                var sel = aoe.Indices;



                ret.Add(aoe.Indices);

                verticesCount += aoe.Indices.Count;

                foreach (var item in sel)
                {
                    // For example, vertices at (0,0,0) and (2,4,0) in one object plus (4,2,0) in
                    // another sum to (6,6,0).
                    centerPoint = centerPoint + (Point3d)clay.Vertices[item].Location;
                }

            }

            // Continuing the example, (6,6,0) divided by 3 vertices gives the centroid (2,2,0).
            centerPoint = centerPoint / verticesCount;
            return ret;

        }


        /// <summary>
        /// Uses objects that are already selected when there are any. Otherwise it prompts for a
        /// pick and returns false if the pick fails.
        /// </summary>
        private bool AquireObjectToEdit(out Dictionary<Guid, ObjectSelectionState> objectDictionary)
        {
            objectDictionary = new Dictionary<Guid, ObjectSelectionState>();

            List<ClayObjectBase> objectGet = DocumentTools.GetSelectedObjects<ClayObjectBase>();

            if (objectGet.Count == 0)
            {

                string errorMessage = Localization.Localize.sSelect_objects;

                // The prompt matches the current selection mode, and any other mode keeps the
                // generic object-selection message.
                switch (SelectionCallback.Instance.SelectionMode)
                {
                    case SelectionMode.Face:
                        errorMessage = Localization.Localize.sSelect_faces;
                        break;

                    case SelectionMode.Edge:
                        errorMessage = Localization.Localize.sSelect_edges_and_press_Enter;
                        break;

                    case SelectionMode.Vertex:
                        errorMessage = Localization.Localize.sSelect_Vertices;
                        break;
                }


                if (!DocumentTools.PickObjects(errorMessage, SelectionCallback.Instance.SelectionMode, out objectDictionary, 0, 0))
                {
                    return false;
                }
            }

            else
            {
                objectDictionary = ObjectSelectionState.CreateSelectionStates(objectGet);
            }
            return true;
        }

    }
}
