/*
 * Runs an interactive Rhino command that builds a clay sphere primitive from a radius, segment
 * counts and a quad or polygonal face mode. Several sources edit one SphereParameters object: the
 * command line options, the WPF panel bound to SphereViewModel and, in interactive runs, a plane
 * gumball and a radius gumball. Option picks are pushed into the view model. View model property
 * changes are copied back into the options and posted as a custom message that wakes the pending
 * command line Get(). The loop ends on Cancel or on Nothing, and on Nothing the first computed
 * clay object is added to the active document.
 */
#region

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Clay4Rhino.App;
using Clay4Rhino.Gumballs;
using Clay4Rhino.UI;
using HotKeysDefinition;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using AccountManager;
using LocalizationGlobal;
using Clay4Rhino.UI.CustomUserControls;
using Clay4Rhino.UI.RhinoPanels;
using Gumballs;

#endregion

namespace Clay4Rhino.Commands.Primitives
{
    [HotKeysDefinition.HotKeysDefinition(
        "27218E03-A2D0-416A-86C9-3EA369963664",
        mode: DefaultModes.AllDesignModes,
        category: UiCategory.ClayTools,
        position: 2,
        commandType: typeof (ClayooSphere),
        hotkeyMethod: "Hotkey",
        iconMethod: nameof(HotkeyIcon),
        titleMethod: nameof(HotkeyTitle)
        )]
    [Guid("7549AC39-7653-463A-842D-B88D1699C1A0")]
    public sealed class ClayooSphere : ClayBaseCommand<SphereViewModel>
    {
        //---------------------------------------------------------------------------------------------------
        // ATTRIBUTES
        //---------------------------------------------------------------------------------------------------
        // INSTANCE
        private static ClayooSphere _instance;
        /// <summary>
        /// Shown as the plain Segments option; it is copied to and from the view model's DivX.
        /// </summary>
        private OptionInteger _optionSegmentsX;
        
        /// <summary>
        /// Shown as the Segments_Z option, only in polygonal mode; it is tied to the view model's
        /// DivY.
        /// </summary>
        private OptionInteger _optionSegmentsZ;
        private FacesMode4Primitves _facesMode = FacesMode4Primitves.Quad;

        /// <summary>
        /// Index of the chosen entry in the face mode option list; it is cast straight to
        /// FacesMode4Primitves, so the list's order must follow the enum's numeric values.
        /// </summary>
        private int _facesModeListValue;

        /// <summary>
        /// Index returned when the mode list is added, compared with OptionIndex() to tell a mode
        /// pick from the other options.
        /// </summary>
        private int _facesModeOptionIndex;

        private LocalizeStringPair _facesOption;

        /// <summary>
        /// Handed by reference to the view model, which edits this same object, so values left by
        /// one run are reused by the next run of this instance.
        /// </summary>
        private SphereParameters _primitiveTempSettings;
        private OptionDouble _optionRadius;

        private PrimitiveGumballs _gumballs;

        // ----------------------------
        // CONSTRUCTOR
        // ----------------------------
        public ClayooSphere()
        {
            // Every construction replaces the object returned by Instance.
            _instance = this;
        }

        // ---------------------------------------------------------------------------------------------------
        // PROPERTIES
        // ---------------------------------------------------------------------------------------------------
        ///<summary>
        /// Gets the only instance of the ClayooSphere command.
        ///</summary>
        public static ClayooSphere Instance => _instance;

        /// <summary>The command name as it appears on the Rhino command line</summary>
        public override string EnglishName => Localization.Common._ClaySphere;

        public override string LocalName => Localization.Localize._ClaySphere;

        public override bool ShowPanel => true;

        //---------------------------------------------------------------------------------------------------
        // STATIC METHODS
        //---------------------------------------------------------------------------------------------------
        // Assign a hotkey
        public static void Hotkey()
        {
            // Scripts the dash form of the command, so a hotkey runs it through the command line.
            RunScriptHelper.Run(@"_-" + Localization.Common._ClaySphere, true, "");
        }

        public static System.Drawing.Bitmap HotkeyIcon(System.Guid guid)
        {
            return ImageResources.ICO_CLAYOO_PRIMITIVE_SPHERE;
        }

        public static string HotkeyTitle(System.Guid guid)
        {
            return Localization.Localize.cSphere;
        }

        //---------------------------------------------------------------------------------------------------
        // PROTECTED METHODS
        //---------------------------------------------------------------------------------------------------
        protected override void PopulateCommandLine()
        {
            // Options are rebuilt from scratch on each call, so Segments_Z appears or disappears
            // as the face mode changes.
            _commandLine.ClearCommandOptions();
            
            _facesModeOptionIndex = _commandLine.AddOptionList(_facesOption,
                LocalizedEnumCache.GetLocalizedPairs(typeof(FacesMode4Primitves)),
                _facesModeListValue);
            _commandLine.AddOptionDouble(ToCommandLineName(
               Localization.Localize.sRadius), ref _optionRadius);
            _commandLine.AddOptionInteger(ToCommandLineName(
              Localization.Localize.sSegments), ref _optionSegmentsX);
            if(_facesMode == FacesMode4Primitves.Polygonal)
            _commandLine.AddOptionInteger(ToCommandLineName(
              Localization.Localize.sSegments_Z), ref _optionSegmentsZ);
            // Null-conditional because gumballs exist only in interactive runs, and the first call
            // from RunCommand comes before they are created.
            _gumballs?.AdjustGumballs(_optionRadius.CurrentValue, 0, 0);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Rhino.Commands.Result.Success)
                return Rhino.Commands.Result.Failure;
            // Falls back to quad defaults only on the first run; later runs keep the last edited
            // values.
            if (_primitiveTempSettings == null)
            {
                _primitiveTempSettings = SphereParameters.DefaultQuad();
            }

            InitCommandLine(Localization.Localize.cSphere);
            // Options must be created before PopulateCommandLine, which adds them by reference and
            // reads the radius.
            InitControles(_primitiveTempSettings);
            PopulateCommandLine();
            _viewModel = new SphereViewModel(ref _primitiveTempSettings);
            if (mode == RunMode.Interactive)
            {
                ClayControlWpf.ShowHmi(new SphereView(_viewModel), Localization.Localize.cSphere,
                   ImageResources.ICO_CLAYOO_PRIMITIVE_SPHERE);
            }
            if (mode == RunMode.Interactive)
            {
                _gumballs = new PrimitiveGumballs(
                    _viewModel.Plane, 
                                    true,
                                    false,
                                    false,
                                    Gumball1D.Gumball1DMode.Length,
                                    Gumball1D.Gumball1DMode.Length,
                                    Gumball1D.Gumball1DMode.Length,
                                    true);

                _gumballs.AdjustGumballs(_viewModel.Radius, 0, 0);
                // Moving the plane gumball moves the sphere and carries the radius gumball's
                // origin to the new center.
                _gumballs.GumballPlane.onDragging += ((sender, e) =>
                {
                    var vm = _viewModel;
                    vm.Plane = _gumballs.GumballPlane.CurrentPlane;
                    _gumballs.GumballX.SetOrigin(vm.Plane.Origin);
                });
                // Both live drags and committed changes set the radius from the gumball's
                // distance.
                _gumballs.GumballX.OnDragging += OnDragRadius;
                _gumballs.GumballX.OnChange += OnDragRadius;
            }
            _viewModel.FalseEvent = false;
            // Copies panel edits back into the options and face mode and posts the property name
            // as a custom message, which ends the pending Get() with CustomMessage; changes made
            // while FalseEvent is true are ignored so option handling does not loop back into
            // itself.
            _viewModel.PropertyChanged += ((z, a) =>
            {
                if (!(z is SphereViewModel aa) || aa.FalseEvent)
                    return;
                var obj = aa.Parameters;
                _optionSegmentsZ.CurrentValue = obj.DivY;
                _optionSegmentsX.CurrentValue = obj.DivX;
                _optionRadius.CurrentValue = obj.Radius;
                _facesMode = _viewModel.Mode;
                _facesModeListValue = (int)_facesMode;
                GetBaseClass.PostCustomMessage(a.PropertyName);
            });
            // ---------------------------------
            // Get input from user
            // ---------------------------------
            GetResult res = GetResult.NoResult;
            // Option picks and custom messages keep the loop going; only Cancel or Nothing end it.
            while (res != GetResult.Cancel && res != GetResult.Nothing)
            {
                res = _commandLine.Get();
                if (res == GetResult.Option)
                {
                    // Silences the PropertyChanged handler while the counts and mode below are
                    // applied.
                    _viewModel.FalseEvent = true;

                    // Counts are stored before the mode changes so they are saved under the old
                    // mode: in quad mode with Segments 4, switching to Polygonal first saves 4 as
                    // the quad DivX, then the Mode setter loads the remembered polygonal counts.
                    _viewModel.DivX = _optionSegmentsX.CurrentValue;
                    _viewModel.DivY = _optionSegmentsZ.CurrentValue;
                    
                    if (_commandLine.OptionIndex() == _facesModeOptionIndex)
                    {
                        _facesModeListValue = _commandLine.Option().CurrentListOptionIndex;
                      _facesMode = (FacesMode4Primitves)_facesModeListValue;
                    }
                    _viewModel.Mode = _facesMode;
                    
                    // Re-enabled before the radius update, so that assignment fires the handler
                    // once and refreshes every option, the face mode and the command line.
                    _viewModel.FalseEvent = false;
                    _viewModel.Radius = _optionRadius.CurrentValue;

                }
                else if (res == GetResult.CustomMessage)
                {
                   // The result of ProcessCustomMessage replaces res, so it decides whether the
                   // loop goes on.
                   res = ProcessCustomMessage();
                }
            } 
           
            // the user did not cancel the command

            // check that a result was produced
            if (res == GetResult.Nothing)
            {
                // Only the first clay object is added, and to RhinoDoc.ActiveDoc rather than to
                // doc.
                if (_viewModel?.ClayObjects != null)
                    RhinoDoc.ActiveDoc.Objects.AddRhinoObject(_viewModel.ClayObjects[0]);
            }
            // Cleared so a later run without gumballs does not resize these ones in
            // PopulateCommandLine.
            _gumballs?.Dispose();
            _gumballs = null;
            Dispose();
            return GetCommandResult(res);
        }

        void OnDragRadius(Object sender, EventArgs e)
        {
            _viewModel.Radius = _gumballs.GumballX.Distance;
        }

        //---------------------------------------------------------------------------------------------------
        // PRIVATE METHODS
        //---------------------------------------------------------------------------------------------------
        private void InitControles(SphereParameters ex)
        {
            // Lower limits are 1 for both segment counts and 0.01 for the radius; the face mode
            // follows IsQuad.
            _optionSegmentsZ = new OptionInteger(ex.DivY, true, 1);
            _optionRadius = new OptionDouble(ex.Radius, true, 0.01);
            _facesMode = ex.IsQuad ? FacesMode4Primitves.Quad : FacesMode4Primitves.Polygonal;
            _optionSegmentsX = new OptionInteger(ex.DivX, true, 1);
            if (_facesOption == null)
            {
                // Built once and kept across runs; the first string is the option's English name.
                _facesOption = new LocalizeStringPair(@"Mode", ToCommandLineName(Localization.Localize.sSphere_Mode));
            }
        }
    }
}
