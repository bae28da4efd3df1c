/*
 * Creates a clay mesh by sweeping one or more profile curves along a single rail, with interactive
 * editing and history replay. PreProcessCommand collects the rail and profiles into a
 * Sweep1ViewModel. RunCommand then builds the command-line options and, in interactive mode, shows
 * the WPF panel and gumballs. It loops on the command line until the user confirms or cancels.
 * Option and panel values are mirrored both ways, and the view model's FalseEvent flag stops
 * changes from echoing back. On confirmation the first clay object is added and, if recording is
 * on, a hidden point carries a history record that ReplayHistory later reads back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI;
using Clay4Rhino.UI.RhinoPanels;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Clay4Rhino.Commands.Creation
{
    [System.Runtime.InteropServices.Guid("3f5143a5-ed8c-4708-9b86-4d395eb01aa3")]
    [HotKeysDefinition.HotKeysDefinition("E89E0BCC-3FCE-4511-AF70-4D6D3B90EDE0", DefaultModes.None, UiCategory.Create, 4,
                       typeof(ClayooSweep1), nameof(Hotkey), nameof(HotkeyIcon), nameof(HotkeyTitle),
                       System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
    public sealed class ClayooSweep1 : ClayBaseCommand<Sweep1ViewModel>
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command
        /// object.
        /// </summary>
        private static ClayooSweep1 _instance;
        /// <summary>
        /// These option objects live in the command instance across runs. InitCommandLineOptions
        /// creates them once, and PopulateCommandLine registers them by ref on every run.
        /// </summary>
        private OptionInteger _sweep1OptionSegValue1;
        private OptionInteger _sweep1OptionSegValue2;
        private OptionToggle _sweep1OptionFlipRail;
        /// <summary>
        /// Exist only during an interactive run; ResetObjectList disposes them and sets the fields
        /// back to null.
        /// </summary>
        private GumballOnCurve _ucRail;
        private List<GumballOnCurve> _ucProfiles;

        public ClayooSweep1() => _instance = this;

        public static ClayooSweep1 Instance => _instance;

        public override string EnglishName => Localization.Common._ClaySweep1;
        public override string LocalName => Localization.Localize._ClaySweep1;

        public override bool ShowPanel => true;

        /// <summary>
        /// Runs the command through the script helper, prefixing the localized command name with a
        /// string-table entry.
        /// </summary>
        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + Localization.Common._ClaySweep1, true, "");
        }
        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_CREATE_SWEEP_1_RAIL;
        }
        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSweep1;
        }

        protected override void PopulateCommandLine()
        {
            // Clears options from an earlier population so re-registering does not duplicate them.
            _commandLine.ClearCommandOptions();
            // Both segment options have a lower limit of 1; PassOptionsToViewModel maps the first
            // to DivX and the second to DivY.
            _commandLine.AddOptionInteger(Localization.Localize.sSegments, ref _sweep1OptionSegValue1);
            _commandLine.AddOptionInteger(ToCommandLineName(Localization.Localize.sSegments_Along), ref _sweep1OptionSegValue2);
            _commandLine.AddOptionToggle(ToCommandLineName(Localization.Localize.sFlip_Rail), ref _sweep1OptionFlipRail);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) == Result.Failure) return Result.Failure;

            // If picking is cancelled or the curves are rejected, the model's show/hide calls run
            // before disposing, but only when a view model was created.
            if (!PreProcessCommand())
            {
                if (_viewModel != null)
                {
                    _viewModel.SweepModel.ShowRailObject(RhinoDoc.ActiveDoc);
                    _viewModel.SweepModel.HideRailObjects(RhinoDoc.ActiveDoc);
                }

                base.Dispose();
                return Result.Failure;
            }

            InitCommandLine(Localization.Localize.cSweep1);

            // Must run before PopulateCommandLine, which passes these fields by ref and needs them
            // non-null; on the first run they are seeded from the picked model.
            InitCommandLineOptions();

            PopulateCommandLine();

            // The panel and gumballs appear only in interactive mode; scripted runs work through
            // the options alone.
            if (mode == RunMode.Interactive)
            {
                ClayControlWpf.ShowHmi(new Sweep1View(_viewModel), Localization.Localize.cSweep1, ImageResources.ICO_CLAYOO_CREATE_SWEEP_1_RAIL);
                CreateupCurveClosestPoint();
            }

            // Runs before the PropertyChanged subscription below, so this first sync posts no
            // custom message.
            PassOptionsToViewModel();

            // From here on, panel edits are copied back to the options and posted as custom
            // messages that wake the Get loop below.
            _viewModel.PropertyChanged += WpfPropertyChanged;

            _viewModel.FalseEvent = false;
            _viewModel.FlipRail = _sweep1OptionFlipRail.CurrentValue;

            RhinoDoc.ActiveDoc.Views.Redraw();

            GetResult res = GetResult.NoResult;

            // Option results push new option values into the view model. CustomMessage is handled
            // by ProcessCustomMessage, whose returned result can end the loop. Cancel aborts and
            // Nothing (Enter) commits.
            while (res != GetResult.Cancel && res != GetResult.Nothing)
            {
                res = _commandLine.Get();

                if (res == GetResult.Option)
                {
                    PassOptionsToViewModel();
                }
                else if (res == GetResult.CustomMessage)
                {
                    res = ProcessCustomMessage();
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
            }

            // Only Nothing commits: the first clay object is cast to CustomMeshObject and added,
            // and history is written only while Rhino's history recording is enabled.
            if (res == GetResult.Nothing)
            {
                if (_viewModel?.ClayObjects != null)
                {
                    RhinoDoc.ActiveDoc.Objects.AddRhinoObject((CustomMeshObject)_viewModel.ClayObjects[0]);
                    
                    if (Rhino.ApplicationSettings.HistorySettings.RecordingEnabled)
                    {
                        AddHistory(_viewModel.SweepModel.RailObject, _viewModel.SweepModel.RailObjects, _viewModel.ClayObjects[0]);
                    }
                }
            }

            // The gumballs were created only in interactive mode, so they are torn down only then.
            if (mode == RunMode.Interactive)
            {
                ResetObjectList();
            }

            base.Dispose();
            return GetCommandResult(res);
        }

        /// <summary>
        /// Subscribed only while PreProcessCommand is picking curves, so the rail and each chosen
        /// profile stay drawn in the selection colour while their source objects are hidden.
        /// </summary>
        private void OnDrawOverlay(object sender, DrawEventArgs e)
        {
            if (_viewModel?.SweepModel != null)
            {
                e.Display.DrawCurve(_viewModel.SweepModel.RailCurve, ClaySettings.ColorSelected);

                foreach (Curve prof in _viewModel.SweepModel.SectionCurves)
                {
                    e.Display.DrawCurve(prof, ClaySettings.ColorSelected);
                }
            }
        }

        /// <summary>
        /// Disposes every profile gumball and the rail gumball and clears the fields so the next
        /// run starts fresh, then calls the model's ShowRailObject and HideRailObjects.
        /// </summary>
        private void ResetObjectList()
        {
            if (_ucProfiles != null)
            {
                foreach (GumballOnCurve ucProf in _ucProfiles)
                {
                    ucProf.Dispose();
                }
            }
            _ucProfiles = null;
            _ucRail?.Dispose();
            _ucRail = null;

            _viewModel.SweepModel.ShowRailObject(RhinoDoc.ActiveDoc);
            _viewModel.SweepModel.HideRailObjects(RhinoDoc.ActiveDoc);
        }

        private void CreateupCurveClosestPoint()
        {
            // Each profile's start point is summed here, then divided by the profile count to get
            // their average.
            Point3d avgProfilePointsLocation = new Point3d(0, 0, 0);
            foreach (Curve prof in _viewModel.SweepModel.SectionCurves)
            {
                avgProfilePointsLocation += prof.PointAtStart;
            }

            // Example: profiles starting at (0,0,0) and (2,4,0) sum to (2,4,0), giving an average
            // of (1,2,0).
            avgProfilePointsLocation /= _viewModel.SweepModel.SectionCurves.Count;

            _ucProfiles = new List<GumballOnCurve>();

            foreach (Curve prof in _viewModel.SweepModel.SectionCurves)
            {
                // Moves each profile's seam to its closest point to that average, so the profiles'
                // start points line up near one another.
                if (prof.ClosestPoint(avgProfilePointsLocation, out double param))
                {
                    prof.ChangeClosedCurveSeam(param);
                }

                // The gumball starts at the domain minimum, which is the seam just set.
                GumballOnCurve ucProf = new GumballOnCurve(prof, prof.Domain.Min)
                {
                    ShowDirection = true,
                    ColorCurve    = ClaySettings.ColorSelected,
                    DrawCurve     = true
                };
                // Profiles can be dragged only when RotateProfile is on; a drag or change then
                // moves that profile's seam through CurveChanged.
                if (!_viewModel.SweepModel.RotateProfile)
                {
                    ucProf.Draggable = false;
                }
                else
                {
                    ucProf.OnChange += CurveChanged;
                    ucProf.Dragged  += CurveChanged;
                }
                // A rebuild of any profile, or of the rail, re-applies FlipRail through
                // ProfDragActionCompleted.
                ucProf.CurveRebuilt += ProfDragActionCompleted;
                ucProf.Enabled = true;
                _ucProfiles.Add(ucProf);
            }

            // The rail gumball is never draggable; it only shows the rail's direction.
            _ucRail = new GumballOnCurve(_viewModel.SweepModel.RailCurve, _viewModel.SweepModel.RailCurve.Domain.Min)
            {
                ShowDirection = true,
                ColorCurve    = ClaySettings.ColorSelected,
                DrawCurve     = true,
                Draggable     = false
            };
            _ucRail.CurveRebuilt += ProfDragActionCompleted;
            _ucRail.Enabled = true;
        }

        /// <summary>
        /// Returns true only when picking ends with Enter and NormalizeSeams accepts the curves.
        /// Every exit path unhooks the overlay handler.
        /// </summary>
        private bool PreProcessCommand()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            if (RhinoGet.GetOneObject(Localization.Localize.sPick_the_rail, false, ObjectType.Curve, out ObjRef rail) != Result.Success)
            {
                return false;
            }

            _viewModel = new Sweep1ViewModel(rail);


            // The rail object is hidden while OnDrawOverlay draws its curve instead.
            _viewModel.SweepModel.HideRailObject(doc);
            DisplayPipeline.DrawOverlay += OnDrawOverlay;

            bool endInput = false;
            while (!endInput)
            {
                // Clears the selection on every pass so the previous pick is not carried into the
                // next prompt.
                doc.Objects.UnselectAll();

                ObjRef objRef;
                Result objGet;
                if (_viewModel.SweepModel.SectionCurves.Count >= 1)
                {
                    // acceptNothing is true here, so Enter returns Nothing with a null objRef, and
                    // the loop ends. Escape returns Cancel and aborts.
                    objGet = RhinoGet.GetOneObject(Localization.Localize.sPick_next_profile_or_enter, true, ObjectType.Curve, out objRef);
                }
                else
                {
                    objGet = RhinoGet.GetOneObject(Localization.Localize.sPick_a_profile, true, ObjectType.Curve, out objRef);
                    // For the first profile, AddRailObject receives a null document; after each
                    // pass doc is reset to the active document.
                    doc = null;
                }

                // Anything other than a pick or Enter, such as Escape, aborts after calling
                // HideRailObjects.
                if (objGet != Result.Success && objGet != Result.Nothing)
                {
                    _viewModel.SweepModel.HideRailObjects(RhinoDoc.ActiveDoc);
                    DisplayPipeline.DrawOverlay -= OnDrawOverlay;
                    return false;
                }

                // Enter leaves objRef null and ends picking; each picked curve is appended to the
                // model's profiles.
                if (objRef == null)
                {
                    endInput = true;
                }
                else
                {
                    _viewModel.SweepModel.AddRailObject(objRef, doc);
                }

                doc = RhinoDoc.ActiveDoc;
            }

            // NormalizeSeams decides whether the picked curves are usable; if not, an error line
            // is printed and the command fails.
            if (_viewModel.SweepModel.NormalizeSeams())
            {
                _viewModel.SweepModel.ShowRailObjects(RhinoDoc.ActiveDoc);
                DisplayPipeline.DrawOverlay -= OnDrawOverlay;

                return true;
            }

            RhinoApp.WriteLine(Localization.Localize.sInvalid_curves_selected);
            DisplayPipeline.DrawOverlay -= OnDrawOverlay;

            return false;
        }

        /// <summary>
        /// Finds the sending gumball by reference. Its index matches SectionCurves because
        /// CreateupCurveClosestPoint built both lists in the same order. That profile's seam is
        /// then moved to the gumball's current parameter.
        /// </summary>
        private void CurveChanged(object sender, EventArgs e)
        {
            if (sender is GumballOnCurve)
            {
                int i = _ucProfiles.FindIndex(c => (object)c == sender);
                if (i >= 0)
                {
                    bool isSeamChanged = _viewModel.SweepModel.SectionCurves[i]
                                                   .ChangeClosedCurveSeam(_ucProfiles[i].CurveParameter);
                    // Assigning FlipRail its own value re-runs the property setter without
                    // changing the value.
                    _viewModel.FlipRail = _viewModel.FlipRail;
                }
            }
        }

        private void ProfDragActionCompleted(object sender, EventArgs e)
        {
            _viewModel.FlipRail = _viewModel.FlipRail;
        }

        /// <summary>
        /// On the first run, segment counts come from the model, defaulting to 5, with a lower
        /// limit of 1. On later runs the segment counts are kept and only the flip toggle is reset
        /// to its initial value.
        /// </summary>
        private void InitCommandLineOptions()
        {
            if (_sweep1OptionSegValue1 == null)
            {
                _sweep1OptionSegValue1 = new OptionInteger(_viewModel?.SweepModel?.InitialPointCount ?? 5, true, 1);
                _sweep1OptionSegValue2 = new OptionInteger(_viewModel?.SweepModel?.MaxPointCount ?? 5, true, 1);
                _sweep1OptionFlipRail  = new OptionToggle(_viewModel?.SweepModel != null && _viewModel.FlipRail, Localization.Localize.sNo, Localization.Localize.sYes);
            }
            else
            {
                _sweep1OptionFlipRail.CurrentValue = _sweep1OptionFlipRail.InitialValue;
            }
        }
        private void PassOptionsToViewModel()
        {
            // FalseEvent is raised while DivX and DivY change so WpfPropertyChanged ignores their
            // notifications. The prior value is restored rather than cleared.
            bool falseEventValue = _viewModel.FalseEvent;
            _viewModel.FalseEvent = true;

            _viewModel.DivX = _sweep1OptionSegValue1.CurrentValue;
            _viewModel.DivY = _sweep1OptionSegValue2.CurrentValue;

            _viewModel.FalseEvent = falseEventValue;
            // Set after FalseEvent is restored, so any notification it raises is not suppressed.
            _viewModel.FlipRail   = _sweep1OptionFlipRail.CurrentValue;
        }
        /// <summary>
        /// Copies panel values into the command-line options, then posts the property name so the
        /// Get loop in RunCommand returns CustomMessage.
        /// </summary>
        private void WpfPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(_viewModel == null || _viewModel.FalseEvent) 
                return;

            _sweep1OptionSegValue1.CurrentValue = _viewModel.DivX;
            _sweep1OptionSegValue2.CurrentValue = _viewModel.DivY;
            _sweep1OptionFlipRail.CurrentValue = _viewModel.FlipRail;

            GetBaseClass.PostCustomMessage(e.PropertyName);
        }

        protected override bool ReplayHistory(ReplayHistoryData replay)
        {
            // Version 5 must match the one AddHistory writes; other versions are refused.
            if (replay.HistoryVersion != 5) return false;

            // Check ClayObject Guid
            if (!ReplayHistoryData2ClayObject(replay, out ClayObjectBase clayObject, out SweepModel sweepModel)) return false;

            // Rebuilds the sweep from the stored curves and counts; on error it prints the message
            // and refuses the replay.
            ComputeResult result = ReplayStateFactory.Compute(sweepModel);
            if (result.HasError)
            {
                RhinoApp.WriteLine(Localization.Localize._ClaySweep1 + ": " + Localization.Localize.sRecord_History_Error + ": " + result.ErrorMessage);
                return false;
            }
            ClayObjectBase newClayObject = ClayMeshBuilder.CreateClayObject(result.Clays[0], SelectionCallback.Instance.DominantVisualization,
                                                                            ClaySettings.SmoothLevel, null);
            // IsIdAssigned is cleared while the old object is replaced, then set again once the
            // old ClayGuid is copied to the new object.
            clayObject.IsIdAssigned = false;
            bool ret = Rhino.RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(clayObject.Id), newClayObject);
            newClayObject.ClayGuid     = clayObject.ClayGuid;
            newClayObject.IsIdAssigned = true;

            // Result 0 is the hidden point that AddHistory attached the record to; it is moved to
            // the rail's start.
            ret = replay.Results[0].UpdateToPoint(sweepModel.RailCurve.PointAtStart, null);

            return true;
        }

        /// <summary>
        /// Reads the keys written by Sweep1ViewModel2HistoryData: 13 holds the profile count, 9 the
        /// clay object id, 0 the rail, 100 upward the profiles, and 2 and 3 the point counts.
        /// Returns false only when no clay object has the stored id.
        /// </summary>
        private bool ReplayHistoryData2ClayObject(ReplayHistoryData data, out ClayObjectBase clayObject,
                                                  out SweepModel        sweepModel)
        {
            sweepModel = null;
            data.TryGetInt(13, out int profilesCount);
            data.TryGetGuid(9, out Guid clayObj1Guid);
            if ((clayObject = Rhino.RhinoDoc.ActiveDoc.Objects.Find(clayObj1Guid) as ClayObjectBase) == null)
            {
                return false;
            }

            sweepModel = new SweepModel(data.GetRhinoObjRef(0));
            // With three profiles, keys 100, 101 and 102 are read.
            for (int i = 100; i < 100 + profilesCount; i++)
            {
                ObjRef profile = data.GetRhinoObjRef(i);
                sweepModel.AddRailObject(profile, null);
            }

            // Read straight into the model's fields; the success flags are not checked.
            bool ret = data.TryGetInt(2, out sweepModel.InitialPointCount);
            ret = data.TryGetInt(3, out sweepModel.MaxPointCount);

            return true;
        }

        /// <summary>
        /// A hidden point at the first profile's start carries the history record. Its id is stored
        /// as the clay object's ClayGuid, which links the two for ReplayHistory.
        /// </summary>
        private void AddHistory(ObjRef rail1, ObjRef[] profiles, ClayObjectBase clayObjCrv)
        {
            HistoryRecord historyRecord = new HistoryRecord(this, 5);
            Sweep1ViewModel2HistoryData(historyRecord, rail1, profiles, _viewModel.SweepModel);
            bool setGuid = historyRecord.SetGuid(9, clayObjCrv.Id);
            Guid dummyPtRes = RhinoDoc.ActiveDoc.Objects.AddPoint(profiles[0].Curve().PointAtStart, null, historyRecord, false);
            ((ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(clayObjCrv.Id)).ClayGuid = dummyPtRes;
            ((ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(clayObjCrv.Id)).IsIdAssigned = true;
            bool hide = RhinoDoc.ActiveDoc.Objects.Hide(dummyPtRes, true);
        }

        /// <summary>
        /// Writes the same keys that ReplayHistoryData2ClayObject reads; profiles go to consecutive
        /// keys starting at 100, in array order.
        /// </summary>
        private void Sweep1ViewModel2HistoryData(HistoryRecord historyRecord, ObjRef rail1, ObjRef[] profiles, SweepModel sweepModel)
        {
            bool inBuilt = historyRecord.SetInt(13, sweepModel.SectionCurves.Count);
            historyRecord.SetInt(2, sweepModel.InitialPointCount);
            inBuilt      = historyRecord.SetInt(3, sweepModel.MaxPointCount);

            inBuilt = historyRecord.SetObjRef(0, rail1);


            int pointer = 100;
            for (int i = 0; i < profiles.Length; i++)
            {
                inBuilt = historyRecord.SetObjRef(pointer, profiles[i]);
                pointer++;
            }
        }
    }
}
