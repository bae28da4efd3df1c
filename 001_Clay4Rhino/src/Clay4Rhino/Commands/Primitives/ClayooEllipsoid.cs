/*
 * Runs an interactive Rhino command that builds an ellipsoid, keeping three inputs in step:
 * command-line options, an EllipsoidViewModel shown in a WPF panel, and on-screen gumballs. Option
 * picks are copied into the view model, and panel edits are copied back into the options through
 * PropertyChanged. The FalseEvent flag keeps those two paths from echoing into each other. Gumball
 * drags write radii and the base plane into the view model. When the Get loop ends with Nothing,
 * the view model's first clay object is added to the active document. PrimitiveGumballs builds and
 * tears down the plane gumball and the per-axis gumballs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using HotKeysDefinition;
using LocalizationGlobal;
using Clay4Rhino;
using Clay4Rhino.App;
using Clay4Rhino.Gumballs;
using Clay4Rhino.UI.RhinoPanels;
using Gumballs;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Clay4Rhino.Commands.Primitives
{
    /// <summary>
    /// The strings Hotkey, HotkeyIcon and HotkeyTitle name this class's static methods below, so
    /// those method names must stay in step with the attribute.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition("19A0542E-9D2E-455A-B118-731DD1356F3B", DefaultModes.None, UiCategory.Commands, 5, typeof(ClayooEllipsoid), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.None, Keys.None)]
    [Guid("fc6d4131-8d7f-4f6a-898b-a5bfcbbd3fd2")]
    public sealed class ClayooEllipsoid : ClayBaseCommand<EllipsoidViewModel>
    {

        #region Fields (12) 

        /// <summary>
        /// Each constructor overwrites this, so Instance returns the most recently constructed
        /// command.
        /// </summary>
        static ClayooEllipsoid _instance;

        private OptionInteger _optSegX;
        private OptionInteger _optSegY;
        /// <summary>
        /// RunCommand resets this from _attributes.IsQuad, so this default only matters before the
        /// first run.
        /// </summary>
        private FacesMode4Primitves _facesMode = FacesMode4Primitves.Quad;

        private PrimitiveGumballs _grips;
        /// <summary>
        /// Position in the faces option list, cast straight to FacesMode4Primitves, so list
        /// positions are treated as enum values.
        /// </summary>
        private int _iOptMode = 0;
        /// <summary>
        /// Index returned when the faces list is added. It is rebuilt on every PopulateCommandLine
        /// and compared with OptionIndex() to spot a faces-mode pick.
        /// </summary>
        private int _iOptModeFaces;

        private LocalizeStringPair _optListFaces;

        /// <summary>
        /// Created only when null, so a later run on the same instance reuses the existing
        /// parameters instead of defaults.
        /// </summary>
        private EllipsoidParameters _attributes;

        private OptionDouble _optDistX;
        private OptionDouble _optDistY;
        private OptionDouble _optDistZ;

        #endregion Fields 

        #region Constructors (1) 

        public ClayooEllipsoid()
        {
            _instance = this;
        }

        #endregion Constructors 

        #region Delegates and Events (5) 

        /// <summary>
        /// Copies panel-side changes into the command-line options and faces mode, then posts the
        /// changed property's name through GetBaseClass. It returns at once while FalseEvent is
        /// set, which the Get loop does while it writes option values into the view model.
        /// </summary>
        void _attributes_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_viewModel == null || _viewModel.FalseEvent) return;
            EllipsoidParameters val = _viewModel.Data;

            _optSegX.CurrentValue = val.DivX;
            _optSegY.CurrentValue = val.DivY;

            _optDistX.CurrentValue = val.X;
            _optDistY.CurrentValue = val.Y;
            _optDistZ.CurrentValue = val.Z;

            _facesMode = _viewModel.Mode;
            _iOptMode = (int)_facesMode;

            GetBaseClass.PostCustomMessage(e.PropertyName);
        }
        /// <summary>
        /// Only the origin of the axis gumballs follows the moved plane; their direction is left as
        /// built.
        /// </summary>
        void _grips_GumballPlane_onDragging(object sender, EventArgs e)
        {
            EllipsoidViewModel vm = _viewModel;
            vm.Plane = _grips.GumballPlane.CurrentPlane;

            _grips.GumballX.SetOrigin(vm.Plane.Origin);
            _grips.GumballY.SetOrigin(vm.Plane.Origin);
            _grips.GumballZ.SetOrigin(vm.Plane.Origin);
        }
        /// <summary>
        /// Subscribed to both OnDragging and OnChange, so typed and dragged lengths both set the X
        /// radius.
        /// </summary>
        void _grips_GumballX_OnDragging(object sender, EventArgs e)
        {
            _viewModel.X = _grips.GumballX.Distance;
        }
        void _grips_GumballY_OnDragging(object sender, EventArgs e)
        {
            _viewModel.Y = _grips.GumballY.Distance;
        }
        void _grips_GumballZ_OnDragging(object sender, EventArgs e)
        {
            _viewModel.Z = _grips.GumballZ.Distance;
        }

        #endregion Delegates and Events 

        #region Properties (4) 

        public static ClayooEllipsoid Instance
        {
            get { return _instance; }
        }
        public override string EnglishName
        {
            get { return Localization.Common._ClayEllipsoid; }
        }
        public override string LocalName
        {
            get { return Localization.Localize._ClayEllipsoid; }
        }
        public override bool ShowPanel
        {
            get { return true; }
        }

        #endregion Properties 

        #region Methods (5) 

        /// <summary>
        /// Starts the command through a script made of a string-table prefix plus the English
        /// command name.
        /// </summary>
        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClayEllipsoid, true);
        }
        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_PRIMITIVE_ELLIPSOID;
        }
        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cEllipsoid;
        }
        /// <summary>
        /// Rebuilds every option from scratch. The vertical segment option is added only in
        /// Polygonal mode, so a mode change needs a rebuild before it appears or disappears.
        /// </summary>
        protected override void PopulateCommandLine()
        {
            _commandLine.ClearCommandOptions();

            _iOptModeFaces = _commandLine.AddOptionList(_optListFaces, (IEnumerable<LocalizeStringPair>)LocalizedEnumCache.GetLocalizedPairs(typeof(FacesMode4Primitves)), _iOptMode);

            _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sRadius_X), ref _optDistX);
            int ix = _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sRadius_Y), ref _optDistY);
            int iz = _commandLine.AddOptionDouble(ToCommandLineName(Localization.Localize.sRadius_Z), ref _optDistZ);

            int iSegX = _commandLine.AddOptionInteger(Localization.Localize.sSegments, ref _optSegX);
            if (_facesMode == FacesMode4Primitves.Polygonal)
            {
                int iSegY = _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments_Z), ref _optSegY);
            }

            // _grips is still null on the first call from RunCommand, because the gumballs are
            // created afterwards.
            _grips?.AdjustGumballs(_optDistX.CurrentValue, _optDistY.CurrentValue, _optDistZ.CurrentValue);
        }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success) return Result.Failure;

            if (_attributes == null)
            {
                _attributes = EllipsoidParameters.CreateDefaultQuad();
            }

            InitCommandLine(Localization.Localize.cEllipsoid);

            #region Init options

            // Lower limits: segment counts cannot go below 1 and radii cannot go below 0.01.
            _optSegX = new OptionInteger(_attributes.DivX, true, 1);
            _optSegY = new OptionInteger(_attributes.DivY, true, 1);

            _optDistX = new OptionDouble(_attributes.X, true, 0.01);
            _optDistY = new OptionDouble(_attributes.Y, true, 0.01);
            _optDistZ = new OptionDouble(_attributes.Z, true, 0.01);


            _facesMode = (_attributes.IsQuad ? FacesMode4Primitves.Quad : FacesMode4Primitves.Polygonal);

            // The faces list label is built once and reused on later runs.
            if (_optListFaces == null)
            {
                _optListFaces = new LocalizeStringPair(StringTable.GetString(12268), ToCommandLineName(Localization.Localize.sEllipsoid_Mode));
            }

            #endregion

            PopulateCommandLine();

            #region View

            // The view model is created after the options exist, so the PropertyChanged handler
            // has options to write into.
            _viewModel = new EllipsoidViewModel(ref _attributes);
            if (mode == RunMode.Interactive)
            {
                ClayControlWpf.ShowHmi(new EllipsoidView(_viewModel), Localization.Localize.cEllipsoid, ImageResources.ICO_CLAYOO_PRIMITIVE_ELLIPSOID);
            }

            // FalseEvent is cleared only after subscribing, so panel edits start reaching the
            // options from here on.
            _viewModel.PropertyChanged += _attributes_PropertyChanged;
            _viewModel.FalseEvent = false;

            #endregion

            if (mode == RunMode.Interactive)
            {
                // Gumballs exist only in interactive mode. All three axes are enabled in Length
                // mode, and the constructor's default distance of 1 is replaced on the next line
                // by the current radii.
                _grips = new PrimitiveGumballs(_viewModel.Plane, true, true, true,
                  Gumball1D.Gumball1DMode.Length, Gumball1D.Gumball1DMode.Length, Gumball1D.Gumball1DMode.Length);

                _grips.AdjustGumballs(_optDistX.CurrentValue, _optDistY.CurrentValue, _optDistZ.CurrentValue);

                SetupGripsEvents();
            }

            GetResult res = GetResult.NoResult;


            // Cancel and Nothing (the user pressing Enter) end the loop. A CustomMessage result is
            // replaced by ProcessCustomMessage's result, so that call can also end the loop.
            while (res != GetResult.Cancel && res != GetResult.Nothing)
            {
                res = _commandLine.Get();

                if (res == GetResult.Option)
                {
                    // All five values are copied whichever option was picked. FalseEvent
                    // suppresses the handler so these writes are not copied back into the options.
                    _viewModel.FalseEvent = true;

                    _viewModel.DivX = _optSegX.CurrentValue;
                    _viewModel.DivY = _optSegY.CurrentValue;

                    _viewModel.X = _optDistX.CurrentValue;
                    _viewModel.Y = _optDistY.CurrentValue;
                    _viewModel.Z = _optDistZ.CurrentValue;

                    // The faces mode changes only when the picked option is the faces list itself.
                    if (_commandLine.OptionIndex() == _iOptModeFaces)
                    {
                        _iOptMode = _commandLine.Option().CurrentListOptionIndex;
                        _facesMode = (FacesMode4Primitves)_iOptMode;
                    }

                    // FalseEvent is cleared before Mode is set, so any PropertyChanged raised by
                    // the Mode setter reaches _attributes_PropertyChanged.
                    _viewModel.FalseEvent = false;
                    _viewModel.Mode = _facesMode;
                }
                else if (res == GetResult.CustomMessage)
                {
                    res = ProcessCustomMessage();
                }
            }

            // Only an Enter finish commits geometry; Cancel adds nothing.
            if (res == GetResult.Nothing)
            {
                if (_viewModel?.ClayObjects != null)
                {
                    Rhino.RhinoDoc.ActiveDoc.Objects.AddRhinoObject((Rhino.DocObjects.Custom.CustomMeshObject)_viewModel.ClayObjects[0]);
                }
            }

            // Nulling _grips keeps a later PopulateCommandLine from adjusting gumballs that have
            // been disposed.
            _grips?.Dispose();
            _grips = null;

            Dispose();
            return GetCommandResult(res);
        }

        #endregion Methods 

        #region Event Handling (1) 

        /// <summary>
        /// The plane gumball forwards only drags, while each axis gumball forwards both drags and
        /// changes to the same handler.
        /// </summary>
        private void SetupGripsEvents()
        {
            _grips.GumballPlane.onDragging += _grips_GumballPlane_onDragging;
            _grips.GumballX.OnDragging += _grips_GumballX_OnDragging;
            _grips.GumballX.OnChange += _grips_GumballX_OnDragging;
            _grips.GumballY.OnDragging += _grips_GumballY_OnDragging;
            _grips.GumballY.OnChange += _grips_GumballY_OnDragging;
            _grips.GumballZ.OnDragging += _grips_GumballZ_OnDragging;
            _grips.GumballZ.OnChange += _grips_GumballZ_OnDragging;
        }

        #endregion Event Handling 
    }

    /// <summary>
    /// Holds one plane gumball and up to three length gumballs, all placed at the origin of the
    /// given plane and aligned with its axes. Fields for gumballs that are not enabled stay null.
    /// </summary>
    public class PrimitiveGumballs : IDisposable
    {
        public GumballOnPlane GumballPlane;

        public bool GumballOnX;
        public Gumball1D GumballX;

        public bool GumballOnY;
        public Gumball1D GumballY;

        public bool GumballOnZ;
        public Gumball1D GumballZ;

        /// <summary>
        /// The flags are stored before InitGrips runs because InitGrips reads them to decide which
        /// gumballs to create.
        /// </summary>
        public PrimitiveGumballs(Plane plane, bool x, bool y, bool z, Gumball1D.Gumball1DMode xMode = Gumball1D.Gumball1DMode.Length,
         Gumball1D.Gumball1DMode yMode = Gumball1D.Gumball1DMode.Length, Gumball1D.Gumball1DMode zMode = Gumball1D.Gumball1DMode.Length, bool enablePlaneGumball = true)
        {
            GumballOnX = x;
            GumballOnY = y;
            GumballOnZ = z;

            InitGrips(plane, enablePlaneGumball, xMode, yMode, zMode);
        }

        /// <summary>
        /// Axes whose flag is false are skipped because their gumball was never created.
        /// </summary>
        public void AdjustGumballs(double x, double y, double z)
        {
            if (GumballOnX) GumballX.Distance = x;
            if (GumballOnY) GumballY.Distance = y;
            if (GumballOnZ) GumballZ.Distance = z;
        }

        private void InitGrips(Plane p, bool enablePlaneGumball, Gumball1D.Gumball1DMode modeX, Gumball1D.Gumball1DMode modeY, Gumball1D.Gumball1DMode modeZ)
        {
            // Each axis plane uses the base origin with that axis as its normal.
            Plane planeX = new Plane(p.Origin, p.XAxis);
            Plane planeY = new Plane(p.Origin, p.YAxis);
            Plane planeZ = new Plane(p.Origin, p.ZAxis);


            if (enablePlaneGumball)
            {
                // With enablePlaneGumball false, GumballPlane stays null; ClayooEllipsoid
                // subscribes to it without a check and relies on the default true.
                GumballPlane = new PlaneOriginGumball(p)
                {
                    Enabled = true
                };
            }

            if (GumballOnX)
            {
                // A starting distance of 1 until the caller sets real values through
                // AdjustGumballs.
                GumballX = new Gumball1D(planeX, modeX)
                {
                    Distance = 1,
                    Enabled = true
                };
            }

            if (GumballOnY)
            {
                GumballY = new Gumball1D(planeY, modeY)
                {
                    Distance = 1,
                    Enabled = true
                };
            }

            if (GumballOnZ)
            {
                GumballZ = new Gumball1D(planeZ, modeZ)
                {
                    Distance = 1,
                    Enabled = true
                };
            }

        }

        public void Dispose()
        {
            ClearGumballs();
        }
        /// <summary>
        /// Each existing gumball is disabled before it is disposed; the null checks cover axes that
        /// were never created.
        /// </summary>
        private void ClearGumballs()
        {
            if (GumballPlane != null)
            {
                GumballPlane.Enabled = false;
                GumballPlane.Dispose();
            }
            if (GumballX != null)
            {
                GumballX.Enabled = false;
                GumballX.Dispose();
            }
            if (GumballY != null)
            {
                GumballY.Enabled = false;
                GumballY.Dispose();
            }
            if (GumballZ != null)
            {
                GumballZ.Enabled = false;
                GumballZ.Dispose();
            }
        }
    }
}
