/*
 * Builds a clay mesh by sweeping picked profile curves along two picked rails, as an interactive
 * Rhino command that can also replay its history. RunCommand first calls GetCurvesFromScreen,
 * which creates the Sweep2ViewModel that holds the sweep model. It then sets up command-line
 * options, the WPF panel and on-curve gumballs, and loops on the command line until the user
 * cancels or presses Enter. Option values and view-model properties are copied both ways, and the
 * FalseEvent flag stops each copy from echoing back. On Enter the first clay object is added to
 * the document; if recording is on, AddHistory writes a record under integer keys that ReadHistory
 * reads back during ReplayHistory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;
using Gumballs;
using HotKeysDefinition;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Display;
using LocalizationGlobal;

namespace Clay4Rhino.Commands.Creation
{
    [Guid("feeabc18-465d-43e0-8f5e-bb102dcb1ea9")]
    [HotKeysDefinition.HotKeysDefinition(guid: "A33ACD33-CABB-46BF-AA90-96924A597C99",
        mode: DefaultModes.Standard6F,
        category: UiCategory.Creation,
        position: 5,
        commandType: typeof(ClayooSweep2),
        hotkeyMethod: "Hotkey",
        iconMethod: "HotkeyIcon",
        titleMethod: "HotkeyTitle",
        specialKey: Keys.None)]
    public sealed class ClayooSweep2 : ClayBaseCommand<Sweep2ViewModel>
    {
        /// <summary>
        /// Set by every constructor call, so Instance returns the most recently constructed command
        /// object.
        /// </summary>
        private static ClayooSweep2 _theInstance;
        /// <summary>
        /// Segment-count and flip options are created once by InitSliders and kept on the instance,
        /// so segment counts carry over to later runs of the same instance.
        /// </summary>
        private OptionInteger _dbDivCrvU;
        private OptionInteger _dbDivCrvV;
        private OptionToggle _flipRail1;
        private OptionToggle _flipRail2;
        /// <summary>
        /// On-curve gumballs exist only in interactive runs. DisplayCurveControlPoints creates
        /// them, and DestroyCurveControlPoints disposes them and sets the fields to null.
        /// </summary>
        private GumballOnCurve _ctrlRail1;
        private GumballOnCurve _ctrlRail2;
        private List<GumballOnCurve> _ctrlHorizontal;

        /// <summary>Initializes a new instance of the ClayooSweep2 class.</summary>
        public ClayooSweep2()
        {
            _theInstance = this;
        }

        /// <summary>The only instance of this command.</summary>
        public static ClayooSweep2 Instance { get { return _theInstance; } }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return Localization.Common._ClaySweep2; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClaySweep2; }
        }

        public override bool ShowPanel { get { return true; } }


        public static void Hotkey()
        {
            // Starts the command from a hotkey by running a script: a string-table entry followed
            // by the command's English name.
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClaySweep2, true, "");
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_CREATE_SWEEP_2_RAILS;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSweep2;
        }


        /// <summary>
        /// Populate the command line with slider options.
        /// </summary>
        protected override void PopulateCommandLine()
        {
            // Options are cleared first, so calling this again does not add duplicate entries.
            _commandLine.ClearCommandOptions();
            _commandLine.AddOptionInteger(Localization.Localize.sSegments, ref _dbDivCrvU);
            _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments_Along), ref _dbDivCrvV);
            // Only the first flip toggle appears on the command line; _flipRail2 is still copied
            // to the view model in SetSlidersAndToggles.
            _commandLine.AddOptionToggle(ToCommandLineName(Localization.Localize.sFlip_Rail), ref _flipRail1);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) == Result.Failure)
                return Result.Failure;

            // Clears any prior selection so the rail picks in GetCurvesFromScreen start from
            // nothing selected.
            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            //Get Curves from input info
            if (!GetCurvesFromScreen())
            {
                // If selection failed before a sweep model existed, there are no rails to restore.
                // Otherwise the rail objects' visibility is reset and the model's temporary
                // objects are released.
                if (_viewModel == null || _viewModel.SweepModel == null)
                {
                    Dispose();
                    return Result.Failure;
                }
                _viewModel.SweepModel.HideRailObjects(RhinoDoc.ActiveDoc);
                _viewModel.SweepModel.Dispose(RhinoDoc.ActiveDoc);
                _viewModel.SweepModel.ShowRailObject(RhinoDoc.ActiveDoc);
                Dispose();
                return Result.Failure;
            }
            //Create options-command
            InitCommandLine(Localization.Localize.cSweep2);
            // Must run before PopulateCommandLine, because that method passes these option fields
            // by ref and they must not be null.
            InitSliders();
            PopulateCommandLine();
            if (mode == RunMode.Interactive)
            {
                ClayControlWpf.ShowHmi(new Sweep2View(_viewModel), Localization.Localize.cSweep2, ImageResources.ICO_CLAYOO_CREATE_SWEEP_2_RAILS);
                DisplayCurveControlPoints();
            }
            // Pushes the option values into the view model before the PropertyChanged subscription
            // below, so this first push is not echoed back.
            SetSlidersAndToggles();
            _viewModel.PropertyChanged += UpdateSlidersAndToggles;
            // From here on, view-model changes made in the panel flow back to the options through
            // UpdateSlidersAndToggles.
            _viewModel.FalseEvent = false;
            _viewModel.Recompute();
            RhinoDoc.ActiveDoc.Views.Redraw();


            // A default GetResult is neither Cancel nor Nothing, so the loop body runs at least
            // once.
            GetResult res = new GetResult();

            //Main loop
            while (res != GetResult.Cancel && res != GetResult.Nothing)
            {
                res = _commandLine.Get();
                if (res == GetResult.Option)
                {
                    // An option was changed on the command line; its new value is copied into the
                    // view model and the loop waits again.
                    SetSlidersAndToggles();
                    continue;
                }
                if (res == GetResult.CustomMessage)
                {
                    // Messages come from UpdateSlidersAndToggles. The result can be Cancel or
                    // Nothing, which ends the loop.
                    res = ProcessCustomMessage();
                    RhinoDoc.ActiveDoc.Views.Redraw();
                    continue;
                }
            }

            //insert object to doc and history
            if (res == GetResult.Nothing)
            {
                // Enter (Nothing) commits the result. Only the first clay object is inserted, and
                // it must be a CustomMeshObject or the cast throws.
                if (_viewModel?.ClayObjects != null)
                {
                    RhinoDoc.ActiveDoc.Objects.AddRhinoObject((CustomMeshObject)_viewModel.ClayObjects[0]);

                    if (Rhino.ApplicationSettings.HistorySettings.RecordingEnabled)
                    {
                        AddHistory(_viewModel.SweepModel.RailObject, _viewModel.SweepModel.SecondRailObjRef, _viewModel.SweepModel.RailObjects, _viewModel.ClayObjects[0]);
                    }
                }
            }
            // Gumballs were only created in interactive mode, so they are only destroyed there.
            if (mode == RunMode.Interactive)
            {
                DestroyCurveControlPoints();
            }
            base.Dispose();
            return GetCommandResult(res);
        }


        //Preview Geometry
        private void DoObjectConduitCalculationsAndDrawing(object sender, DrawEventArgs e)
        {
            // Overlay preview of both rails and every profile picked so far. It is hooked to
            // DrawOverlay only while GetCurvesFromScreen is asking for profiles.
            if (_viewModel?.SweepModel != null)
            {
                e.Display.DrawCurve(_viewModel.SweepModel.CurveRails2, ClaySettings.ColorSelected);
                e.Display.DrawCurve(_viewModel.SweepModel.RailCurve, ClaySettings.ColorSelected);
                for (int i = 0; i < _viewModel.SweepModel.SectionCurves.Count; i++)
                {
                    e.Display.DrawCurve(_viewModel.SweepModel.SectionCurves[i], ClaySettings.ColorSelected);
                }
            }
        }

        /// <summary>
        /// Handle clean-up after completing or canceling the command.
        /// </summary>
        private void DestroyCurveControlPoints()
        {
            //Dispose controls
            if (_ctrlHorizontal != null)
            {
                // Gumballs are disposed before the references are dropped, so their event hooks
                // and drawing are released.
                foreach (var control in _ctrlHorizontal)
                {
                    control.Dispose();
                }
            }
            _ctrlHorizontal = null;
            if (_ctrlRail1 != null)
            {
                _ctrlRail1.Dispose();
            }
            _ctrlRail1 = null;
            if (_ctrlRail2 != null)
            {
                _ctrlRail2.Dispose();
            }
            _ctrlRail2 = null;

            // After the controls are gone, the rail objects' visibility is restored and the
            // model's temporary document objects are released.
            _viewModel.SweepModel.ShowRailObject(RhinoDoc.ActiveDoc);
            _viewModel.SweepModel.HideRailObjects(RhinoDoc.ActiveDoc);
            _viewModel.SweepModel.Dispose(RhinoDoc.ActiveDoc);

        }

        private void DisplayCurveControlPoints()
        {
            // The reference point is the average of all profile start points. For example, starts
            // at (0,0,0) and (2,4,0) give (1,2,0).
            Point3d origin = new Point3d(0, 0, 0);
            foreach (var rail in _viewModel.SweepModel.SectionCurves)
                origin += rail.PointAtStart;
            origin /= _viewModel.SweepModel.SectionCurves.Count;

            double rParam;
            _ctrlHorizontal = new List<GumballOnCurve>();
            foreach (var curveProfile in _viewModel.SweepModel.SectionCurves)
            {
                // For each profile, the seam is moved to the point closest to that average, which
                // brings the profiles' start points toward a common side before the sweep.
                if (curveProfile.ClosestPoint(origin, out rParam))
                {
                    bool flipped = curveProfile.ChangeClosedCurveSeam(rParam);
                }
                // The gumball sits at the domain start, which is the seam after the change above.
                GumballOnCurve ctrlHorizontal = new GumballOnCurve(curveProfile, curveProfile.Domain.Min);
                ctrlHorizontal.ShowDirection = true;
                ctrlHorizontal.ColorCurve = ClaySettings.ColorSelected;
                ctrlHorizontal.DrawCurve = true;
                // Profile gumballs can be dragged only when the model rotates profiles; dragging
                // one moves that profile's seam through SeamFromPointCurve.
                if (_viewModel.SweepModel.RotateProfile)
                {
                    ctrlHorizontal.OnChange += SeamFromPointCurve;
                    ctrlHorizontal.Dragged += SeamFromPointCurve;
                }
                else
                {
                    ctrlHorizontal.Draggable = false;
                }
                // A rebuilt curve triggers Redraw, which reassigns FlipRail2 to its own value.
                ctrlHorizontal.CurveRebuilt += Redraw;
                ctrlHorizontal.Enabled = true;
                _ctrlHorizontal.Add(ctrlHorizontal);
            }

            // _ctrlRail1 follows CurveRails2 and _ctrlRail2 follows RailCurve. Neither can be
            // dragged; both only show the rail and its direction.
            _ctrlRail1 = new GumballOnCurve(_viewModel.SweepModel.CurveRails2, _viewModel.SweepModel.CurveRails2.Domain.Min);
            _ctrlRail1.ShowDirection = true;
            _ctrlRail1.ColorCurve = ClaySettings.ColorSelected;
            _ctrlRail1.DrawCurve = true;
            _ctrlRail1.Draggable = false;
            _ctrlRail1.CurveRebuilt += Redraw;
            _ctrlRail1.Enabled = true;

            _ctrlRail2 = new GumballOnCurve(_viewModel.SweepModel.RailCurve, _viewModel.SweepModel.RailCurve.Domain.Min);
            _ctrlRail2.ShowDirection = true;
            _ctrlRail2.ColorCurve = ClaySettings.ColorSelected;
            _ctrlRail2.DrawCurve = true;
            _ctrlRail2.Draggable = false;
            _ctrlRail2.CurveRebuilt += Redraw;
            _ctrlRail2.Enabled = true;

        }

        /// <summary>
        /// Returns true only if both rails were picked, profile picking ended with Enter, and the
        /// model passes IsValidSweeper. On every exit after the rails are picked, the overlay hook
        /// is removed again.
        /// </summary>
        private bool GetCurvesFromScreen()
        {
            ObjRef orA, orB;
            // Get rail #1 and rail #2
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            var result = RhinoGet.GetOneObject(Localization.Localize.sPick_the_1rst_rail, false, ObjectType.Curve, out orA);
            if (result != Result.Success)
                return false;

            doc.Objects.UnselectAll();
            result = RhinoGet.GetOneObject(Localization.Localize.sPick_the_2nd_rail, false, ObjectType.Curve, out orB);
            if (result != Result.Success)
                return false;

            // The view model is created only after both rails are picked, so any earlier failure
            // leaves _viewModel as it was.
            _viewModel = new Sweep2ViewModel(orA, orB);
            _viewModel.SweepModel.HideRailObject(doc);
            _viewModel.SweepModel.UpdateTempObject(doc);
            // Shows the rails and the profiles collected so far while the user keeps picking.
            DisplayPipeline.DrawOverlay += DoObjectConduitCalculationsAndDrawing;

            // build curve
            bool again = false;
            while (!again)
            {
                doc.Objects.UnselectAll();
                ObjRef orProfile;

                // select profiles
                if (_viewModel.SweepModel.SectionCurves.Count >= 1)
                    result = RhinoGet.GetOneObject(Localization.Localize.sPick_next_profile_or_enter, true, ObjectType.Curve, out orProfile);
                else
                {
                    // The first profile is handed to AddRailObject with a null document; doc is
                    // reset to the active document at the end of every pass.
                    result = RhinoGet.GetOneObject(Localization.Localize.sPick_a_profile, true, ObjectType.Curve, out orProfile);
                    doc = null;
                }

                // Cancel or any failure other than an empty pick ends selection. Rail visibility
                // and temporary objects are restored first.
                if (result != Result.Success && result != Result.Nothing)
                {
                    _viewModel.SweepModel.HideRailObjects(RhinoDoc.ActiveDoc);
                    _viewModel.SweepModel.Dispose(RhinoDoc.ActiveDoc);
                    DisplayPipeline.DrawOverlay -= DoObjectConduitCalculationsAndDrawing;
                    return false;
                }

                // An empty pick (Enter, which gives Nothing) leaves orProfile null and ends profile
                // selection. Any other result adds the curve.
                if (orProfile == null)
                    again = true;
                else
                    //Add profile from screen
                    _viewModel.SweepModel.AddRailObject(orProfile, doc);

                // Restores doc after the null set for the first profile.
                doc = RhinoDoc.ActiveDoc;
            }

            // Validity of the collected rails and profiles alone decides whether the command
            // continues.
            if (_viewModel.SweepModel.IsValidSweeper())
            {
                _viewModel.SweepModel.ShowRailObjects(RhinoDoc.ActiveDoc);
                DisplayPipeline.DrawOverlay -= DoObjectConduitCalculationsAndDrawing;
                return true;
            }
            RhinoApp.WriteLine(Localization.Localize.sInvalid_curves_selected);
            DisplayPipeline.DrawOverlay -= DoObjectConduitCalculationsAndDrawing;
            return false;
        }
        private void SeamFromPointCurve(object sender, System.EventArgs e)
        {
            // Gumballs were added in the same order as SectionCurves, so the gumball's index in
            // _ctrlHorizontal is also its profile's index.
            if (sender is GumballOnCurve)
            {
                int j = _ctrlHorizontal.FindIndex(c => c == sender);
                if (j >= 0)
                {
                    // Moves the profile's seam to the parameter where the gumball now sits.
                    bool flipped = _viewModel.SweepModel.SectionCurves[j].ChangeClosedCurveSeam(_ctrlHorizontal[j].CurveParameter);
                    // Assigns FlipRail2 its current value, so the property's value is unchanged
                    // and only its setter's side effects apply.
                    _viewModel.FlipRail2 = _viewModel.FlipRail2;
                }
            }
        }

        private void Redraw(object sender, System.EventArgs e)
        {
            // Same self-assignment as in SeamFromPointCurve, used here after a gumball reports a
            // rebuilt curve.
            _viewModel.FlipRail2 = _viewModel.FlipRail2;
        }
        private void InitSliders()
        {
            // On the first run the options are created. Later runs only reset both flips to their
            // initial values, so segment counts keep the last values used.
            if (_dbDivCrvU == null)
            {
                if (_viewModel?.SweepModel != null)
                {
                    // Both counts start from the model's point counts and are limited below at 1.
                    _dbDivCrvU = new OptionInteger(_viewModel.SweepModel.InitialPointCount, true, 1);
                    _dbDivCrvV = new OptionInteger(_viewModel.SweepModel.MaxPointCount, true, 1);
                    _flipRail1 = new OptionToggle(_viewModel.FlipRail1, Localization.Localize.sNo, Localization.Localize.sYes);
                    _flipRail2 = new OptionToggle(_viewModel.FlipRail2, Localization.Localize.sNo, Localization.Localize.sYes);
                }
                else
                {
                    // Defaults of 5 segments and no flip apply when no sweep model exists yet.
                    _dbDivCrvU = new OptionInteger(5, true, 1);
                    _dbDivCrvV = new OptionInteger(5, true, 1);
                    _flipRail1 = new OptionToggle(false, Localization.Localize.sNo, Localization.Localize.sYes);
                    _flipRail2 = new OptionToggle(false, Localization.Localize.sNo, Localization.Localize.sYes);
                }

            }
            else
            {
                _flipRail1.CurrentValue = _flipRail1.InitialValue;
                _flipRail2.CurrentValue = _flipRail2.InitialValue;
            }
        }
        private void SetSlidersAndToggles()
        {
            // FalseEvent is saved and set to true, so the DivX, DivY and FlipRail1 writes are not
            // echoed back by UpdateSlidersAndToggles.
            bool falseEventFirst = _viewModel.FalseEvent;
            _viewModel.FalseEvent = true;
            _viewModel.DivX = _dbDivCrvU.CurrentValue;
            _viewModel.DivY = _dbDivCrvV.CurrentValue;
            _viewModel.FlipRail1 = _flipRail1.CurrentValue;
            _viewModel.FalseEvent = falseEventFirst;
            // The saved flag is restored before this write, so a notification raised for FlipRail2
            // is handled as usual.
            _viewModel.FlipRail2 = _flipRail2.CurrentValue;
        }

        private void UpdateSlidersAndToggles(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_viewModel == null) return;
            // Ignores changes made while SetSlidersAndToggles is pushing values.
            if (_viewModel.FalseEvent) return;
            _dbDivCrvU.CurrentValue = _viewModel.DivX;
            _dbDivCrvV.CurrentValue = _viewModel.DivY;
            _flipRail1.CurrentValue = _viewModel.FlipRail1;
            _flipRail2.CurrentValue = _viewModel.FlipRail2;
            // The property name is posted so the main loop's Get returns CustomMessage and
            // ProcessCustomMessage can act on it.
            GetBaseClass.PostCustomMessage(e.PropertyName);
        }


        //HISTORY
        protected override bool ReplayHistory(ReplayHistoryData replay)
        {
            // Only records written with version 6 (the version AddHistory uses) are replayed.
            if (6 != replay.HistoryVersion) return false;

            DoubleRailSweep sweep;
            ClayObjectBase geo;
            if (!ReadHistory(replay, out geo, out sweep))
                return false;

            // Recomputes the sweep from the rail and profile references read from history.
            ComputeResult computed = ReplayStateFactory.Compute(sweep);

            if (computed.HasError)
            {
                // On error, a message is printed and the replay stops without changing the object.
                RhinoApp.WriteLine(Localization.Localize._ClaySweep2 + StringTable.GetString(6464) + Localization.Localize.sRecord_History_Error + StringTable.GetString(13190) + computed.ErrorMessage);
                return false;
            }

            // A new clay object is built from the first computed clay, using the current
            // visualization and smooth level.
            ClayObjectBase ground = ClayMeshBuilder.CreateClayObject(computed.Clays[0], SelectionCallback.Instance.DominantVisualization, ClaySettings.SmoothLevel, null);
            // The old object's ClayGuid goes to its replacement, which keeps the link to the
            // hidden history point.
            geo.IsIdAssigned = false;
            bool replaced = RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(geo.Id), ground);
            ground.ClayGuid = geo.ClayGuid;
            ground.IsIdAssigned = true;
            // Moves the history result point to the start of CurveRails2.
            bool repoint = replay.Results[0].UpdateToPoint(sweep.CurveRails2.PointAtStart, null);
            return true;
        }
        private bool ReadHistory(ReplayHistoryData replayData, out ClayObjectBase geo, out DoubleRailSweep sweep)
        {
            sweep = null;
            // Key 13 holds the profile count; if it is missing, count stays 0 and no profiles are
            // read.
            replayData.TryGetInt(13, out int count);
            replayData.TryGetGuid(9, out Guid idRecord);
            // Key 9 holds the id of the clay object. Replay stops if it is gone or is not a
            // ClayObjectBase.
            geo = RhinoDoc.ActiveDoc.Objects.Find(idRecord) as ClayObjectBase;
            if (geo == null)
                return false;

            // Rails are stored under keys 0 and 1, and profiles under 100 onward, matching
            // WriteHistory.
            sweep = new DoubleRailSweep(replayData.GetRhinoObjRef(0), replayData.GetRhinoObjRef(1));
            for (int i = 100; i < 100 + count; i++)
            {
                ObjRef orprof = replayData.GetRhinoObjRef(i);
                sweep.AddRailObject(orprof, null);

            }

            // Keys 2 and 3 restore the two point counts straight into the new sweep's fields.
            replayData.TryGetInt(2, out sweep.InitialPointCount);
            replayData.TryGetInt(3, out sweep.MaxPointCount);
            return true;
        }

        private void AddHistory(ObjRef orRail1, ObjRef orRail2, ObjRef[] objRefsProfiles, ClayObjectBase clayGeo)
        {
            // The version 6 set here must match the check in ReplayHistory.
            HistoryRecord history = new HistoryRecord(this, 6);
            WriteHistory(history, orRail1, orRail2, objRefsProfiles, _viewModel.SweepModel);

            history.SetGuid(9, clayGeo.Id);

            // History is attached to a hidden point at the first profile's start. The point's id
            // is stored as the clay object's ClayGuid so replay can keep the pair linked.
            Guid idPoint = RhinoDoc.ActiveDoc.Objects.AddPoint(objRefsProfiles[0].Curve().PointAtStart, null, history, false);
            ((ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(clayGeo.Id)).ClayGuid = idPoint;
            ((ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(clayGeo.Id)).IsIdAssigned = true;
            RhinoDoc.ActiveDoc.Objects.Hide(idPoint, true);

        }

        private void WriteHistory(HistoryRecord history, ObjRef orRail1, ObjRef orRail2, ObjRef[] objRefsProfiles, DoubleRailSweep sweep)
        {
            // The count stored here comes from SectionCurves and is the loop bound ReadHistory
            // uses for the profile keys.
            history.SetInt(13, sweep.SectionCurves.Count);

            history.SetInt(2, sweep.InitialPointCount);
            history.SetInt(3, sweep.MaxPointCount);

            history.SetObjRef(0, orRail1);
            history.SetObjRef(1, orRail2);

            // Profiles go under consecutive keys; for example, three profiles use 100, 101 and
            // 102, and ReadHistory reads from 100 up to 100 plus count.
            int j = 100;
            for (int i = 0; i < objRefsProfiles.Length; i++)
            {
                history.SetObjRef(j, objRefsProfiles[i]);
                j++;
            }
        }
    }
}
