/*
 * Rhino commands that drive the gumball and the sub-object selection mode: showing or hiding the
 * gumball, flipping between single and multiple gumball mode, picking a gumball transform mode,
 * placing a new gumball origin, and switching selection between objects, faces, edges and
 * vertices. Every command except the origin picker first runs the base class RunCommand and
 * returns Failure unless that succeeds. The commands then act on state shared through
 * GumballController and SelectionCallback.Instance, and dispose themselves before returning.
 * Hotkey attributes bind keys to static methods here: the gumball hotkeys run a script built from
 * a table entry plus the command name, while the selection hotkeys call ApplySelectionMode
 * directly on the stored instance.
 */
using System;
using System.Text;
using System.Windows;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Gumballs;
using ClayKernel;
using HotKeysDefinition;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;

namespace Clay4Rhino.Commands
{
    /// <summary>
    /// The strings "Hotkey", "HotkeyIcon" and "HotkeyTitle" in this attribute are the names of
    /// static members declared below, so renaming either side breaks the match.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition("8FBD1CE6-E9E3-41AC-A604-6E527AD95CED", default(HotKeysDefinition.DefaultModes), default(HotKeysDefinition.UiCategory), 1, typeof(ClayGumballToggle), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.Q, System.Windows.Forms.Keys.None)]
    [System.Runtime.InteropServices.Guid("7b80ad9c-1413-4ed9-84ec-23967c9d79fc")]
    [Rhino.Commands.CommandStyle(Rhino.Commands.Style.DoNotRepeat | Rhino.Commands.Style.NotUndoable)]
    public sealed class ClayGumballToggle : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Holds the most recently constructed instance, which the Instance property returns; it
        /// stays null until the constructor has run at least once.
        /// </summary>
        static ClayGumballToggle theCommand;

        public ClayGumballToggle()
        {
            theCommand = this;
        }

        public static ClayGumballToggle Instance
        {
            get { return theCommand; }
        }

        public override string EnglishName { get { return LocalizationGlobal.Localization.Common._ClayGumballToggle; } }
        public override string LocalName { get { return LocalizationGlobal.Localization.Localize._ClayGumballToggle; } }
        public override bool MandatoryEdit { get { return true; } }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid) { return ImageResources.ICO_CLAYOO_VIEWPORT_GUMBALL_DISABLE; }
        public static string HotkeyTitle(Guid guid) { return LocalizationGlobal.Localization.Localize.cGumballToggle; }

        public static void Hotkey()
        {
            // The script is table entry 9510 followed by the English command name, so the hotkey
            // reaches the gumball through RunCommand and its base checks rather than calling the
            // controller itself.
            RunScriptHelper.Run(StringTable.GetString(9510) + LocalizationGlobal.Localization.Common._ClayGumballToggle, true, "");
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Any non-success result from the base command, including Cancel or Nothing, is turned
            // into Failure, and the gumball is left untouched.
            if (!base.RunCommand(doc, mode).Equals(Result.Success))
                return Rhino.Commands.Result.Failure;

            GumballController gumball = GumballController.GetCurrent();

            // Flips whatever the controller currently reports, so each run alternates shown and
            // hidden; default(Plane) is the zero-initialised Plane struct passed as the plane
            // argument.
            gumball.SetEnabled(!gumball.Enabled, default(Plane));

            // The command disposes itself before returning; the same pattern ends every completed
            // path in this file.
            this.Dispose(); return Result.Success;
        }
    }

    [System.Runtime.InteropServices.Guid("453ea077-6446-4f37-9688-ca8c9b75d447")]
    [HotKeysDefinition.HotKeysDefinition("CA0F03DE-7C3C-4402-95A1-9647A3FCDF3E", default(HotKeysDefinition.DefaultModes), default(HotKeysDefinition.UiCategory), 5, typeof(ClayMultipleGumball), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.T, System.Windows.Forms.Keys.None)]
    public sealed class ClayMultipleGumball : ClayBaseCommand<ClayBaseViewModel>
    {
        static ClayMultipleGumball theCommand;
        /// <summary>
        /// Per-instance flag that starts false, so the first run passes true to SwitchGumballMode,
        /// the second false, and so on; its value lives only in this instance and is not read back
        /// from the controller.
        /// </summary>
        bool multipleMode = false;

        public ClayMultipleGumball()
        {
            theCommand = this;
        }

        public override string EnglishName { get { return LocalizationGlobal.Localization.Common._ClayMultipleGumball; } }
        public override string LocalName { get { return LocalizationGlobal.Localization.Localize._ClayMultipleGumball; } }
        public override bool MandatoryEdit { get { return true; } }
        public static System.Drawing.Bitmap HotkeyIcon(Guid guid) { return ImageResources.ICO_CLAYOO_VIEWPORT_GUMBALL_MULTIPLE; }
        public static string HotkeyTitle(Guid guid) { return LocalizationGlobal.Localization.Localize.cGumballMultiple; }

        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + LocalizationGlobal.Localization.Common._ClayMultipleGumball, true, "");
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!base.RunCommand(doc, mode).Equals(Result.Success))
                return Rhino.Commands.Result.Failure;

            this.multipleMode = !this.multipleMode;

            GumballController.SwitchGumballMode(this.multipleMode);

            this.Dispose(); return Result.Success;
        }
    }

    /// <summary>
    /// Three attributes bind W, E and R to HotkeyMove, HotkeyRotate and HotkeyScale; each has its
    /// own GUID, which HotkeyTitle and HotkeyIcon use to tell them apart.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition("E94E0081-2EC6-4B41-9B14-C0431FBD8F95", default(HotKeysDefinition.DefaultModes), default(HotKeysDefinition.UiCategory), 4, typeof(ClaySetGumballMode), "HotkeyScale", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.R, System.Windows.Forms.Keys.None)]
    [System.Runtime.InteropServices.Guid("12dc4887-3b27-437d-a6cb-5da8739ce55f")]
    [HotKeysDefinition.HotKeysDefinition("86F2B54E-7605-4352-8ADE-9B4D085A4311", default(HotKeysDefinition.DefaultModes), default(HotKeysDefinition.UiCategory), 3, typeof(ClaySetGumballMode), "HotkeyRotate", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.E, System.Windows.Forms.Keys.None)]
    [Rhino.Commands.CommandStyle(Rhino.Commands.Style.DoNotRepeat | Rhino.Commands.Style.NotUndoable)]
    [HotKeysDefinition.HotKeysDefinition("F73530D8-858C-447F-A976-E3EB0D889793", default(HotKeysDefinition.DefaultModes), default(HotKeysDefinition.UiCategory), 2, typeof(ClaySetGumballMode), "HotkeyMove", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.W, System.Windows.Forms.Keys.None)]
    public sealed class ClaySetGumballMode : ClayBaseCommand<ClayBaseViewModel>
    {
        static ClaySetGumballMode theCommand;

        public ClaySetGumballMode()
        {
            theCommand = this;
        }

        public static ClaySetGumballMode Instance
        {
            get { return theCommand; }
        }

        public override string EnglishName { get { return LocalizationGlobal.Localization.Common._ClayGumballMode; } }
        public override bool MandatoryEdit { get { return true; } }
        public override string LocalName { get { return LocalizationGlobal.Localization.Localize._ClayGumballMode; } }

        public static void HotkeyMove()
        {
            // The three hotkey methods differ only in the table entry appended after the command
            // name, so all three go through the same RunCommand with different trailing text.
            RunScriptHelper.Run(StringTable.GetString(9510) + LocalizationGlobal.Localization.Common._ClayGumballMode + StringTable.GetString(10146), true, "");
        }

        public static void HotkeyRotate()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + LocalizationGlobal.Localization.Common._ClayGumballMode + StringTable.GetString(10159), true, "");
        }

        public static void HotkeyScale()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + LocalizationGlobal.Localization.Common._ClayGumballMode + StringTable.GetString(10176), true, "");
        }

        public static string HotkeyTitle(Guid guid) {
            // Compares the upper-cased GUID text against table entries; a GUID matching none of
            // the three throws ArgumentException, whereas ClaySetSelectionMode falls back to a
            // generic title instead.
            string id = guid.ToString().ToUpper();
            if (id == StringTable.GetString(10191)) return LocalizationGlobal.Localization.Localize.cGumballMove;
            if (id == StringTable.GetString(10264)) return LocalizationGlobal.Localization.Localize.cGumballRotate;
            if (id == StringTable.GetString(10337)) return LocalizationGlobal.Localization.Localize.cGumballScale;
            throw new ArgumentException(StringTable.GetString(10410) + guid.ToString());
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
            // Same GUID comparison as HotkeyTitle, so both methods must list the same three
            // entries and throw for anything else.
            string id = guid.ToString().ToUpper();
            if (id == StringTable.GetString(10191)) return ImageResources.ICO_GUMBALLMODE_MOVE;
            if (id == StringTable.GetString(10264)) return ImageResources.ICO_GUMBALLMODE_ROTATE;
            if (id == StringTable.GetString(10337)) return ImageResources.ICO_GUMBALLMODE_SCALE;
            throw new ArgumentException(StringTable.GetString(10410) + guid.ToString());
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!base.RunCommand(doc, mode).Equals(Result.Success))
                return Rhino.Commands.Result.Failure;

            // Without an active selection callback the command does nothing but dispose itself and
            // report Failure.
            if (!SelectionCallback.Instance.IsActive)
            {
                Dispose(); return Result.Failure;
            }

            _commandLine = new Rhino.Input.Custom.GetOption();
            _commandLine.SetCommandPrompt(LocalizationGlobal.Localization.Localize.sSelect_gumball_mode);

            // Options are added in the order Move, Scale, Rotate, None, and GetOption numbers them
            // from 1 in that order; the switch below relies on this numbering.
            int move = _commandLine.AddOption(new LocalizeStringPair(LocalizationGlobal.Localization.Common.Move, ToCommandLineName(LocalizationGlobal.Localization.Localize.sMove)));
            int scale = _commandLine.AddOption(new LocalizeStringPair(LocalizationGlobal.Localization.Common.Scale, ToCommandLineName(LocalizationGlobal.Localization.Localize.sScale)));
            _commandLine.AddOption(new LocalizeStringPair(LocalizationGlobal.Localization.Common.Rotate, ToCommandLineName(LocalizationGlobal.Localization.Localize.sRotate)));
            int none = (_commandLine.AddOption(new LocalizeStringPair(LocalizationGlobal.Localization.Common.None, ToCommandLineName(LocalizationGlobal.Localization.Localize.sNone))));

            Rhino.Input.GetResult res = _commandLine.Get();
            int opt = _commandLine.OptionIndex();

            GumballController gumball = GumballController.GetCurrent();
            // The gumball is enabled before the switch, so even choosing None or leaving the
            // prompt without an option still leaves it enabled.
            gumball.SetEnabled(true, default(Plane));

            // Index 1 (Move) applies OptionC, 2 (Scale) OptionB and 3 (Rotate) OptionA; index 4
            // (None) and any other value fall to OptionD. Reordering the AddOption calls changes
            // which OptionKind each label applies.
            switch (opt)
            {
                case 1: gumball.ApplyMode(OptionKind.OptionC, true); break;
                case 2: gumball.ApplyMode(OptionKind.OptionB, true); break;
                case 3: gumball.ApplyMode(OptionKind.OptionA, true); break;
                default: gumball.ApplyMode(OptionKind.OptionD, true); break;
            }

            Dispose(); return Result.Success;
        }

    }

    [System.Runtime.InteropServices.Guid("3aa36239-df2f-4ced-9ca6-18570fb8a758")]
    public sealed class ClaySetGumballOrigin : ClayBaseCommand<ClayBaseViewModel>
    {
        static ClaySetGumballOrigin theCommand;

        public ClaySetGumballOrigin()
        {
            theCommand = this;
        }

        public override string EnglishName { get { return LocalizationGlobal.Localization.Common._ClayGumballSetOrigin; } }
        public override string LocalName { get { return LocalizationGlobal.Localization.Localize._ClayGumballSetOrigin; } }

        public static ClaySetGumballOrigin Instance
        {
            get { return theCommand; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Unlike the other commands this one skips base.RunCommand; it returns Nothing when
            // the current controller is not a GumballSession or is not enabled.
            GumballSession gumball = GumballController.GetCurrent() as GumballSession;
            if (gumball == null || !gumball.Enabled)
                return Rhino.Commands.Result.Nothing;

            // A locked gumball is unlocked and activated with a default plane before the pick, so
            // if the pick is cancelled it stays unlocked.
            if (gumball.IsLock)
            {
                gumball.IsLock = false;
                gumball.Activate(false, default(Plane));
            }

            Rhino.Input.Custom.GetPoint gp = new Rhino.Input.Custom.GetPoint();
            gp.SetCommandPrompt(LocalizationGlobal.Localization.Localize.sPick_a_point);
            // Selection handling is switched off only while the point is picked and switched back
            // on below, whatever Get returns.
            SelectionCallback.Instance.IsSelectionActive = false;

            // Only an actual point moves the gumball and locks it there; any other result, such as
            // a cancel, leaves the position unchanged.
            if (gp.Get() == Rhino.Input.GetResult.Point)
            {
                gumball.SetGumballPosition(gp.Point());
                gumball.IsLock = true;
            }

            SelectionCallback.Instance.IsSelectionActive = true;

            this.Dispose(); return Result.Success;
        }
    }

    /// <summary>
    /// Four attributes bind the number keys 1 to 4 to HotkeyVertices, HotkeyEdges, HotkeyFaces and
    /// HotkeyObjects, each under its own GUID.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition("31E06FB0-A0AE-45B3-BB4A-9E167EC00EA4", default(HotKeysDefinition.DefaultModes), default(HotKeysDefinition.UiCategory), 8, typeof(ClaySetSelectionMode), "HotkeyFaces", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.D3, System.Windows.Forms.Keys.None)]
    [HotKeysDefinition.HotKeysDefinition("88A1EA94-D038-4D64-9EE5-51BAFB76ABDD", default(HotKeysDefinition.DefaultModes), default(HotKeysDefinition.UiCategory), 9, typeof(ClaySetSelectionMode), "HotkeyObjects", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.D4, System.Windows.Forms.Keys.None)]
    [HotKeysDefinition.HotKeysDefinition("1DB3BA0E-7981-4129-B4A9-1F78D0DC827D", default(HotKeysDefinition.DefaultModes), default(HotKeysDefinition.UiCategory), 6, typeof(ClaySetSelectionMode), "HotkeyVertices", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.D1, System.Windows.Forms.Keys.None)]
    [HotKeysDefinition.HotKeysDefinition("6D6D40B5-2035-47B4-8F39-9FE352C0E7C9", default(HotKeysDefinition.DefaultModes), default(HotKeysDefinition.UiCategory), 7, typeof(ClaySetSelectionMode), "HotkeyEdges", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.D2, System.Windows.Forms.Keys.None)]
    [System.Runtime.InteropServices.Guid("0c0d6479-4ac7-46dc-9bf8-e572ce22b741")]
    [Rhino.Commands.CommandStyle(Rhino.Commands.Style.ScriptRunner)]
    public sealed class ClaySetSelectionMode : ClayBaseCommand<ClayBaseViewModel>
    {
        static ClaySetSelectionMode theCommand;

        public ClaySetSelectionMode()
        {
            theCommand = this;
        }

        /// <summary>
        /// The static hotkey methods below dereference this property, so they depend on an instance
        /// having already been constructed.
        /// </summary>
        public static ClaySetSelectionMode Instance { get { return theCommand; } }

        public override string EnglishName { get { return LocalizationGlobal.Localization.Common._ClaySetSelectionMode; } }
        public override string LocalName { get { return LocalizationGlobal.Localization.Localize._ClaySetSelectionMode; } }
        public override bool MandatoryEdit { get { return true; } }

        /// <summary>
        /// These hotkeys call ApplySelectionMode directly, bypassing RunCommand, so neither the
        /// base check nor the option prompt runs for them.
        /// </summary>
        public static void HotkeyObjects()
        {
            Instance.ApplySelectionMode(SelectionMode.Object);
        }

        public static void HotkeyFaces()
        {
            Instance.ApplySelectionMode(SelectionMode.Face);
        }

        public static void HotkeyEdges()
        {
            Instance.ApplySelectionMode(SelectionMode.Edge);
        }

        public static void HotkeyVertices()
        {
            Instance.ApplySelectionMode(SelectionMode.Vertex);
        }

        public static string HotkeyTitle(Guid guid)
        {
            // A GUID matching none of the four entries gets the generic selection-mode title
            // rather than an exception.
            string id = guid.ToString().ToUpper();
            if (id == StringTable.GetString(10447)) return LocalizationGlobal.Localization.Localize.cClaySetSelectionModeFaces;
            if (id == StringTable.GetString(10520)) return LocalizationGlobal.Localization.Localize.cClaySetSelectionModeEdges;
            if (id == StringTable.GetString(10593)) return LocalizationGlobal.Localization.Localize.cClaySetSelectionModeVertices;
            if (id == StringTable.GetString(10666)) return LocalizationGlobal.Localization.Localize.cClaySetSelectionModeObjects;
            return LocalizationGlobal.Localization.Localize.cSetSelectionMode;
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
            // Unmatched GUIDs get the Clayoo logo as a fallback icon, mirroring HotkeyTitle.
            string id = guid.ToString().ToUpper();
            if (id == StringTable.GetString(10447)) return ImageResources.ICO_SELECTIONMODE_FACE;
            if (id == StringTable.GetString(10520)) return ImageResources.ICO_SELECTIONMODE_EDGE;
            if (id == StringTable.GetString(10593)) return ImageResources.ICO_SELECTIONMODE_VERTEX;
            if (id == StringTable.GetString(10666)) return ImageResources.ICO_SELECTIONMODE_OBJECT;
            return ImageResources.Clayoo_Logo;
        }

        internal void ApplySelectionMode(SelectionMode ClayMode)
        {
            // The previous mode is read before it is overwritten, because each object below needs
            // both the old and the new mode.
            SelectionMode mode = SelectionCallback.Instance.SelectionMode;

            // Asking for the current mode is a no-op: pressing 1 twice switches to Vertex once,
            // and the second press raises no event and causes no redraw.
            if (mode == ClayMode) { return; }

            // The global mode is stored before the loop, so objects already see the new mode in
            // SelectionCallback while their ChangeSelectionMode runs.
            SelectionCallback.Instance.SelectionMode = ClayMode;

            // Every ClayObjectBase returned by GetObjects(true, true) is told the transition from
            // the old mode to the new one.
            foreach (ClayObjectBase obj in DocumentTools.GetObjects<ClayObjectBase>(true, true))
                obj.ChangeSelectionMode(mode, ClayMode);

            // Listeners receive the ClayObjectBase objects that are selected after the conversion,
            // together with the new mode.
            ClayEvents.RaiseClayooObjectsSelected(DocumentTools.GetSelectedObjects<ClayObjectBase>(), ClayMode);

            // The redraw targets RhinoDoc.ActiveDoc, not a document passed in, because this method
            // also runs from hotkeys that have no doc argument.
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();

            // Editing is refreshed last, after the objects, the event and the redraw all reflect
            // the new mode.
            SelectionCallback.Instance.RefreshEditing();
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!base.RunCommand(doc, mode).Equals(Result.Success))
                return Rhino.Commands.Result.Failure;

            _commandLine = new Rhino.Input.Custom.GetOption();
            _commandLine.SetCommandPrompt(LocalizationGlobal.Localization.Localize.sSet_visualization_mode);

            // The options are numbered 1 to 4 in the order Objects, Faces, Edges, Vertex, matching
            // the cases in the switch below.
            int object_ = _commandLine.AddOption(new LocalizeStringPair(StringTable.GetString(10739), ToCommandLineName(LocalizationGlobal.Localization.Localize.sObjects)));
            int face = _commandLine.AddOption(new LocalizeStringPair(StringTable.GetString(10754), ToCommandLineName(LocalizationGlobal.Localization.Localize.sFaces)));
            int edge = _commandLine.AddOption(new LocalizeStringPair(StringTable.GetString(10765), ToCommandLineName(LocalizationGlobal.Localization.Localize.sEdges)));
            int vertex = _commandLine.AddOption(new LocalizeStringPair(StringTable.GetString(10776), ToCommandLineName(LocalizationGlobal.Localization.Localize.sVertex)));

            Rhino.Input.GetResult res = _commandLine.Get();
            int opt = _commandLine.OptionIndex();

            // Starting from the current mode means any index outside 1 to 4 leaves newMode
            // unchanged, so ApplySelectionMode returns early without touching objects.
            SelectionMode newMode = SelectionCallback.Instance.SelectionMode;

            switch (opt)
            {
                case 1: newMode = SelectionMode.Object; break;
                case 2: newMode = SelectionMode.Face; break;
                case 3: newMode = SelectionMode.Edge; break;
                case 4: newMode = SelectionMode.Vertex; break;
            }

            ApplySelectionMode(newMode);

            this.Dispose(); return Result.Success;
        }
    }
}
