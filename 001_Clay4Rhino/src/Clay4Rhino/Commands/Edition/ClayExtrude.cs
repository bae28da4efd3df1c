/*
 * Extrudes the selected faces of clay objects. It takes the current face selection, or asks the
 * user to pick faces, then groups it with ObjectSelection and checks that each region is a proper
 * loop. It loads the selection into an ExtrudeViewModel and hides the source objects, then runs a
 * command-line Get loop. Three sources are kept in step: the command-line options, the view model
 * and a gumball. Options are pushed into the model while FalseEvent is set. Model property changes
 * are copied back into the options and posted as custom messages. Gumball drags set Distance and
 * ForcedDirection. When the loop ends with Nothing, each source object is replaced by the matching
 * object the model built.
 */
using ClayKernel;
using Clay4Rhino.Gumballs;
using Gumballs;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Clay4Rhino.App;
using System.Windows.Forms;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;
using HotKeysDefinition;
using SelectionMode = ClayKernel.SelectionMode;

namespace Clay4Rhino.Commands.Edition
{
    [System.Runtime.InteropServices.Guid("55ECAA0E-23D3-4DEE-B205-6B992AAA3D18")]


    [HotKeysDefinition.HotKeysDefinition("C7DCFDC7-146F-450E-AA14-4231498FE055", HotKeysDefinition.DefaultModes.None, UiCategory.Clay_Solid, 6, typeof(ClayExtrude), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.X, Keys.None)]

    public sealed class ClayExtrude : ClayBaseCommand<ExtrudeViewModel>
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command.
        /// </summary>
        private static ClayExtrude _instance;
        /// <summary>
        /// Current extrude mode. SetGetOption starts it at LocalNormals on the first run only. It
        /// becomes Individual when the selection cannot be loaded otherwise, and the value carries
        /// over into later runs.
        /// </summary>
        private ExtrudeMode _mode;
        /// <summary>
        /// Plane gumball, used only for a single selection group when the mode is neither
        /// Individual nor LocalNormals.
        /// </summary>
        private PlaneGumball _gumballLocalNormals2Way;
        /// <summary>
        /// One-axis gumball, used in every other case. After BuildGumballs at most one of the two
        /// gumballs exists.
        /// </summary>
        private Gumball1D2way _gumballSimple2Way;
        /// <summary>
        /// Gates both gumball handlers. It is false while the first gumballs are built, so their
        /// direct handler calls change nothing.
        /// </summary>
        private bool _onEvent;
        /// <summary>
        /// Position in the mode option list. It is cast straight to ExtrudeMode, so the list order
        /// has to follow the enum values.
        /// </summary>
        private int _optionListIndex;
        /// <summary>
        /// Stays -1 when the mode list is not added, so no option index can match it in the Get
        /// loop.
        /// </summary>
        private int _modeIndex;
        private int _selectCurveIndex;
        private Point3d _gumballPosition;
        private LocalizeStringPair _optExtrudeMode;
        /// <summary>
        /// Set after falling back to Individual mode. PopulateCommandLine then leaves out the mode
        /// list. Reset to false at the start of each run.
        /// </summary>
        private bool _isInit;

        /// <summary>
        /// Recreated on every run in SetGetOption.
        /// </summary>
        private OptionToggle _optSelectCurve;
        /// <summary>
        /// This option and the two below are created once and keep their values across runs.
        /// </summary>
        private OptionDouble _optExtrudeDistanceUnit;
        private OptionDouble _optExtrudeTapered;
        private OptionInteger _optSegments;

        /// <summary>
        /// Grouped selection from ObjectSelection.CreateSelections. BuildGumballs reads only its
        /// first group.
        /// </summary>
        private List<ObjectSelection> _selection2;
        /// <summary>
        /// Requests a gumball rebuild on the next loop pass. Set when the curve toggle is used, or
        /// when the panel changes the mode or the curve state.
        /// </summary>
        private bool _selectCurveOption;

        public ClayExtrude()
        {
            _instance = this;
        }

        ///<summary>The only instance of the ClayExtrude command.</summary>
        public static ClayExtrude Instance => _instance;


        /// <summary>
        /// The command english name.
        /// </summary>
        public override string EnglishName => Localization.Common._ClayExtrude;

        /// <summary>
        /// The command name in the client language.
        /// </summary>
        public override string LocalName => Localization.Localize._ClayExtrude;

        public override bool MandatoryEdit => true;
        public override bool ShowPanel => true;


        /// <summary>
        /// The leading dash runs the command-line form of the command by its English name.
        /// </summary>
        public static void Hotkey()
        {
            App.RunScriptHelper.Run("-" + Localization.Common._ClayExtrude, true, "");
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        { return ImageResources.ICO_CLAYOO_EDITION_EXTRUDE; }

        public static string HotkeyTitle(Guid guid)
        { return Localization.Localize.cExtrude; }



        /// <summary>
        /// Rebuilds every option from scratch. The returned indices for the mode list and the curve
        /// toggle are stored because the Get loop compares OptionIndex against them.
        /// </summary>
        protected override void PopulateCommandLine()
        {

            _commandLine.ClearCommandOptions();

            _modeIndex = -1;
            if (!_isInit)
            {
                // The list shows _optionListIndex as its current entry, so it reflects the mode
                // from the last change.
                _modeIndex = _commandLine.AddOptionList(_optExtrudeMode, LocalizedEnumCache.GetLocalizedPairs(typeof(ExtrudeMode)), _optionListIndex);
            }

            


            //add less important options at the end
            var gdistIndex = _commandLine.AddOptionDouble(new LocalizeStringPair(Localization.Common.sHeight, ToCommandLineName(Localization.Localize.sHeight)), ref _optExtrudeDistanceUnit);
            var segmentsIndex = _commandLine.AddOptionInteger(new LocalizeStringPair(Localization.Common.sSegments, ToCommandLineName(Localization.Localize.sSegments)), ref _optSegments);
            var extrudeTaperedIndex = _commandLine.AddOptionDouble(new LocalizeStringPair(Localization.Common.sTapered, ToCommandLineName(Localization.Localize.sTapered)), ref _optExtrudeTapered);
            // The toggle is handled separately in the loop: selecting it calls SelectCurve and
            // does not push the option values.
            _selectCurveIndex = _commandLine.AddOptionToggle(new LocalizeStringPair(Localization.Common.sCurve, ToCommandLineName(Localization.Localize.sCurve)), ref _optSelectCurve);

        }

        /// <summary>
        /// The order of steps matters. The selection is validated before the options exist, the
        /// options before the model is seeded, and the model before the gumballs are built.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {

            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;


            // Leaving another mode clears the selection, so leftover picks are not read as faces.
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Face)
            {
                RhinoDoc.ActiveDoc.Objects.UnselectAll();
            }
            SelectionCallback.Instance.SelectionMode = SelectionMode.Face;



            //Get ClayObjectSelected and selection that are currently selected
            var currentObjectSelection = ObjectSelectionState.CreateSelectionStates(DocumentTools.GetSelectedObjects<ClayObjectBase>());

            // With nothing preselected the user picks faces. Cancelling the pick returns Cancel
            // rather than Failure.
            if (currentObjectSelection.Count == 0)
            {
                //select faces
                if (!DocumentTools.PickObjects(Localization.Localize.sSelect_faces, SelectionMode.Face,
                        out currentObjectSelection, 0, 0))
                {
                    Dispose();
                    return Result.Cancel;
                }
            }


            string extrudeCriteria;
            // A null result means the selection failed the criteria, and extrudeCriteria holds the
            // text printed to the user.
            _selection2 = ObjectSelection.CreateSelections(currentObjectSelection, out extrudeCriteria);


            //validate face selection to extrude
            if (_selection2 == null)
            {
                RhinoApp.WriteLine(extrudeCriteria);
                Dispose();
                return Result.Failure;

            }



            if (!CheckLoopSelection(currentObjectSelection))
            {
                Dispose();
                return Result.Failure;
            }


            InitCommandLine(Localization.Localize.cExtrude);

            // Must run before the option values are read below and before PopulateCommandLine.
            SetGetOption();



            _viewModel = new ExtrudeViewModel();





            if (mode == RunMode.Interactive)
            {
                //wpf panel
                ClayControlWpf.ShowHmi(new ExtrudeView(_viewModel), Localization.Localize.cExtrude, ImageResources.ICO_CLAYOO_EDITION_EXTRUDE);
            }
            // While FalseEvent is true, ExtrudeOnPropertyChanged ignores the model, so seeding
            // values does not write back into the options.
            _viewModel.FalseEvent = true;

            _viewModel.Divisions = _optSegments.CurrentValue;
            _viewModel.Tappered = _optExtrudeTapered.CurrentValue;


            _isInit = false;
            //test with local mode
            if (!_viewModel.LoadSelection(currentObjectSelection))
            {
                //try with different extrude mode, change individual mode for start and say it is not a minimal mode change
                _viewModel.Mode = ExtrudeMode.Individual;
                _viewModel.ExtrudeModes = false;
                
                _mode = ExtrudeMode.Individual;

                _isInit = true;
                if (!_viewModel.LoadSelection(currentObjectSelection))
                {
                    return BaseCancel(doc, currentObjectSelection);
                }
            }

            

            //Hide actual selection
            foreach (var chaz in currentObjectSelection.Keys)
            {
                // The source objects stay hidden for the whole loop and are shown again after it,
                // or in BaseCancel.
                doc.Objects.Hide(chaz, true);
            }


            // Called after the fallback so that _isInit decides whether the mode list appears.
            PopulateCommandLine();



            _viewModel.UpdateTaperLimits();

            // Subscribed only once the model is loaded, so the earlier assignments raise nothing
            // here.
            _viewModel.PropertyChanged += ExtrudeOnPropertyChanged;

            _onEvent = false;



            if (mode == RunMode.Interactive)
            {
                //build gumballs for interactive mode
                BuildGumballs(true, currentObjectSelection);
            }



            _onEvent = true;
            _viewModel.Mode = _mode;
            _viewModel.FalseEvent = false;
            // Distance is assigned last, after FalseEvent is cleared, so this assignment is not
            // suppressed.
            _viewModel.Distance = _optExtrudeDistanceUnit.CurrentValue;

            RhinoDoc.ActiveDoc.Objects.UnselectAll();


            var res = GetResult.NoResult;
            // Cancel and Nothing both end the loop. Only Nothing leads to the objects being
            // replaced.
            while (res != GetResult.Cancel && res != GetResult.Nothing)
            {
                res = _commandLine.Get();

                if (res == GetResult.Option)
                {
                    //custom option built as I want it
                    if (((GetBaseClass)_commandLine).OptionIndex() == _selectCurveIndex)
                    {
                        _viewModel.SelectCurve();

                        _selectCurveOption = true;

                    }

                    else
                    {
                        //Extrude mode
                        if (((GetBaseClass)_commandLine).OptionIndex() == _modeIndex)
                        {
                            // The chosen list entry becomes the mode by its integer value.
                            _optionListIndex = ((GetBaseClass)_commandLine).Option().CurrentListOptionIndex;
                            _mode = (ExtrudeMode)_optionListIndex;
                        }

                        // Computed before Mode is assigned below, so the comparison sees the old
                        // mode.
                        var isMode = _viewModel.Mode != _mode || _selectCurveOption;

                        // Options are pushed into the model with echo suppressed. Distance is set
                        // only after FalseEvent is cleared.
                        _viewModel.FalseEvent = true;

                        _viewModel.Tappered = _optExtrudeTapered.CurrentValue;
                        _viewModel.Divisions = _optSegments.CurrentValue;
                        _viewModel.Mode = _mode;

                        if (isMode)
                        {
                            BuildGumballs(true, currentObjectSelection);
                            _selectCurveOption = false;
                        }
                        _viewModel.FalseEvent = false;

                        _viewModel.Distance = _optExtrudeDistanceUnit.CurrentValue;

                        

                    }

                }
                else if (res == GetResult.CustomMessage)
                {
                    // The message was posted by ExtrudeOnPropertyChanged. ProcessCustomMessage
                    // supplies the next result, which can end the loop.
                    res = ProcessCustomMessage();

                    //update gumball position if curve selection has changed
                    if (_selectCurveOption)
                    {
                        // Gumballs exist only in interactive mode, so a scripted run just clears
                        // the flag.
                        if (mode == RunMode.Interactive)
                        {
                            BuildGumballs(true, currentObjectSelection);
                            _viewModel.Distance = _optExtrudeDistanceUnit.CurrentValue;
                        }

                        _selectCurveOption = false;

                    }


                }

                if (mode == RunMode.Interactive)
                {
                    // Runs on every pass, so the gumball follows whatever changed Distance or
                    // ForcedDirection.
                    UpdateGumballCurve();
                }

                doc.Views.Redraw();

            }


            //Show all hide objects
            foreach (var chaz in currentObjectSelection.Keys)
            {
                doc.Objects.Show(chaz, true);
            }


            if (mode == RunMode.Interactive)
            {
                //Kill gumball
                BuildGumballs(false, currentObjectSelection);
            }



            //find result status
            //new clay objects
            if (res == GetResult.Nothing && _viewModel.ClayObjects != null)
            {
                var i = 0;
                foreach (var item in currentObjectSelection)
                {
                    doc.Objects.Replace(new ObjRef(item.Key), _viewModel.ClayObjects[i]);
                    _viewModel.ClayObjects[i].SetSelectedIndices(_viewModel.FacesToSelect[i], true);
                    i++;
                }
            }


            Dispose();


            // Maps the final Get result to the command Result.
            return GetCommandResult(res);
        }



        /// <summary>
        /// Moves the existing gumball to match the model. Each handler is detached during the move
        /// so the move does not feed back into the model. Example: base (0,0,0), ForcedDirection
        /// (0,0,1), Distance 2 gives a plane origin of (0,0,2).
        /// </summary>
        private void UpdateGumballCurve()
        {
            if (_gumballLocalNormals2Way != null)
            {
                _gumballLocalNormals2Way.OnChange -= GumballNormals_OnChange;
                
                //update plan origin
                var newOrigin = new Point3d(_gumballPosition);

                if (_viewModel.Distance != 0)
                {
                    newOrigin.Transform(Transform.Translation(_viewModel.ForcedDirection * _viewModel.Distance));
                }

                var plane = new Plane(Plane.WorldXY) { Origin = newOrigin };
                var _ = _gumballLocalNormals2Way.SetPlane(plane);


                _gumballLocalNormals2Way.OnChange += GumballNormals_OnChange;

            }

            // The one-axis gumball only needs the distance, because its direction was fixed when
            // it was built.
            if (_gumballSimple2Way != null)
            {
                _gumballSimple2Way.OnChange -= GumballSimple_OnChange;


                _gumballSimple2Way.Distance = _viewModel.Distance;
                _gumballSimple2Way.OnChange += GumballSimple_OnChange;
            }
        }

        /// <summary>
        /// For each object, the selected faces are split into regions, and each primary region is
        /// split again. A region passes when the split has no error and its first secondary group
        /// is not empty. It also passes when every face of the object is selected, for example all
        /// 6 faces of a 6-face box. The first failing region prints the loop message and returns
        /// false.
        /// </summary>
        private bool CheckLoopSelection(Dictionary<Guid, ObjectSelectionState> selection)
        {
            foreach (var item in selection)
            {
                var clayObject = item.Value.ClayObjectSelected;

                foreach (var loop in ClayMeshing.RegionTopology.SplitIntoRegions(clayObject.PrimitiveClay, item.Value.DocumentSelection).PrimaryGroups)
                {
                    //check if solid faces are not selected partially
                    var selectedFace = ClayMeshing.RegionTopology.SplitIntoRegions(clayObject.PrimitiveClay, loop);

                    if (!selectedFace.HasError)
                    {
                        if (selectedFace.SecondaryGroups[0].Count != 0 ||
                            item.Value.DocumentSelection.Count == clayObject.PrimitiveClay.Faces.Length)
                        {
                            continue;
                        }
                    }
                    RhinoApp.WriteLine(string.Format(Localization.Localize.sSelection_must_be_loop));
                    return false;


                }
            }
            return true;
        }

        /// <summary>
        /// Always disposes the current gumballs first, so a call with init false only removes them.
        /// Because &amp;&amp; binds tighter than ||, no new gumball is made when init is false, or
        /// when a curve is selected outside LocalNormals mode, or when the selection is empty.
        /// </summary>
        private void BuildGumballs(bool init, Dictionary<Guid, ObjectSelectionState> selection)
        {
            //kill gumballs
            if (_gumballLocalNormals2Way != null)
            {
                _gumballLocalNormals2Way.OnChange -= GumballNormals_OnChange;
                _gumballLocalNormals2Way.Dispose();
                _gumballLocalNormals2Way = null;
            }
            if (_gumballSimple2Way != null)
            {
                _gumballSimple2Way.OnDragging -= GumballSimple_OnChange;
                _gumballSimple2Way.Dispose();
                _gumballSimple2Way = null;
            }

            //no need to create gumball
            if (!init || _viewModel.IsCurveSelected && _viewModel.Mode != ExtrudeMode.LocalNormals || !selection.Any()) return;

            // Only the first object in the dictionary places the gumball.
            var item = selection.ElementAt(0);
          
            var clayObject = item.Value.ClayObjectSelected;




            if (_selection2.Count == 1)
            {
                if (_selection2[0].HasSingleSelection())
                {
                    //Use Gumball LocalNormals
                    if (_mode != ExtrudeMode.Individual && _mode != ExtrudeMode.LocalNormals)
                    {
                        //Local normals in loop or fissure
                        var primitiveGumballNotLocalNormals = ClayMeshing.PointExtensions.GetSelectionNormal(clayObject.PrimitiveClay, _selection2[0].Selection[0], SelectionMode.Object);
                        _gumballPosition = ClayMeshing.PointExtensions.GetSelectionCentroid(clayObject.PrimitiveClay, _selection2[0].Selection[0], SelectionMode.Object);

                        var gumPosition = new Point3d(_gumballPosition);
                        // The gumball starts at the current height. Example: centroid (0,0,0),
                        // normal (0,0,1) and distance 1 place the plane at (0,0,1).
                        gumPosition.Transform(Transform.Translation(primitiveGumballNotLocalNormals * _optExtrudeDistanceUnit.CurrentValue));

                        var plane = new Plane(Plane.WorldXY) { Origin = gumPosition };
                        _gumballLocalNormals2Way = new PlaneGumball(plane);
                        _gumballLocalNormals2Way.SetNormal(primitiveGumballNotLocalNormals);

                        _gumballLocalNormals2Way.OnChange += GumballNormals_OnChange;

                        // FalseEvent is saved and restored around setting ForcedDirection. The
                        // direct handler call then derives Distance from the new plane, but only
                        // when _onEvent is true.
                        var cach = _viewModel.FalseEvent;
                        _viewModel.FalseEvent = true;                        
                        _viewModel.ForcedDirection = primitiveGumballNotLocalNormals;

                        GumballNormals_OnChange(this, null);
                        _viewModel.FalseEvent = cach;

                        return;
                    }

                }
            }



            //Use Gumball1D2way


            //Local normals in loop, fissure, point
            var firstIndex = _selection2[0].Selection[0][0];
            // Placed at the centroid of the first face of the first selection. Its axis is the
            // selection normal in LocalNormals mode, otherwise that face's own normal.
            _gumballPosition = ClayMeshing.PointExtensions.GetSelectionCentroid(clayObject.PrimitiveClay, new List<int> { firstIndex }, SelectionMode.Object);
            var gumballDirection = _mode == ExtrudeMode.LocalNormals ? ClayMeshing.PointExtensions.GetSelectionNormal(clayObject.PrimitiveClay, _selection2[0].Selection[0], SelectionMode.Object) : clayObject.PrimitiveClay.GetFaceNormal(firstIndex, clayObject.PrimitiveClay.NextVisitStamp(), false);

            _gumballSimple2Way = new Gumball1D2way(_gumballPosition, gumballDirection) {Distance = _optExtrudeDistanceUnit.CurrentValue, Enabled = true};
            _gumballSimple2Way.OnDragging += GumballSimple_OnChange;
            _gumballSimple2Way.OnChange += GumballSimple_OnChange;

            var falseEvent = _viewModel.FalseEvent;
            _viewModel.FalseEvent = true;
            // Unset clears any direction left over from a plane gumball.
            _viewModel.ForcedDirection = Vector3d.Unset;
            GumballSimple_OnChange(this, null);
            _viewModel.FalseEvent = falseEvent;

        }


        /// <summary>
        /// The distance is the length from the base point to the dragged plane origin, and the
        /// direction is that offset unitized. Example: base (0,0,0) and origin (0,3,4) give
        /// distance 5 and direction (0,0.6,0.8), so this path never yields a negative distance.
        /// </summary>
        private void GumballNormals_OnChange(object sender, EventArgs e)
        {
            if (!_onEvent)
            {
                return;
            }

            var direction = _gumballLocalNormals2Way.GetPlane().Origin - _gumballPosition;
            var distance = direction.Length;
            var _ = direction.Unitize();


            _viewModel.ForcedDirection = direction;
            _viewModel.Distance = distance;


        }

        /// <summary>
        /// Copies the one-axis gumball distance into the model. BuildGumballs subscribes it to both
        /// dragging and change events.
        /// </summary>
        private void GumballSimple_OnChange(object sender, EventArgs e)
        {
            if (!_onEvent)
            {
                return;
            }



            _viewModel.Distance = _gumballSimple2Way.Distance;


        }


        /// <summary>
        /// The guard on the distance option makes the segments, distance, taper, mode and list name
        /// defaults apply on the first run only.
        /// </summary>
        private void SetGetOption()
        {
            _optSelectCurve = new Rhino.Input.Custom.OptionToggle(false, new LocalizeStringPair(Localization.Common.sSelectCurve, ToCommandLineName(Localization.Localize.sSelect_a_Curve)), new LocalizeStringPair(Localization.Common.sDeleteCurve, ToCommandLineName(Localization.Localize.sDelete_Curve)));


            if (_optExtrudeDistanceUnit != null) return;


            // One segment to start with, and the lower limit is also 1.
            _optSegments = new Rhino.Input.Custom.OptionInteger(1, true, 1);
            _optExtrudeDistanceUnit = new Rhino.Input.Custom.OptionDouble(1);
            _optExtrudeTapered = new Rhino.Input.Custom.OptionDouble(0);

            _mode = ExtrudeMode.LocalNormals;
            _optionListIndex = 0;

            _optExtrudeMode = new LocalizeStringPair(Localization.Common.sExtrudeMode, ToCommandLineName(Localization.Localize.sExtrude_Mode));


        }


        /// <summary>
        /// Removes the gumballs, shows every object in the selection and disposes before returning
        /// Failure.
        /// </summary>
        private Result BaseCancel(RhinoDoc doc, Dictionary<Guid, ObjectSelectionState> selection)
        {

            //kill gumballs
            BuildGumballs(false, selection);

            foreach (var item in selection)
            {
                doc.Objects.Show(item.Key, true);
            }

            Dispose();
            return Result.Failure;
        }

        /// <summary>
        /// Skips the events raised while the command seeds the model. Otherwise it copies the model
        /// values into the options so the command line matches the panel. It flags a gumball
        /// rebuild when the mode or the curve state changed, and posts the property name. Rhino's
        /// Get then returns CustomMessage, which the loop handles.
        /// </summary>
        private void ExtrudeOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            var model = sender as ExtrudeViewModel;

            if (model == null || model.FalseEvent) return;



            _optSegments.CurrentValue = model.Divisions;
            _optExtrudeDistanceUnit.CurrentValue = model.Distance;
            _optExtrudeTapered.CurrentValue = model.Tappered;
            // True when the panel changed the curve state since the option was last set.
            var cach = _optSelectCurve.CurrentValue != model.IsCurveSelected;
            _optSelectCurve.CurrentValue = model.IsCurveSelected;

            _selectCurveOption = _mode != model.Mode || _selectCurveOption || cach;


            _mode = model.Mode;
            // Keeps the list index in step with the mode, so the next PopulateCommandLine shows
            // it.
            _optionListIndex = (int)_mode;

            GetBaseClass.PostCustomMessage(e.PropertyName);

        }
    }
}
