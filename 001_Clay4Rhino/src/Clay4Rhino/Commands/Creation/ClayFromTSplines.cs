/*
 * Turns selected meshes, and whatever meshes the T-Splines ConvertTSpline script leaves selected,
 * into clay objects that replace the originals in the document. RunCommand first requires the base
 * command setup to succeed and the T-Splines plug-in to be loaded. It then takes the current
 * selection or, if there is none, prompts for objects and keeps only those with mesh or brep
 * geometry. Meshes are replaced at once. If any brep is selected, the -ConvertTSpline script runs
 * and the selection is scanned again for meshes, and the total number of replacements decides
 * whether the command succeeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using HotKeysDefinition;

using Rhino;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.Input;


using Clay4Rhino.App;
using Clay4Rhino.Commands;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;

using Gumballs;

using LocalizationGlobal;

namespace Clay4Rhino.Commands.Creation
{
    /// <summary>
    /// The three string arguments match the names of the static Hotkey, HotkeyIcon and HotkeyTitle
    /// methods declared below for the type given just before them.
    /// </summary>
    [Guid("079fd1e5-a8cb-48eb-824e-535690f20bcf")]
    [CommandStyle(Style.ScriptRunner)]
    [HotKeysDefinition.HotKeysDefinition(
        "B4B70CCF-AC7B-44C3-ACBD-3D12C8F8A17E",
        DefaultModes.All,        
        UiCategory.Toolbar,
        15,
        typeof(ClayFromTSplines),
        "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None
        )]
    public sealed class ClayFromTSplines : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command, or
        /// null before any has been built.
        /// </summary>
        static ClayFromTSplines _instance;

        public ClayFromTSplines()
        {
            _instance = this;
        }

        public static ClayFromTSplines Instance { get { return _instance; } }

        public override string EnglishName { get { return Localization.Common._ClayConvertTSpline; } }

        public override string LocalName { get { return Localization.Localize._ClayConvertTSpline; } }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_CREATE_CREATE_BY_TS;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cConvertTSpline;
        }

        public static void Hotkey()
        {
            // The leading ! cancels any running command and _ makes Rhino read the English command
            // name, so the hotkey works whatever the interface language.
            RunScriptHelper.Run("! _" + Localization.Common._ClayConvertTSpline, true);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Result res = base.RunCommand(doc, mode);
            if (res != Result.Success)
                return Result.Failure;

            // The T-Splines plug-in is looked up by name; without it the command prints a message
            // and ends with Nothing before any selection is read.
            if (Rhino.RhinoApp.GetPlugInObject("T-Splines for Rhino") == null)
            {
                Rhino.RhinoApp.WriteLine(Localization.Localize.sThere_are_not_TSplines_objects_in_the_document);
                return Result.Nothing;
            }

            List<Guid> guidsToConvert = new List<Guid>();
            int results = 0;
            
            IEnumerable<RhinoObject> selectedObjects = RhinoDoc.ActiveDoc.Objects.GetSelectedObjects(false, false);

            // With a preselection, guidsToConvert stays empty and the existing selection is used
            // as it is; otherwise the picked ids are recorded and selected further down.
            if (!selectedObjects.Any())
            {
                ObjRef[] rhinoMesh;
                if (RhinoGet.GetMultipleObjects("Select objects to convert", true, ObjectType.AnyObject, out rhinoMesh) != Result.Success || rhinoMesh == null)
                {
                    base.Dispose();
                    return Result.Failure;
                }

                foreach (ObjRef mesh in rhinoMesh)
                {
                    // References whose object has neither mesh nor brep geometry are dropped; if
                    // none remain, the command is cancelled.
                    if (mesh.Mesh() == null && mesh.Brep() == null)
                        continue;
                    guidsToConvert.Add(mesh.ObjectId);
                }

                if (!guidsToConvert.Any())
                {
                    base.Dispose();
                    return Result.Cancel;
                }

                // Clearing the selection first means that only the picked ids end up selected when
                // they are selected below.
                doc.Objects.UnselectAll(false);
            }

            bool hasGotTsplines = false;

            int numSelected = doc.Objects.Select(guidsToConvert);
            selectedObjects = doc.Objects.GetSelectedObjects(false, false);

            foreach (var obj in selectedObjects)
            {
                // The ClayObjectBase test skips objects that are already clay; each other mesh is
                // wrapped in a clay kernel object with the dominant visualization and the
                // configured smooth level and replaces the original in the document.
                if (obj is MeshObject && !(obj is ClayObjectBase))
                {
                    ClayObjectBase clayObj = ClayMeshBuilder.CreateClayObject(new ClayKernel.Geometry.Clay((obj as MeshObject).MeshGeometry), SelectionCallback.Instance.DominantVisualization, ClaySettings.SmoothLevel, null);

                    RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(obj.Id), clayObj);
                    results++;
                }
                else if (obj is BrepObject)
                {
                    // Any brep in the selection sets the flag, and breps are not converted in this
                    // pass.
                    hasGotTsplines = true;
                }
            }

            //Convertion of T-Splines brep (boxes) objects to meshes
            if (hasGotTsplines)
            {
                // After the script runs, the recorded ids are selected again and the selection is
                // reread; meshes replaced in the first pass are now clay objects and are skipped.
                // For example, with two meshes and one brep picked, the first pass counts 2 and
                // the second adds only the meshes found after the script.
                RunScriptHelper.Run("! _-ConvertTSpline", false);

                doc.Objects.Select(guidsToConvert);
                               
                selectedObjects = RhinoDoc.ActiveDoc.Objects.GetSelectedObjects(false, false);

                if (selectedObjects == null)
                {
                    base.Dispose();
                    return Result.Nothing;
                }
                foreach (var obj in selectedObjects)
                {
                    if (obj is MeshObject && !(obj is ClayObjectBase))
                    {
                        ClayObjectBase clayObj = ClayMeshBuilder.CreateClayObject(new ClayKernel.Geometry.Clay((obj as MeshObject).MeshGeometry), SelectionCallback.Instance.DominantVisualization, ClaySettings.SmoothLevel, null);
                        RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(obj.Id), clayObj);
                        results++;
                    }
                }
            }

            RhinoApp.WriteLine(String.Format(Localization.Localize.s0_objects_converted, results));

            base.Dispose();

            // results counts replacements across both passes; a count of zero, for instance when
            // only clay objects were selected, ends in Failure after the count message has been
            // printed.
            if (results <= 0)
                return Result.Failure;

            return Result.Success;
        }
    }
}
