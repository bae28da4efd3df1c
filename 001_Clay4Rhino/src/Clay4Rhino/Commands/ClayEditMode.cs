/*
 * Toggles a clay edit mode on and off. Each run flips SelectionCallback.Instance.IsActive,
 * rebuilds the clay objects returned by DocumentTools.GetObjects through handleMode, and switches
 * the gumball controller. Rhino's auto-gumball setting is captured when the mode turns on and
 * written back when it turns off. Every run registers a custom undo event tagged with the state to
 * return to, and undo2 re-registers itself with the opposite state so undo and redo keep
 * alternating.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Gumballs;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using ClayKernel;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.PlugIns;

namespace Clay4Rhino.Commands
{
    [HotKeysDefinition.HotKeysDefinition("5F9C1EF6-1785-4A97-AA2E-0B6CA3277C79", DefaultModes.Modeless, UiCategory.View, 0, typeof(ClayEditMode), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.Space, Keys.Control)]
    [System.Runtime.InteropServices.Guid("19fe284a-aa89-4ba5-be4d-8bf538042e78")]
    public sealed class ClayEditMode : ClayBaseCommand<ClayBaseViewModel>
    {
        private static ClayEditMode _instance;
        /// <summary>
        /// Auto-gumball setting captured when the mode is switched on, so the off branch can put it
        /// back.
        /// </summary>
        private bool gumballEnabled;

        public ClayEditMode()
        {
            // Each construction overwrites the static field, so Instance returns the most recently
            // constructed command.
            _instance = this;
        }

        ///<summary>The only instance of the ClayEditMode command.</summary>
        public static ClayEditMode Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return Localization.Common._ClayEdit; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClayEdit; }
        }

        public static void Hotkey() => Clay4Rhino.App.RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClayEdit, true, "");

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid) => ImageResources.ICO_CLAYOO_EDIT_ON_32;

        public static string HotkeyTitle(Guid guid) => Localization.Localize.cEditMode;

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // An active mode means this run switches it off; otherwise it switches it on.
            if (SelectionCallback.Instance.IsActive)
            {
                SelectionCallback.Instance.IsActive = false;

                GumballController.GetCurrent().SetEnabled(false, default(Plane));
                // IsActive is already changed before handleMode runs, in both branches, so the
                // objects are rebuilt with the new state in effect.
                handleMode(doc);

                Rhino.ApplicationSettings.ModelAidSettings.AutoGumballEnabled = this.gumballEnabled;
                RhinoApp.WriteLine(Localization.Localize.sEdit_Mode_OFF);
            }
            else
            {
                this.gumballEnabled = Rhino.ApplicationSettings.ModelAidSettings.AutoGumballEnabled;

                SelectionCallback.Instance.IsActive = true;
                handleMode(doc);
                // Meshes are converted to clay only after the existing clay objects have been
                // rebuilt.
                DocumentTools.ConvertMeshesToClay(doc, true);
                GumballController.GetCurrent().SetEnabled(true, default(Plane));
                RhinoApp.WriteLine(Localization.Localize.sEdit_Mode_ON);
            }

            // The tag is the state before this run: switching on leaves IsActive true and stores
            // false, so undo2 sets IsActive back to false.
            bool registerUndo = doc.AddCustomUndoEvent(Localization.Localize.cEditMode, undo2, !SelectionCallback.Instance.IsActive);

            // The base Dispose runs on every path, after the undo event is registered.
            base.Dispose();
            return Result.Success;
        }

        private void handleMode(RhinoDoc doc)
        {

            foreach (ClayObjectBase objectWrapper in DocumentTools.GetObjects<ClayObjectBase>(true, true))
            {
                ClayObjectBase clayObject = objectWrapper;
                if (clayObject == null)
                    continue;

                // The replacement is built from the object's clay, view mode, smooth level and
                // symmetry info; replacing by the old Id keeps the same document object identity.
                ClayObjectBase clayObjectClone = ClayMeshBuilder.CreateClayObject(clayObject.GetClay(), clayObject.ViewMode, clayObject.SmoothLevel, clayObject.GetSymmetryInfo());
                bool clayOBjectReplaced = doc.Objects.Replace(new ObjRef(objectWrapper.Id), clayObjectClone);
            }
        }

        void undo2(object sender, CustomUndoEventArgs e)
        {
            // The tag is cast directly, so it must always be a bool, which every registration in
            // this class provides.
            bool undoState = (bool)e.Tag;
            SelectionCallback.Instance.IsActive = undoState;

            // Registers the opposite state as the next step, so undo then redo flips IsActive back
            // and forth; only the flag changes here, not the objects or the gumball.
            bool registerUndo = e.Document.AddCustomUndoEvent(Localization.Localize.cEditMode, undo2, !undoState);
        }
    }
}
