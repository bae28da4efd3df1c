/*
 * Flattens the selected part of one or more clay objects onto a plane the user picks, then swaps
 * each object in the document for its flattened copy. RunCommand uses the current selection or
 * asks the user to pick objects. It builds a PlanePicker around the first object's mesh bounding
 * box. For each object it resolves the selection into indices, projects those vertices onto the
 * plane, and rebuilds a clay object with the original smooth level and symmetry info. The rebuilt
 * object then replaces the original. Every return after the base check calls Dispose first.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

using HotKeysDefinition;

using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using Gumballs;
using LocalizationGlobal.Localization;

namespace Clay4Rhino.Commands.Edition
{
    [System.Runtime.InteropServices.Guid("24c660b9-45db-4f53-b87a-c8d927b8127a")]
    [HotKeysDefinition.HotKeysDefinition("17B9A70A-4E00-4D31-AA00-0CA3F2B707AB", DefaultModes.edition, UiCategory.Finishing, 19, typeof(ClayooProjectToPlaneCommand), nameof(Hotkey), nameof(HotkeyIcon), nameof(HotkeyTitle))]
    public sealed class ClayooProjectToPlaneCommand : ClayBaseCommand<ClayBaseViewModel>
    {
        // The one and only instance of this command
        private static ClayooProjectToPlaneCommand _instance;
        public static ClayooProjectToPlaneCommand Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Stores the newly built command in the static field, so Instance returns the most
        /// recently constructed object.
        /// </summary>
        public ClayooProjectToPlaneCommand()
        {
            _instance = this;
        }

        public override string EnglishName
        {
            get
            {
                return Common._ClayProjectToPlane;
            }
        }

        public override string LocalName
        {
            get
            {
                return Localize._ClayProjectToPlane;
            }
        }

        public override bool MandatoryEdit
        {
            get
            {
                return true;
            }
        }

        public static void Hotkey()
        {
            // The "!_" macro prefix cancels any running Rhino command and runs this one by its
            // English name.
            RunScriptHelper.Run("!_" + Common._ClayProjectToPlane, true);
        }

        public static string HotkeyTitle(System.Guid guid)
        {
            return Localize.cProjectToPlane;
        }

        public static Bitmap HotkeyIcon(System.Guid guid)
        {
            return ImageResources.ICO_CLAYOO_EDITION_PROJECT_TO_PLANE;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // This return skips Dispose, unlike the later exits.
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            // Get previously selected Clay objects list
            List<ClayObjectBase> selObjs = DocumentTools.GetSelectedObjects<ClayObjectBase>();

            // Pick Clay objects if nothing is selected
            if (selObjs.Count == 0)
            {
                Dictionary<System.Guid, ObjectSelectionState> selection;
                // If picking fails or is aborted, the command cleans up and reports Nothing
                // instead of Failure.
                if (!DocumentTools.PickObjects(Localize.sSelect, SelectionCallback.Instance.SelectionMode, out selection, 0, 0))
                {
                    Dispose();
                    return Result.Nothing;
                }

                selObjs = ObjectSelectionState.GetClayObjects(selection);
            }

            // Create the projection plane
            PlanePicker cutter = new PlanePicker(((MeshObject)selObjs[0]).MeshGeometry.GetBoundingBox(false), mode);
            // The picker is sized from the first object's bounding box only, and that object is
            // cast to MeshObject. Cancelling is detected below by SelectedPlane still equalling
            // Plane.Unset.
            cutter.PickPlane();
            if (cutter.SelectedPlane == Plane.Unset)
            {
                Dispose();
                return Result.Cancel;
            }

            // -- compute projection
            foreach (ClayObjectBase ClayObj in selObjs)
            {
                // extract clay faces indices from the Rhino selection
                List<int> selFaces = ClayObj.GetSelectionSnapshot().Item1;

                // get the clay object
                ClayKernel.Geometry.Clay clayMesh = new Clay(ClayObj.GetClay());

                // Converts the snapshot indices according to the current selection mode. If one
                // object fails, its message is printed and only that object is skipped; the others
                // are still projected.
                ClayMeshing.SelectionState FSelection = ClayMeshing.BitArrayHelpers.ResolveSelection(clayMesh, SelectionCallback.Instance.SelectionMode, selFaces);
                if (FSelection.HasError)
                {
                    RhinoApp.WriteLine(FSelection.ErrorMessage);
                    continue;
                }
                // These resolved indices are used directly as vertex indices in the loop below.
                List<int> ClayFaces = FSelection.Indices;

                // projection
                Transform xf = Transform.PlanarProjection(cutter.SelectedPlane);

                // A planar projection leaves points already on the plane where they are, so a
                // repeated index is projected twice without moving further.
                foreach (int i in ClayFaces)
                    clayMesh.Vertices[i].Location.Transform(xf);

                // create the projected clay object
                ClayObjectBase cutObj = ClayMeshBuilder.CreateClayObject(clayMesh, SelectionCallback.Instance.DominantVisualization, ClayObj.SmoothLevel, ClayObj.GetSymmetryInfo());

                // replace new mesh
                RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(ClayObj.Id), cutObj);

                // select the new object
                int objsel = cutObj.Select(false);
            }

            // Releases command state before reporting success, as the cancel paths also do.
            Dispose();
            
            return Result.Success;
        }
    }
}
