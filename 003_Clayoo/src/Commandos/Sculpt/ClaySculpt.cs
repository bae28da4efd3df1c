/*
 * Rhino command that collects the selected meshes and Breps, merges them into one mesh for a new
 * sculpt Scene, hides the source objects and shows the sculpt panel. The constructor stores the
 * command in Instance, and the static helpers (Hotkey, ShowPanel, ToggleSculptMode) reach the
 * command and its ViewModel through it. SculptedObjectIds is static state: GetMesh fills it, and
 * SetSculptObjectsVisible hides or shows the source objects from it. RunCommand has an order it
 * must keep: license check, then the selection-callback check, then GetMesh, and only then the
 * panel, the scene flag and the hotkeys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Clay4Rhino.App;
using Clay4Rhino.UI.RhinoPanels;
using Clayoo.Commandos.Options;
using Clayoo.Kernel.Sculpt;
using Clayoo.UI.Sculpt;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Runtime;
using IXVANOR.UI;
using Panels = Rhino.UI.Panels;
using Result = Rhino.Commands.Result;


namespace Clayoo.Commandos.Sculpt
{
    /// <summary>
    /// The hotkey attribute names Hotkey, HotkeyIcon and HotkeyTitle as strings, so renaming those
    /// static methods must be matched here.
    /// </summary>
    [CommandStyle(Style.Transparent | Style.NotUndoable | Style.ScriptRunner)]
    [HotKeysDefinition.HotKeysDefinition(
        "2A26CCBB-1CD7-4542-BDFE-B98EDCDCAAB2",
        DefaultModes.ClayooMode,
        UiCategory.Solid,
        0,
        typeof (ClaySculpt),
        "Hotkey", "HotkeyIcon", "HotkeyTitle",
        Keys.None, Keys.None
        )]
    [Guid("3dc3632f-d38b-4ead-8bbb-23d087f683cb")]
    public class ClaySculpt : Command
    {
        private static ClaySculpt _instance;

        /// <summary>
        /// Being static, the list outlives a single run. GetMesh clears it at the start of each
        /// selection.
        /// </summary>
        private static readonly List<Guid> SculptedObjectIds = new List<Guid>();

        private SculptViewModel _viewModel;

        public ClaySculpt()
        {
            Instance = this;
        }

        public static ClaySculpt Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        /// <summary>The command name as it appears on the Rhino command line.</summary>
        public override string EnglishName
        {
            get { return Localization.Common._ClaySculpt; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClaySculpt; }
        }

        internal SculptViewModel ViewModel
        {
            get { return _viewModel; }
            private set { _viewModel = value; }
        }

        public static void Hotkey()
        {
            // The leading underscore makes Rhino run the English command name whatever the
            // interface language is.
            RunScriptHelper.Run("_" + Instance.EnglishName, true);
        }

        /// <summary>
        /// The guid argument is ignored, so every guid gets the same icon.
        /// </summary>
        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SCULPT_ON_32;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSculpt;
        }

        /// <summary>
        /// Showing always builds a fresh SculptViewModel. Hiding drops the reference, so ViewModel
        /// is null whenever the panel is closed this way.
        /// </summary>
        internal static void ShowPanel(bool continueIt)
        {
            if (continueIt)
            {
                Instance.ViewModel = new SculptViewModel();
                var sculptView = new SculptView(Instance.ViewModel);
                EnsurePanelOpen();
                ClayControlWpf.ShowHmi(sculptView, Localization.Localize.cSculpt, ImageResources.ICO_CLAYOO_SCULPT_ON_32);
            }
            else
            {
                ClayControlWpf.HideHmi();
                Instance.ViewModel = null;
            }
        }

        private static void EnsurePanelOpen()
        {
            var clayControlWpf = PanelLocator.GetPanelFromId<ClayControlWpf>(RhinoDoc.ActiveDoc, ClayControlWpf.Id);
            // Returns early only when the panel exists, Rhino reports it visible and the control
            // itself is visible. Any other case reopens it.
            if (clayControlWpf != null && Panels.IsPanelVisible(ClayControlWpf.Id) && clayControlWpf.Visible)
                return;

            // When SubdivisionChecks.IsAssured() is true the panel is opened on its own. Otherwise
            // it is opened as a sibling of the panel with the fixed guid below.
            if (LicenseChecks.SubdivisionChecks.IsAssured())
            {
                Panels.OpenPanel(ClayControlWpf.Id);
            }
            else
            {
                var newGuid = new Guid("3610bf83-047d-4f7f-93fd-163ea305b493");
                var r = Panels.OpenPanelAsSibling(ClayControlWpf.Id, newGuid);
            }
        }

        internal static void SetSculptObjectsVisible(bool showIt)
        {
            foreach (var id in SculptedObjectIds)
            {
                // The second argument is RhinoCommon's ignoreLayerMode, so objects are shown or
                // hidden even when their layer settings differ.
                if (showIt)
                    RhinoDoc.ActiveDoc.Objects.Show(id, true);
                else
                    RhinoDoc.ActiveDoc.Objects.Hide(id, true);
            }
        }

        internal static void ToggleSculptMode(object sender, CustomUndoEventArgs eventArgs)
        {
            // Enabled is flipped first so both calls below see the new state. Example: true
            // becomes false, the panel is hidden and the source objects are shown again.
            ClayooPlugIn.ThePlugIn.SculptScene.Enabled = !ClayooPlugIn.ThePlugIn.SculptScene.Enabled;

            ShowPanel(ClayooPlugIn.ThePlugIn.SculptScene.Enabled);
            SetSculptObjectsVisible(!ClayooPlugIn.ThePlugIn.SculptScene.Enabled);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!ClayooPlugIn.ThePlugIn.Licensing.IsLicensed())
            {
                DialogHelper.ShowAlert(new LicenseProblemControl(ImageResources.Clayoo_Logo,
                    Localization.Localize.sThere_is_a_license_problem, Localization.Localize.sContact, StringLookup.GetString(17713)));
                return Result.Failure;
            }

            // While the selection callback is active, the user is told through the status bar, the
            // command line or a message box, and the command stops before any selection.
            if (Gumballs.SelectionCallback.Instance.IsActive)
            {
                if (LicenseChecks.SubdivisionChecks.IsAssured())
                {
                    if (!LicenseChecks.SubdivisionChecks.UpdateStatusBar(Localization.Localize.sTurn_off_subd_before_running_sculpt))
                        RhinoApp.WriteLine(Localization.Localize.sTurn_off_subd_before_running_sculpt);
                }
                else
                {
                    var res = MessageBox.Show(Localization.Localize.sTurn_off_subd_before_running_sculpt, Localization.Localize.cSculpt,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return Result.Failure;
            }
            // The gumball is turned off before objects are picked for sculpting.
            if (Gumballs.GumballController.GetCurrent().Enabled)
                Gumballs.GumballController.GetCurrent().SetEnabled(false, new Plane());
            // GetMesh fails when selection is cancelled or nothing yields mesh faces. In that case
            // no panel is opened.
            if (!GetMesh())
                return Result.Failure;

            ViewModel = new SculptViewModel();
            var sculptView = new SculptView(ViewModel);
            EnsurePanelOpen();

            ClayControlWpf.ShowHmi(sculptView, Localization.Localize.cSculpt, ImageResources.ICO_CLAYOO_SCULPT_ON_32);

            // The scene is enabled only after the panel is showing.
            ClayooPlugIn.ThePlugIn.SculptScene.Enabled = true;

            // If a hook is already running, capture is switched to ClayooMode; otherwise a hook is
            // installed first.
            if (ClayooPlugIn.ThePlugIn.HotKeys != null)
            {
                if (ClayooPlugIn.ThePlugIn.HotKeys.IsHooking)
                    ClayooPlugIn.ThePlugIn.HotKeys.EnableCapture(DefaultModes.ClayooMode);
                else
                    ClayooPlugIn.ThePlugIn.HotKeys.WriteHook();
            }

            doc.Views.ActiveView.Redraw();
            return Result.Success;
        }

        private bool GetMesh()
        {
            ObjRef[] objRefs;
            // Any object type can be picked. A non-success result or a null array ends the
            // command.
            if (RhinoGet.GetMultipleObjects(Localization.Localize.sSelect_objects, false,
                    ObjectType.AnyObject, out objRefs) != Result.Success ||
                objRefs == null)
                return false;

            ClayooPlugIn.ThePlugIn.SculptScene = new Scene();
            var mergedMesh = new Mesh();
            SculptedObjectIds.Clear();
            foreach (var objRef in objRefs)
            {
                // Valid meshes go in directly. Otherwise a Brep is meshed with default settings,
                // and an object that is neither adds no faces.
                var mesh = objRef.Geometry() as Mesh;
                if (mesh != null && mesh.IsValid)
                {
                    mergedMesh.Append(objRef.Mesh());
                }
                else
                {
                    var brep = objRef.Brep();
                    if (brep != null)
                    {
                        var meshes = Mesh.CreateFromBrep(brep);
                        if (meshes != null)
                            foreach (var brepMesh in meshes)
                                mergedMesh.Append(brepMesh);
                    }
                }
                // The id is recorded even when the object added no geometry, so it is still hidden
                // below. Example: picking a curve and a mesh merges only the mesh but hides both.
                SculptedObjectIds.Add(objRef.ObjectId);
            }
            // Returning here leaves the source objects visible, because hiding happens only after
            // this check.
            if (mergedMesh.Faces.Count == 0)
                return false;

            SetSculptObjectsVisible(false);
            ClayooPlugIn.ThePlugIn.SculptScene.SetRhinoMesh(mergedMesh, SculptedObjectIds);

            return true;
        }
    }
}
