/*
 * Three Rhino commands that edit clay objects: extracting selected faces into new objects and
 * optionally removing them from the source, flipping face normals on selected faces or whole
 * objects, and splitting sides from an edge selection handed to a CentralEdgeDeleter. Each
 * RunCommand first requires the base command to succeed. It then adjusts the shared
 * SelectionCallback selection mode, uses the clay objects already selected or prompts the user to
 * pick some, and runs its operation. Each class keeps its latest constructed instance in a static
 * field. Most exits call Dispose before returning a Result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using ClayKernel.Symmetry.Selection;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Gumballs;
using HotKeysDefinition;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using LocalizationGlobal;
using SelectionMode = ClayKernel.SelectionMode;

namespace Clay4Rhino.Commands.Edition
{
    /// <summary>
    /// The method-name strings here match the static Hotkey, HotkeyIcon and HotkeyTitle members
    /// declared below, so renaming those members means changing these strings too.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition(
        "5A2E1C7F-D875-4CC3-9004-CA9878AD9E1C",
        DefaultModes.All,
        UiCategory.CLAYOO_EDITION_GROUP,
        3,
        typeof(ClayooExtract),
        "Hotkey",
        "HotkeyIcon",
        "HotkeyTitle",
        Keys.None,
        Keys.None
        )]
    [Guid("7d1c9333-35c1-4d0c-b3ce-18da282fcf48")]
    public sealed class ClayooExtract : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command and
        /// stays null until one is built.
        /// </summary>
        private static ClayooExtract m_instance;

        public ClayooExtract()
        {
            m_instance = this;
        }

        public static ClayooExtract Instance
        {
            get { return m_instance; }
        }

        public override string EnglishName
        {
            get { return Localization.Common._ClayExtract; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClayExtract; }
        }

        public override bool MandatoryEdit
        {
            get { return true; }
        }

        public static void Hotkey()
        {
            // Runs a script made of string-table entry 9510 followed by the command's English
            // name.
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClayExtract, true, "");
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_EDITION_EXTRACT;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cExtract;
        }

        /// <summary>
        /// Flow: get faces (preselected or picked), validate, ask whether to keep a copy, extract,
        /// delete the source faces unless a copy is kept, then leave the new objects face-selected.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            // Clearing the selection outside Piece mode means a selection made in another mode is
            // not reused as faces.
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Piece)
                doc.Objects.UnselectAll();

            var selectedObjects = DocumentTools.GetSelectedObjects<ClayObjectBase>();

            if (selectedObjects.Count == 0)
            {
                Dictionary<Guid, ObjectSelectionState> bundles;

                // A cancelled or failed pick ends the command with Nothing rather than Failure.
                if (!DocumentTools.PickObjects(Localization.Localize.sSelect_faces, SelectionMode.Piece, out bundles, 0, 0))
                {
                    Dispose();
                    return Result.Nothing;
                }

                selectedObjects = ObjectSelectionState.GetClayObjects(bundles);
            }

            if (!ValidateSelection(selectedObjects))
                return WarningMessage();

            bool keepedBefore = false;

            // keepedBefore starts false, so the default answer is the first option. A true answer
            // keeps the source faces and skips the deletion step below.
            var getResult = RhinoGet.GetBool(Localization.Localize.sCopy, true, Localization.Localize.sNo, Localization.Localize.sYes, ref keepedBefore);
            if (getResult != Result.Success)
                return getResult;

            // Extraction runs before deletion because both read the same selection data and the
            // source clay. Deletion then replaces each source object whose extraction succeeded.
            var extractedObjects = GenerateExtraction(doc, selectedObjects, keepedBefore);

            if (!keepedBefore)
                DeleteExtractedFacesFromClayObjects(doc, selectedObjects);

            if (extractedObjects == null)
                return ErrorInExtraction();

            RhinoDoc.ActiveDoc.Objects.UnselectAll();

            // After the document selection is cleared, every face of each new object is selected,
            // so the result is left ready for further face edits.
            SelectExtractedFacesOnDocument(extractedObjects);

            return ActionSucceded();
        }

        /// <summary>
        /// Returns false for an empty list or when any object has no selected face indices in Item1
        /// of its selection data.
        /// </summary>
        private bool ValidateSelection(List<ClayObjectBase> selectedObjects)
        {
            if (selectedObjects.Count == 0) return false;

            foreach (var clayobject in selectedObjects)
                if (Enumerable.Any(clayobject.GetSelectionData().Item1) == false) return false; // face extraction needs the faceid numbers selection.

            return true;
        }

        /// <summary>
        /// Splits the selected faces into connected groups, and each group becomes its own new
        /// document object. For example, faces {0,1,5}, where 0 and 1 share an edge and 5 stands
        /// apart, give two zones and two objects. Returns null as soon as one zone's offset
        /// computation reports an error.
        /// </summary>
        private List<ClayObjectBase> ExtractFacesFromClayObject(RhinoDoc doc, ClayObjectBase baseObjectForExtraction, Tuple<List<int>, BitArray> selectedIndices)
        {
            List<List<int>> zones = ClayMeshing.RegionTopology.GroupConnectedFaces(baseObjectForExtraction.PrimitiveClay, selectedIndices.Item1);

            List<ClayObjectBase> returnObjects = new List<ClayObjectBase>(zones.Count);

            foreach (var zone in zones)
            {
                // Only the first clay of the result bundle is used to build the new object.
                var meshBundle = ClayMeshing.ClayCutter.ComputeSelectionOffset(baseObjectForExtraction.PrimitiveClay, zone, false, ClayMeshing.Side.Inner, null);

                if (meshBundle.HasError)
                    return null;

                ClayObjectBase mesh = ClayMeshBuilder.CreateClayObject(meshBundle.Clays[0], SelectionCallback.Instance.DominantVisualization, baseObjectForExtraction.SmoothLevel, null);
                doc.Objects.AddRhinoObject(mesh, mesh.MeshGeometry);

                // The new object takes a duplicate of the source object's attributes, so it does
                // not share the source's attribute instance.
                bool success = doc.Objects.ModifyAttributes(mesh.Id, baseObjectForExtraction.Attributes.Duplicate(), true);

                returnObjects.Add(mesh); 
            }

            return returnObjects;
        }

        /// <summary>
        /// Collects every object produced across all selected objects. Because failing objects are
        /// removed from selectedObjects, the caller's later deletion only touches sources that
        /// extracted successfully.
        /// </summary>
        private List<ClayObjectBase> GenerateExtraction(RhinoDoc doc, List<ClayObjectBase> selectedObjects, bool copy)
        {
            List<ClayObjectBase> returnObjects = new List<ClayObjectBase>(selectedObjects.Count);

            // An object whose extraction fails is dropped from selectedObjects, so its faces are
            // not deleted.
            foreach (var clayObject in selectedObjects.ToList())
            {
                var indicesBit = clayObject.GetSelectionData();

                if (Enumerable.Any(indicesBit.Item1))
                {
                    var someExtractedObjects = ExtractFacesFromClayObject(doc, clayObject, indicesBit);
                    
                    if (someExtractedObjects != null)
                        returnObjects.AddRange(someExtractedObjects);
                    else
                    {
                        RhinoApp.WriteLine(Localization.Localize.sError_extract);
                        selectedObjects.Remove(clayObject);
                    }
                }
            }

            return returnObjects;
        }

        private bool DeleteExtractedFacesFromClayobjectOnDocument(RhinoDoc doc, ClayObjectBase baseObject, Tuple<List<int>, BitArray> selectedIndices)
        {
            // Chooses between two removal paths. A symmetric selection classified as a
            // multiple-set selection removes faces from GetClay() using the snapshot's bit array
            // and keeps the symmetry. Otherwise faces are removed from PrimitiveClay using the
            // selection's bit array, and symmetry is dropped.
            bool hasSelectedWholeObject = CheckIfSelectionIsAllClayObject(baseObject, selectedIndices.Item1);

            var oldData = baseObject.GetSelectionSnapshot();

            var deltedBasData = ClayMeshing.ClayCutter.RemoveFaces(hasSelectedWholeObject ? baseObject.GetClay() : baseObject.PrimitiveClay, hasSelectedWholeObject ? oldData.Item2 : selectedIndices.Item2);

            if (deltedBasData.HasError)
                return false;

            // Removing only part of a symmetric object breaks its symmetry, which is recorded on
            // the shared SelectionCallback.
            if (baseObject.GetSymmetryInfo().HasSymmetry && !hasSelectedWholeObject)
                SelectionCallback.Instance.SymmetryBroken = true;

            ClayObjectBase mesh = ClayMeshBuilder.CreateClayObject(deltedBasData.Clays[0], SelectionCallback.Instance.DominantVisualization, baseObject.SmoothLevel,
                hasSelectedWholeObject ? baseObject.GetSymmetryInfo() : SymmetryInfoV2.Empty);

            // The source object is replaced in place by id, and the method's result is whatever
            // Replace reports.
            return doc.Objects.Replace(new ObjRef(baseObject.Id), mesh);
        }

        /// <summary>
        /// A failure on one object prints string-table entry 13109 and continues with the remaining
        /// objects.
        /// </summary>
        private void DeleteExtractedFacesFromClayObjects(RhinoDoc doc, List<ClayObjectBase> selectedObjects)
        {
            foreach(var someObject in selectedObjects)
                if (!DeleteExtractedFacesFromClayobjectOnDocument(doc, someObject, someObject.GetSelectionData()))
                    RhinoApp.WriteLine(StringTable.GetString(13109));
        }

        private Result ActionSucceded()
        {
            // Enables the current gumball with a default Plane before the command is disposed.
            GumballController.GetCurrent().SetEnabled(true, new Plane());

            Dispose();
            return Result.Success;
        }

        /// <summary>
        /// Selects face indices 0 through Faces.Length-1 of each object's PrimitiveClay. For
        /// example, 6 faces give the list [0,1,2,3,4,5].
        /// </summary>
        private void SelectExtractedFacesOnDocument(List<ClayObjectBase> extractedObjects)
        {
            foreach (var extractedObject in extractedObjects)
            {
                List<int> faces = new List<int>();

                int i = 0;
                while (i < extractedObject.PrimitiveClay.Faces.Length)
                {
                    faces.Add(i);
                    i++;
                }

                extractedObject.SetSelectedIndices(faces, true);
            }
        }

        /// <summary>
        /// Returns false for any object without symmetry. Otherwise it builds a Piece-mode symmetry
        /// map of the selected indices against the full clay and is true only for a
        /// MultipleSetSymmetrycSelection result.
        /// </summary>
        private bool CheckIfSelectionIsAllClayObject(ClayObjectBase selectedObject, List<int> selectedIndices)
        {
            var symmetryinfo = selectedObject.GetSymmetryInfo();
            var clay = selectedObject.GetClay();

            if (symmetryinfo.HasSymmetry == false) return false;

            var selectionHandler = ClayMeshing.SymmetrySelector.BuildSymmetryMap(selectedIndices, SelectionMode.Piece, symmetryinfo, clay);

            return selectionHandler.GetSelectionType() == SymmetrySelectionType.MultipleSetSymmetrycSelection;
        }

        private Result ErrorInExtraction()
        {
            RhinoApp.WriteLine(Localization.Localize.cExtract + ": " + Localization.Localize.sError_generating_objects);
            Dispose();
            return Result.Failure;
        }

        private Result WarningMessage()
        {
            // The command name is inserted into the localized format string.
            RhinoApp.WriteLine(string.Format(Localization.Localize.sPlease_select_one_face, Localization.Localize._ClayExtract));
            Dispose();
            return Result.Failure;
        }
    }

    [Guid("73ec647a-26af-408c-852e-73b14f922e99")]
    [HotKeysDefinition.HotKeysDefinition(
        "5E1BE97C-6FE0-43A9-80E3-9C768DEA3A8F",
        DefaultModes.All,
        UiCategory.CLAYOO_EDITION_GROUP,
        15,
        typeof(ClayooFlip),
        "Hotkey",
        "HotkeyIcon",
        "HotkeyTitle",
        Keys.None,
        Keys.None
        )]
    public sealed class ClayooFlip : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command and
        /// stays null until one is built.
        /// </summary>
        private static ClayooFlip m_instance;

        public ClayooFlip()
        {
            m_instance = this;
        }

        public static ClayooFlip Instance
        {
            get { return m_instance; }
        }

        public override string EnglishName
        {
            get { return Localization.Common._ClayFlip; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClayFlip; }
        }

        public override bool MandatoryEdit
        {
            get { return true; }
        }

        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClayFlip, true, "");
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cFlipNormals;
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_EDITION_FLIP_NORMALS;
        }

        /// <summary>
        /// Flips normals on the picked faces in Piece mode, or on every face of each picked object
        /// in Object mode, and replaces each object in the document.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            // Piece and Object modes are kept as they are. Any other mode clears the selection and
            // falls back to Piece for the pick and the flip.
            SelectionMode selectionMode = SelectionCallback.Instance.SelectionMode;

            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Piece)
            {
                if (SelectionCallback.Instance.SelectionMode != SelectionMode.Object)
                {
                    doc.Objects.UnselectAll();
                    selectionMode = SelectionMode.Piece;
                }
            }

            var selectedObjects = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            Dictionary<Guid, ObjectSelectionState> bundles;

            if (selectedObjects.Count == 0)
            {
                // The prompt follows the shared mode, not the local one. In Edge mode, for
                // example, the prompt asks for faces and the pick runs in Piece mode.
                string prompt = SelectionCallback.Instance.SelectionMode != SelectionMode.Object
                    ? Localization.Localize.sSelect_faces
                    : Localization.Localize.sSelect_a_Clayoo_Object;

                if (!DocumentTools.PickObjects(prompt, selectionMode, out bundles, 0, 0))
                {
                    RhinoApp.WriteLine(Localization.Localize.sThe_selection_is_invalid);
                    Dispose();
                    return Result.Nothing;
                }
            }
            else
            {
                // Preselected objects are wrapped into selection states so that both branches feed
                // the same loop.
                bundles = ObjectSelectionState.CreateSelectionStates(selectedObjects);
            }

            Result result = Result.Success;
            // result is overwritten for each bundle, so the value returned is that of the last
            // bundle processed.
            foreach (var bundle in bundles.Values)
            {
                List<int> faces = bundle.OperationSelection;
                Clay clay = bundle.ClayObjectSelected.GetClay();

                switch (selectionMode)
                {
                    case SelectionMode.Object:
                        // A non-empty selection is widened to all faces of the clay; a clay with 4
                        // faces gives [0,1,2,3]. An empty selection is passed through unchanged.
                        if (faces.Count > 0)
                        {
                            faces = new List<int>();
                            for (int i = 0; i < clay.Faces.Length; i++)
                                faces.Add(i);
                        }
                        result = FlipNormals(bundle.ClayObjectSelected, faces);
                        break;
                    case SelectionMode.Piece:
                        result = FlipNormals(bundle.ClayObjectSelected, faces);
                        break;
                }
            }

            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            Dispose();
            return result;
        }

        /// <summary>
        /// Flips the given faces on GetClay() and builds a replacement object. The replacement
        /// keeps the view mode, smooth level, symmetry info and a duplicate of the attributes, and
        /// it replaces the original in the active document. On error the message is printed and
        /// Failure is returned.
        /// </summary>
        private Result FlipNormals(ClayObjectBase clayObject, List<int> faces)
        {
            var flipResult = ClayMeshing.ClayCutter.FlipFaces(clayObject.GetClay(), faces);

            if (flipResult.HasError)
            {
                RhinoApp.WriteLine(flipResult.ErrorMessage);
                Dispose();
                return Result.Failure;
            }

            ClayObjectBase flippedObject = ClayMeshBuilder.CreateClayObject(flipResult.Clays[0], clayObject.ViewMode, clayObject.SmoothLevel, clayObject.GetSymmetryInfo());
            flippedObject.Attributes = clayObject.Attributes.Duplicate();

            RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(clayObject.Id), flippedObject);
            // The replacement is shown unhighlighted.
            flippedObject.Highlight(false);

            return Result.Success;
        }
    }

    [HotKeysDefinition.HotKeysDefinition(
        "E154F601-73A6-4AC8-BD03-E664FEAC47BD",
        DefaultModes.All,
        UiCategory.CLAYOO_EDITION_GROUP,
        1,
        typeof(ClayooSplitSides),
        "Hotkey",
        "HotkeyIcon",
        "HotkeyTitle",
        Keys.S,
        Keys.None
        )]
    [Guid("b04d6338-850c-4557-8586-18ef9af9c3d6")]
    public sealed class ClayooSplitSides : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command and
        /// stays null until one is built.
        /// </summary>
        private static ClayooSplitSides m_instance;

        public ClayooSplitSides()
        {
            m_instance = this;
        }

        public static ClayooSplitSides Instance
        {
            get { return m_instance; }
        }

        public override string EnglishName
        {
            get { return Localization.Common._ClaySplitSides; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClaySplitSides; }
        }

        public override bool MandatoryEdit
        {
            get { return true; }
        }

        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClaySplitSides, true, "");
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSplitSides;
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_EDITION_SPLIT_SIDES;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            // The command only works in Edge mode. It switches the shared SelectionCallback mode,
            // which stays in Edge mode after the command ends, and clears any selection made in
            // another mode.
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Edge)
            {
                RhinoApp.WriteLine(Localization.Localize.sThis_command_works_with_Edge_selection_mode);
                RhinoDoc.ActiveDoc.Objects.UnselectAll();
                SelectionCallback.Instance.SelectionMode = SelectionMode.Edge;
            }

            var selectedObjects = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            Dictionary<Guid, ObjectSelectionState> bundles;

            // Only exactly one preselected object is used directly. Zero or several objects lead
            // to an edge pick prompt instead.
            if (selectedObjects.Count != 1)
            {
                if (!DocumentTools.PickObjects(Localization.Localize.sSelect_edges_and_press_Enter, SelectionMode.Edge, out bundles, 0, 0))
                {
                    Dispose();
                    return Result.Nothing;
                }
            }
            else
                bundles = ObjectSelectionState.CreateSelectionStates(selectedObjects);

            // The operation needs exactly one object's selection. Any other count prints the
            // invalid-selection message and returns Failure.
            if (bundles.Count == 1)
            {
                var bundle = bundles.ElementAt(0).Value;
                // The handler receives the object, its document-level selection and the active
                // document, and it does the actual side split.
                CentralEdgeDeleter sideHandler = new CentralEdgeDeleter(bundle.ClayObjectSelected, bundle.DocumentSelection, RhinoDoc.ActiveDoc);

                Result result;
                // Interactive runs let the user pick a point, while scripted runs use command
                // options instead.
                if (mode == RunMode.Interactive)
                    result = sideHandler.RunWithPointPick();
                else
                    result = sideHandler.RunWithOptions();

                Dispose();
                return result;
            }

            RhinoApp.WriteLine(Localization.Localize.sThe_selection_is_invalid);
            Dispose();
            return Result.Failure;
        }
    }
}
