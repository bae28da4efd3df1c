/*
 * Two Rhino commands rebuild clay objects through the ClayMeshing kernel and put the results back
 * in the document. ClayUnifyNormals takes the current clay selection, or asks for one, runs
 * OrientClay on each object and replaces it with a rebuilt object that keeps its attributes and
 * symmetry info. ClayWrap asks for one wrapper mesh and a set of target geometries. It hides the
 * wrapper while drawing a shaded preview of it, lets the user set options in a prompt loop, then
 * projects the wrapper onto the targets and either adds the result or replaces the wrapper. Once
 * base.RunCommand has succeeded, both commands call Dispose on every path out.
 */
namespace Clay4Rhino.Commands.Edition
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using App;
    using static App.Settings;
    using ClayKernel;
    using DocObjects;
    using DocObjects.Custom;
    using ClayKernel.Geometry;
    using global::Gumballs;
    using HotKeysDefinition;
    using LocalizationGlobal;
    using Rhino;
    using Rhino.Commands;
    using Rhino.Display;
    using Rhino.DocObjects;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;
    using Rhino.UI;
    using Toolbar;
    using SelectionMode = ClayKernel.SelectionMode;

    #endregion

    /// <summary>
    /// Registers the hotkey entry with Keys.N; the three static members below are named through
    /// nameof, so they must stay static methods of this type under these names.
    /// </summary>
    [global::HotKeysDefinition.HotKeysDefinition(
        "58D3F859-1931-4CF3-98A4-B1C3E3D77FF0",
        DefaultModes.Standard,
        UiCategory.Clayoo4Rhino,
        16,
        typeof (ClayUnifyNormals),
        nameof (Hotkey),
        nameof (HotkeyIcon),
        nameof (HotkeyTitle),
        Keys.N
        )]
    [Guid("adf676f4-a1aa-4eb9-a29c-cdde262b1129")]
    public sealed class ClayUnifyNormals : ClayBaseCommand<ClayBaseViewModel>
    {
        #region Fields

        /// <summary>
        /// Set by every constructor call, so Instance returns the most recently constructed command
        /// object, or null before any exists.
        /// </summary>
        private static ClayUnifyNormals s_instance;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ClayUnifyNormals class.
        /// </summary>
        public ClayUnifyNormals() => s_instance = this;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the command instance.
        /// </summary>
        public static ClayUnifyNormals Instance => s_instance;

        /// <summary>
        /// Command name in English
        /// </summary>
        public override string EnglishName => Localization.Common._ClayUnifyNormals;

        /// <summary>
        /// Command name in local language.
        /// </summary>
        public override string LocalName => Localization.Localize._ClayUnifyNormals;
        public override bool MandatoryEdit => true;

        #endregion

        #region Methods

        #region Hotkeys

        /// <summary>
        /// Gets the hotkey method for the definition.
        /// This method must be static for all commands that need it.
        /// </summary>
        public static void Hotkey() =>
            RunScriptHelper.Run(Common.CLAYOO_IN_RHINO + Localization.Common._ClayUnifyNormals, true);

        /// <summary>
        /// The guid argument is ignored here and in HotkeyIcon, so every entry gets the same title
        /// and icon.
        /// </summary>
        public static string HotkeyTitle(Guid guid) => Localization.Localize.cUnifyNormals;

        public static Bitmap HotkeyIcon(Guid guid) => ImageResources.ICO_CLAYOO_EDITION_REBUILD_NORMALS;

        #endregion

        #region Event Methods

        /// <summary>
        /// RunCommand override.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Any non-success from the base run is reported as Failure, and nothing is disposed on
            // this path.
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            // Objects already selected are used first; the pick prompt appears only when none are,
            // and it picks in Object mode.
            List<ClayObjectBase> selectedClayObjectBases =
                DocumentTools.GetSelectedObjects<ClayObjectBase>();
            if (selectedClayObjectBases.Count == 0)
            {
                if (!DocumentTools.PickObjects(
                    Localization.Localize.sSelect_a_Clayoo_Object,
                    SelectionMode.Object,
                    out Dictionary<Guid, ObjectSelectionState> clayselect,
                    0,
                    0))
                {
                    // An abandoned or failed pick ends the command here without touching the
                    // document.
                    Dispose();
                    return Result.Failure;
                }

                // Turns the pick's per-object selection states into the clay object list the loop
                // works on.
                selectedClayObjectBases = ObjectSelectionState.GetClayObjects(clayselect);
            }

            for (int i = 0; i < selectedClayObjectBases.Count; i++)
            {
                ClayObjectBase objectBase = selectedClayObjectBases[i];
                // OrientClay gets a new Clay built from the object's primitive geometry, and only
                // the first clay of a successful result is used.
                ComputeResult result =
                    ClayMeshing.ClayCutter.OrientClay(new Clay(objectBase.PrimitiveClay));
                if (!result.HasError)
                {
                    ClayObjectBase clayMesh = ClayMeshBuilder.CreateClayObject(
                        result.Clays[0],
                        SelectionCallback.Instance.DominantVisualization,
                        ClaySettings.SmoothLevel,
                        objectBase.GetSymmetryInfo()
                    );
                    // The duplicate gives the replacement its own copy of the original's
                    // attributes instead of sharing the source instance.
                    clayMesh.Attributes = objectBase.Attributes.Duplicate();

                    // Replaces by the source object's id in the active document, so the rebuilt
                    // object takes the original's place.
                    RhinoDoc.ActiveDoc.Objects.Replace(
                        new ObjRef(objectBase.Id), clayMesh);

                    // Passing false unselects the new object, so each rebuilt object ends up
                    // deselected.
                    clayMesh.Select(false);
                }
                else
                {
                    // A failure only logs the object's id and moves on; the remaining objects are
                    // still processed and the command still returns Success.
                    RhinoApp.WriteLine(
                        $"{Localization.Localize.sError_unifying_normals___}{objectBase.Id}");
                }
            }

            Dispose();
            return Result.Success;
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Registered with Keys.None, so this attribute binds no key.
    /// </summary>
    [Guid("33ac5a85-2667-4d80-9373-95a31747a8e5")]
    [global::HotKeysDefinition.HotKeysDefinition(
        "A2058D46-2B77-47B5-A279-E4B4CE67F36A",
        DefaultModes.Standard,
        UiCategory.Clayoo4Rhino,
        13,
        typeof (ClayWrap),
        nameof (Hotkey),
        nameof (HotkeyIcon),
        nameof (HotkeyTitle),
        Keys.None
        )]
    public sealed class ClayWrap : ClayBaseCommand<ClayBaseViewModel>
    {
        #region Private Const Fields

        private const int StartModel = 2;

        #endregion

        #region Fields

        private static ClayWrap s_instance;
        /// <summary>
        /// The option fields are written back after a confirmed prompt, so the next run of this
        /// same instance starts from the last choices.
        /// </summary>
        private bool _copy;
        private bool _wrapByIterations;
        /// <summary>
        /// Preview mesh drawn by OnDrawOverlay while the wrapper itself is hidden.
        /// </summary>
        private Mesh _drawMesh;

        /// <summary>
        /// Blue-violet with transparency 0.8, so the preview stays mostly see-through.
        /// </summary>
        private readonly DisplayMaterial _displayMaterial =
            new DisplayMaterial(Color.BlueViolet, 0.8);

        private bool _autoCenter = true;
        private bool _autoSize = true;
        /// <summary>
        /// Initial iteration count; the option that edits it keeps it within 1 to 500.
        /// </summary>
        private int _startIterations = 40;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ClayWrap class.
        /// </summary>
        public ClayWrap() => s_instance = this;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the command instance.
        /// </summary>
        public static ClayWrap Instance => s_instance;

        /// <summary>
        /// Command name in English
        /// </summary>
        public override string EnglishName => Localization.Common._ClayWrap;

        /// <summary>
        /// Command name in local language.
        /// </summary>
        public override string LocalName => Localization.Localize._ClayWrap;
        public override bool MandatoryEdit => true;

        #endregion

        #region Methods

        #region Hotkeys

        /// <summary>
        /// Gets the hotkey method for the definition.
        /// This method must be static for all commands that need it.
        /// </summary>
        public static void Hotkey() => RunScriptHelper.Run(Common.CLAYOO_IN_RHINO + Localization.Common._ClayWrap, true);

        public static string HotkeyTitle(Guid guid) => Localization.Localize.cWrap;

        public static Bitmap HotkeyIcon(Guid guid) =>
            ImageResources.ICO_CLAYOO_EDITION_WRAP;

        #endregion

        #region Event Methods

        /// <summary>
        /// RunCommand override.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            // Only meshes can be picked as the wrapper; a cancelled or empty pick shows up as a
            // null or mesh-less reference in the test below.
            Result cmd = RhinoGet.GetOneObject(
                Localization.Localize.sSelect_wrapper_object, false,
                ObjectType.Mesh, out ObjRef wrapObjRef);

            // Clears the selection left by the first pick before the target geometry is asked for.
            int d = doc.Objects.UnselectAll();

            if (wrapObjRef?.Mesh() == null)
            {
                Dispose();
                return Result.Failure;
            }

            // From here on the wrapper is hidden, and each later exit path shows it again before
            // returning.
            doc.Objects.Hide(wrapObjRef, true);

            // A clay object is previewed through a mesh built from its primitive clay, with both
            // out results discarded; any other mesh is previewed as it is.
            if (wrapObjRef.Object() is ClayObjectBase clay)
            {
                _drawMesh = clay.PrimitiveClay.ToRhinoMesh(
                    out int[] _,
                    out Dictionary<int, List<int>> _
                );
            }
            else
            {
                _drawMesh = wrapObjRef.Mesh();
            }

            // The handler has to be removed on every path out, which the empty-pick, cancel and
            // normal paths below each do.
            DisplayPipeline.DrawOverlay += OnDrawOverlay;
            doc.Views.Redraw();

            // The filter admits only breps, meshes, extrusions and surfaces as targets.
            Result cmd2 = RhinoGet.GetMultipleObjects(
                Localization.Localize.sSelect_wrapper_geometry, false,
                (rhinoObject, geometryBase, index) =>
                    geometryBase is Brep
                    || geometryBase is Mesh
                    || geometryBase is Extrusion
                    || geometryBase is Surface,
                out ObjRef[] geoObjRefs
            );

            // A cancelled or empty target pick leaves the array null; the overlay and the hidden
            // wrapper are undone before failing.
            if (geoObjRefs == null)
            {
                DisplayPipeline.DrawOverlay -= OnDrawOverlay;
                bool shw = doc.Objects.Show(wrapObjRef, true);
                Dispose();
                return Result.Failure;
            }

            OptionToggle sAutoCenter =
                new OptionToggle(_autoCenter, Localization.Localize.sNo,
                    Localization.Localize.sYes);
            OptionToggle sAutoSize =
                new OptionToggle(_autoSize, Localization.Localize.sNo,
                    Localization.Localize.sYes);
            OptionToggle sCopy =
                new OptionToggle(_copy, Localization.Localize.sNo,
                    Localization.Localize.sYes);
            // Off shows as By Normal and on as By Iterations, so _wrapByIterations true means
            // iteration mode.
            OptionToggle sWrapMode =
                new OptionToggle(_wrapByIterations, Localization.Localize.sByNormal,
                    Localization.Localize.sBy_Iterations);
            OptionInteger sIterations =
                new OptionInteger(_startIterations, 1, 500);

            // The same option objects go into each rebuilt prompt, so values set by earlier clicks
            // carry over.
            _commandLine = GetLine(sWrapMode, sAutoCenter, sAutoSize, sCopy,
                sIterations);

            // Each option click rebuilds the prompt, because GetLine shows some options only for
            // the current toggle values; Enter or cancel ends the loop.
            while (_commandLine.Get() == GetResult.Option)
            {
                _commandLine = GetLine(sWrapMode, sAutoCenter, sAutoSize,
                    sCopy, sIterations);
            }

            // Only cancel aborts; Enter, accepted through AcceptNothing, falls through and runs
            // the wrap with the current values.
            if (_commandLine.Result() == GetResult.Cancel)
            {
                DisplayPipeline.DrawOverlay -= OnDrawOverlay;
                doc.Objects.Show(wrapObjRef, true);
                _commandLine.Dispose();
                _commandLine = null;
                Dispose();
                return Result.Cancel;
            }

            _autoCenter = sAutoCenter.CurrentValue;
            _autoSize = sAutoSize.CurrentValue;
            _copy = sCopy.CurrentValue;
            _startIterations = sIterations.CurrentValue;
            _wrapByIterations = sWrapMode.CurrentValue;

            // Preview and hidden wrapper are undone before computing, so the wrapper is visible
            // again whether the wrap succeeds or fails.
            DisplayPipeline.DrawOverlay -= OnDrawOverlay;
            doc.Objects.Show(wrapObjRef, true);

            ComputeResult result;
            // For a plain mesh wrapper the smooth level stays -1 and the attributes stay default;
            // a clay wrapper supplies both below.
            int smooth = -1;
            ObjectAttributes attributes = new ObjectAttributes();
            if (wrapObjRef.Object() is ClayObjectBase)
            {
                ClayObjectBase wrap = wrapObjRef.Object() as ClayObjectBase;
                if (wrap == null)
                {
                    bool shw = doc.Objects.Show(wrapObjRef, true);
                    _commandLine.Dispose();
                    _commandLine = null;
                    Dispose();
                    return Result.Failure;
                }

                Clay geo = wrap.PrimitiveClay;
                smooth = wrap.SmoothLevel;
                attributes = wrap.Attributes.Duplicate();
                // Iteration mode maps to Toggle.Off and normal mode to Toggle.On here, while the
                // mesh branch maps them to Vertices and Off instead.
                result = ClayMeshing.ClayCutter.ProjectToGeometry(
                    geo,
                    _startIterations,
                    _wrapByIterations ? ClayMeshing.Toggle.Off : ClayMeshing.Toggle.On,
                    geoObjRefs.Select(objRef => objRef.Geometry()),
                    _autoCenter,
                    _autoSize, 2);
            }
            else
            {
                if (wrapObjRef.Mesh() == null)
                {
                    //改为提前判断，不会出现选中非网格的情况
                    bool shw = doc.Objects.Show(wrapObjRef, true);
                    _commandLine.Dispose();
                    _commandLine = null;
                    Dispose();
                    return Result.Failure;
                }

                result = ClayMeshing.ClayCutter.ProjectMeshToGeometry(
                    wrapObjRef.Mesh(),
                    _startIterations,
                    _wrapByIterations ? ClayMeshing.Toggle.Vertices : ClayMeshing.Toggle.Off,
                    geoObjRefs.Select(objRef => objRef.Geometry()),
                    _autoCenter,
                    _autoSize);
            }

            if (!result.HasError)
            {
                // Only the first returned clay is used, built with the wrapper's smooth level or
                // -1 and with no symmetry info.
                ClayObjectBase newClay = ClayMeshBuilder.CreateClayObject(
                    result.Clays[0], SelectionCallback.Instance.DominantVisualization, smooth, null);
                // With copy on, the wrapper stays and the result is added with the saved
                // attributes; otherwise the wrapper is replaced and the saved attributes are not
                // applied.
                if (_copy)
                {
                    doc.Objects.AddRhinoObject(newClay);
                    doc.Objects.ModifyAttributes(newClay.Id, attributes, true);
                }
                else
                {
                    bool rpl = doc.Objects.Replace(wrapObjRef, newClay);
                }
            }
            else
            {
                // Prints the kernel's message; the wrapper has already been shown again by this
                // point.
                RhinoApp.WriteLine(result.ErrorMessage);
                _commandLine.Dispose();
                _commandLine = null;
                Dispose();
                return Result.Failure;
            }

            _commandLine.Dispose();
            _commandLine = null;

            // Set after each successful wrap, in both copy and replace modes.
            SelectionCallback.Instance.SymmetryBroken = true;

            Dispose();
            return Result.Success;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a fresh prompt that accepts Enter. The Iterations option appears only in
        /// iteration mode and Auto Size only while Auto Center is on, which is why the caller
        /// rebuilds the prompt after each change.
        /// </summary>
        private GetOption GetLine(OptionToggle sWrapMode,
            OptionToggle sAutoCenter,
            OptionToggle sAutoSize,
            OptionToggle sCopy,
            OptionInteger sIterations)
        {
            GetOption line = new GetOption();
            line.SetCommandPrompt(ToCommandLineName(
                Localization.Localize.sPress_enter_wrap_geometry));
            line.AcceptNothing(true);
            int outputSmooth = line.AddOptionToggle(
                Localization.Localize.sWrap_Mode, ref sWrapMode);
            if (sWrapMode.CurrentValue)
            {
                int outputSmoothIterations =
                    line.AddOptionInteger(
                        new LocalizeStringPair(Common.SMOOTH,
                            ToCommandLineName(Localization.Localize.sIterations)),
                        ref sIterations);
            }

            int sizeAutovcev = line.AddOptionToggle(
                Localization.Localize.sAuto_Center, ref sAutoCenter);

            if (sAutoCenter.CurrentValue)
            {
                line.AddOptionToggle(
                    new LocalizeStringPair(Common.AUTO_ADJUST,
                        ToCommandLineName(Localization.Localize.sAuto_Size)),
                    ref sAutoSize);
            }

            int copyInp =
                line.AddOptionToggle(Localization.Localize.sCopy, ref sCopy);
            return line;
        }

        /// <summary>
        /// Runs on each overlay pass while subscribed and draws nothing if no preview mesh was set.
        /// </summary>
        private void OnDrawOverlay(object s, DrawEventArgs e)
        {
            if (_drawMesh != null)
            {
                e.Display.DrawMeshShaded(_drawMesh, _displayMaterial);
            }
        }

        #endregion

        #endregion
    }
}
