/*
 * Replaces picked mesh objects with clay objects built from their mesh geometry. Once the base
 * command setup succeeds, RunCommand prompts for meshes and clears the selection. It then replaces
 * each picked mesh in the document with a clay object that uses the dominant visualization and the
 * configured smooth level. The hotkey members let the command be started from the toolbar by its
 * English name.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using HotKeysDefinition;

using Rhino;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Geometry;

using ClayKernel;

using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;

using Gumballs;

using LocalizationGlobal;

namespace Clay4Rhino.Commands.Creation
{
    [Guid("90c60780-9e6c-49c7-802d-936ac55f49ed")]
    [HotKeysDefinition.HotKeysDefinition(
        "095D1E0C-DB59-43EB-B186-7C92BE120E71",
        DefaultModes.All,        
        UiCategory.Toolbar,
        14,
        typeof(ClayooCreateByMeshCommand),
        "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None
        )]
    public sealed class ClayooCreateByMeshCommand : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Holds the most recently constructed command, which Instance returns.
        /// </summary>
        static ClayooCreateByMeshCommand _instance;

        public ClayooCreateByMeshCommand()
        {
            _instance = this;
        }

        public static ClayooCreateByMeshCommand Instance { get { return _instance; } }

        public override string EnglishName { get { return Localization.Common._ClayConvertMesh; } }

        public override string LocalName { get { return Localization.Localize._ClayConvertMesh; } }

        public static void Hotkey()
        {
            // The ! prefix cancels any running command and _ selects the English command name.
            RunScriptHelper.Run("! _" + Localization.Common._ClayConvertMesh, true);
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_CREATE_CREATE_BY_MESHES;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cConvertMesh;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Result res = base.RunCommand(doc, mode);
            if (res != Result.Success)
                return Result.Failure;

            ObjRef[] rhinoMesh = null;
            // Only the array is checked, not the returned Result, so a null array ends the command
            // with Failure after the base is disposed.
            Result result = RhinoGet.GetMultipleObjects(Localization.Localize.sSelect_Meshes, false, ObjectType.Mesh, out rhinoMesh);

            if (rhinoMesh == null)
            {
                base.Dispose();
                return Result.Failure;
            }
            //Deselection of all objects in scene to prevent the selection of clay objects to be converted
            int numSelected = RhinoDoc.ActiveDoc.Objects.UnselectAll();

            foreach (ObjRef obj in rhinoMesh)
            {
                // Null references and references without mesh geometry are skipped instead of
                // failing the whole run.
                if (obj == null)
                    continue;
                Mesh geo = obj.Mesh();
                if (geo == null)
                    continue;
                ClayObjectBase clayObj = ClayMeshBuilder.CreateClayObject(new ClayKernel.Geometry.Clay(geo), SelectionCallback.Instance.DominantVisualization, ClaySettings.SmoothLevel, null);
                RhinoDoc.ActiveDoc.Objects.Replace(obj, clayObj);
            }
            // Success is returned whenever an array was obtained, however many meshes were
            // actually replaced.
            base.Dispose();
            return Result.Success;
        }
    }
}
