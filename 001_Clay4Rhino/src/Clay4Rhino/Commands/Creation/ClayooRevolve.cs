/*
 * Runs an interactive Rhino command that takes a picked curve and turns it into a clay mesh object
 * through RevolveData and RevolveViewModel. The command-line options and the WPF panel's view
 * model are kept in step both ways. Option changes are written into the view model. View-model
 * changes are copied back into the options and posted as custom messages that wake the
 * command-line loop. Pressing Enter adds the first clay object to the document and, when history
 * recording is on, stores the parameters in a history record. ReplayHistory later reads that
 * record back to rebuild the object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using ClayKernel.Parameters;
using Clay4Rhino.App;
using Clay4Rhino.Commands.Primitives;
using Clay4Rhino.UI.RhinoPanels;
using Gumballs;

namespace Clay4Rhino.Commands.Creation
{
    [HotKeysDefinition.HotKeysDefinition("658940D4-8463-4F21-876D-946124E3153F", HotKeysDefinition.DefaultModes.None, HotKeysDefinition.UiCategory.Creation, 7, typeof(ClayooRevolve), "Hotkey", "HotkeyIcon", "HotkeyTitle", System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
    [Guid("a8acd8c4-fd1c-4ec5-940d-1b1764ec4783")]
    public sealed class ClayooRevolve : ClayBaseCommand<RevolveViewModel>
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command.
        /// </summary>
        private static ClayooRevolve instance;
        /// <summary>
        /// The option objects are recreated by InitOptions on each run and registered by ref in
        /// PopulateCommandLine, so InitOptions must run first.
        /// </summary>
        private OptionDouble angleOption;
        private RevolveAxisMode axisMode;
        private CapMode capStart;
        private CapMode capEnd;
        private OptionInteger divXOption;
        private OptionInteger divYOption;
        private PrimitiveGumballs gumballs;
        /// <summary>
        /// Indices returned when the list options are added. They are compared with OptionIndex()
        /// to find which option the user changed.
        /// </summary>
        private int capStartIndex;
        private int capEndIndex;
        private int axisIndex;
        private RevolveData revolveData;

        public ClayooRevolve()
        {
            instance = this;
        }

        public static ClayooRevolve Instance
        {
            get { return instance; }
        }

        public override string EnglishName
        {
            get { return LocalizationGlobal.Localization.Common._ClayRevolve; }
        }

        public override string LocalName
        {
            get { return LocalizationGlobal.Localization.Localize._ClayRevolve; }
        }

        public override bool ShowPanel
        {
            get { return true; }
        }

        public static void Hotkey()
        {
            RunScriptHelper.Run(StringTable.GetString(9510) + LocalizationGlobal.Localization.Common._ClayRevolve, true, "");
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_CREATE_REVOLVE;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return LocalizationGlobal.Localization.Localize.cRevolve;
        }

        protected override void PopulateCommandLine()
        {
            _commandLine.ClearCommandOptions();
            axisIndex = _commandLine.AddOptionEnumList<RevolveAxisMode>(LocalizationGlobal.Localization.Localize.sAxis, axisMode);
            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sAngle_to_Fill), ref angleOption);
            _commandLine.AddOptionInteger(LocalizationGlobal.Localization.Localize.sSegments, ref divYOption);
            _commandLine.AddOptionInteger(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSegments_Along), ref divXOption);
            capStartIndex = _commandLine.AddOptionList(new LocalizeStringPair(StringTable.GetString(14313), ToCommandLineName(LocalizationGlobal.Localization.Localize.sCap_Start)), LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int)capStart);
            capEndIndex = _commandLine.AddOptionList(new LocalizeStringPair(StringTable.GetString(14330), ToCommandLineName(LocalizationGlobal.Localization.Localize.sCap_End)), LocalizedEnumCache.GetLocalizedPairs(typeof(CapMode)), (int)capEnd);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
            {
                return Result.Failure;
            }

            ObjRef curveRef;
            // The return value is ignored; a cancelled pick leaves curveRef null, which the null
            // check below catches.
            RhinoGet.GetOneObject(LocalizationGlobal.Localization.Localize.sSelect_a_Curve, false, ObjectType.Curve, out curveRef);
            Curve curve = curveRef?.Curve();
            if (curve == null)
            {
                base.Dispose();
                return Result.Failure;
            }

            // RevolveData survives between runs: the first run creates it on WorldXY, and later
            // runs only swap the profile, so the previous settings carry over.
            if (revolveData == null)
            {
                revolveData = new RevolveData(curve, Plane.WorldXY);
            }
            else
            {
                revolveData.Profile = curve;
            }

            InitCommandLine(LocalizationGlobal.Localization.Localize.cRevolve);
            InitOptions(revolveData);
            PopulateCommandLine();
            _viewModel = new RevolveViewModel(ref revolveData);
            // Gumballs exist only in interactive mode, and every later gumball access checks the
            // mode first.
            if (mode == RunMode.Interactive)
            {
                ClayControlWpf.ShowHmi(new RevolveView(_viewModel), LocalizationGlobal.Localization.Localize.cRevolve, ImageResources.ICO_CLAYOO_CREATE_REVOLVE);
                gumballs = new PrimitiveGumballs(_viewModel.Plane, false, false, false, Clay4Rhino.Gumballs.Gumball1D.Gumball1DMode.Length, Clay4Rhino.Gumballs.Gumball1D.Gumball1DMode.Length, Clay4Rhino.Gumballs.Gumball1D.Gumball1DMode.Length, true);
                gumballs.GumballPlane.onDragging += OnGumballDragging;
            }

            // With FalseEvent cleared, panel edits reach OnViewModelPropertyChanged and update the
            // command-line options.
            _viewModel.FalseEvent = false;
            _viewModel.DivX = divXOption.CurrentValue;
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;

            GetResult result = GetResult.NoResult;
            // Loops until Cancel (Escape) or Nothing (Enter), which accepts the current result.
            while (result != GetResult.Cancel && result != GetResult.Nothing)
            {
                result = _commandLine.Get();
                if (result == GetResult.Option)
                {
                    // FalseEvent is set while options are copied into the view model, so those
                    // writes are not echoed back by OnViewModelPropertyChanged. It is restored
                    // before CapEnd is assigned, so that assignment is not suppressed when it was
                    // false.
                    bool falseEvent = _viewModel.FalseEvent;
                    _viewModel.FalseEvent = true;
                    _viewModel.DivX = divXOption.CurrentValue;
                    _viewModel.DivY = divYOption.CurrentValue;
                    _viewModel.AngleToFill = angleOption.CurrentValue;
                    // Only the option just clicked updates its enum field. For example, after
                    // picking a cap-start entry, axisMode keeps its previous value.
                    if (axisIndex == _commandLine.OptionIndex())
                    {
                        axisMode = _commandLine.GetSelectedEnumValue<RevolveAxisMode>();
                    }
                    _viewModel.AxisMode = (int)axisMode;
                    if (capStartIndex == _commandLine.OptionIndex())
                    {
                        capStart = (CapMode)_commandLine.Option().CurrentListOptionIndex;
                    }
                    _viewModel.CapStart = capStart;
                    if (capEndIndex == _commandLine.OptionIndex())
                    {
                        capEnd = (CapMode)_commandLine.Option().CurrentListOptionIndex;
                    }
                    _viewModel.FalseEvent = falseEvent;
                    _viewModel.CapEnd = capEnd;
                }
                else if (result == GetResult.CustomMessage)
                {
                    // Handles the property-name messages posted by OnViewModelPropertyChanged; the
                    // returned value replaces result for the loop test.
                    result = ProcessCustomMessage();
                }

                // A Custom axis disables the gumball plane, and any other axis re-enables it.
                if (axisMode == RevolveAxisMode.Custom)
                {
                    if (mode == RunMode.Interactive && gumballs.GumballPlane.Enabled)
                    {
                        gumballs.GumballPlane.Enabled = false;
                        continue;
                    }
                }
                if (axisMode != RevolveAxisMode.Custom)
                {
                    if (mode == RunMode.Interactive && !gumballs.GumballPlane.Enabled)
                    {
                        gumballs.GumballPlane.Enabled = true;
                    }
                }
            }

            if (result == GetResult.Nothing)
            {
                if (_viewModel?.ClayObjects != null)
                {
                    // The first clay object is added as a CustomMeshObject.
                    RhinoDoc.ActiveDoc.Objects.AddRhinoObject((Rhino.DocObjects.Custom.CustomMeshObject)_viewModel.ClayObjects[0]);
                    if (Rhino.ApplicationSettings.HistorySettings.RecordingEnabled)
                    {
                        RecordHistory(curveRef, _viewModel.ClayObjects[0]);
                    }
                }
            }

            // gumballs is null if no interactive run has created it.
            gumballs?.Dispose();
            base.Dispose();
            _commandLine.Dispose();
            return GetCommandResult(result);
        }

        private void OnGumballDragging(object sender, EventArgs e)
        {
            // Dragging the gumball moves the view model's plane.
            _viewModel.Plane = gumballs.GumballPlane.CurrentPlane;
        }

        private void InitOptions(RevolveData data)
        {
            // The segment counts have a lower limit of 1, and the angle is bounded to 1–360.
            divXOption = new OptionInteger(data.PointCount, true, 1);
            divYOption = new OptionInteger(data.StepCount, true, 1);
            angleOption = new OptionDouble(data.SweepAngle, 1d, 360d);
            axisMode = data.Axis;
            capStart = CapModeConverter.GetCapModeValue(data.StartIndex);
            capEnd = CapModeConverter.GetCapModeValue(data.EndIndex);
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes made while FalseEvent is set come from RunCommand itself and are ignored
            // here.
            if (_viewModel.FalseEvent)
            {
                return;
            }
            divXOption.CurrentValue = _viewModel.DivX;
            divYOption.CurrentValue = _viewModel.DivY;
            angleOption.CurrentValue = _viewModel.AngleToFill;
            axisMode = (RevolveAxisMode)_viewModel.AxisMode;
            capStart = _viewModel.CapStart;
            capEnd = _viewModel.CapEnd;
            // Posting a custom message makes _commandLine.Get() return CustomMessage, so the loop
            // processes the panel change.
            GetBaseClass.PostCustomMessage(e.PropertyName);
        }

        protected override bool ReplayHistory(ReplayHistoryData replay)
        {
            // 4 is the version written by RecordHistory; records with other versions are rejected.
            if (replay.HistoryVersion != 4)
            {
                return false;
            }

            RevolveData data;
            Clay4Rhino.DocObjects.ClayObjectBase clayObject;
            if (!TryReadHistory(replay, out clayObject, out data))
            {
                return false;
            }

            // Rebuilds the clay from the recorded parameters; on error the message is printed and
            // replay fails.
            ComputeResult computed = ReplayStateFactory.Compute(data);
            if (computed.HasError)
            {
                RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize._ClayRevolve + StringTable.GetString(6464) + LocalizationGlobal.Localization.Localize.sRecord_History_Error + StringTable.GetString(13190) + computed.ErrorMessage);
                return false;
            }

            Clay4Rhino.DocObjects.ClayObjectBase newObject = ClayMeshBuilder.CreateClayObject(computed.Clays[0], SelectionCallback.Instance.DominantVisualization, Clay4Rhino.App.Settings.ClaySettings.SmoothLevel, null);
            // IsIdAssigned is cleared around Replace. The new object inherits the old ClayGuid,
            // which links it to the hidden history point.
            clayObject.IsIdAssigned = false;
            RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(clayObject.Id), (RhinoObject)newObject);
            newObject.ClayGuid = clayObject.ClayGuid;
            newObject.IsIdAssigned = true;
            // The single history result is moved to the profile's start point, matching where
            // RecordHistory placed the point.
            replay.Results[0].UpdateToPoint(data.Profile.PointAtStart, null);
            return true;
        }

        /// <summary>
        /// Reads the slots written by WriteHistory: 0 curve, 2 point count, 3 step count, 6 end
        /// cap, 7 start cap, 9 clay id, 10 sweep angle, 11 normal, 12 origin. A missing numeric
        /// slot leaves the type default.
        /// </summary>
        private bool TryReadHistory(ReplayHistoryData replay, out Clay4Rhino.DocObjects.ClayObjectBase clayObject, out RevolveData data)
        {
            clayObject = null;
            data = null;
            Curve curve = replay.GetRhinoObjRef(0).Curve();
            if (curve == null)
            {
                return false;
            }

            Guid clayId;
            replay.TryGetGuid(9, out clayId);
            // Fails if the recorded id no longer names a clay object.
            clayObject = RhinoDoc.ActiveDoc.Objects.Find(clayId) as Clay4Rhino.DocObjects.ClayObjectBase;
            if (clayObject == null)
            {
                return false;
            }

            Plane plane;
            // Nonplanar curves fall back to the active construction plane. data.WorkPlane is then
            // replaced by the recorded origin and normal.
            if (!curve.IsPlanar() || !curve.TryGetPlane(out plane))
            {
                plane = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
            }

            data = new RevolveData(curve, plane);
            replay.TryGetInt(2, out data.PointCount);
            replay.TryGetInt(3, out data.StepCount);
            replay.TryGetDouble(10, out data.SweepAngle);
            replay.TryGetInt(6, out data.EndIndex);
            replay.TryGetInt(7, out data.StartIndex);
            Point3d origin;
            replay.TryGetPoint3d(12, out origin);
            Vector3d normal;
            replay.TryGetVector3d(11, out normal);
            data.WorkPlane = new Plane(origin, normal);
            return true;
        }

        private void RecordHistory(ObjRef curveRef, Clay4Rhino.DocObjects.ClayObjectBase clayObject)
        {
            // The record carries version 4, which ReplayHistory checks.
            HistoryRecord record = new HistoryRecord(this, 4);
            WriteHistory(record, curveRef, _viewModel.revolveParameters);
            record.SetGuid(9, clayObject.Id);
            // A point at the profile start holds the record. Its id is stored as the clay object's
            // ClayGuid, and the point is then hidden.
            Guid pointId = RhinoDoc.ActiveDoc.Objects.AddPoint(curveRef.Curve().PointAtStart, null, record, false);
            ((Clay4Rhino.DocObjects.ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(clayObject.Id)).ClayGuid = pointId;
            ((Clay4Rhino.DocObjects.ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(clayObject.Id)).IsIdAssigned = true;
            RhinoDoc.ActiveDoc.Objects.Hide(pointId, true);
        }

        /// <summary>
        /// The slot numbers must match those read in TryReadHistory.
        /// </summary>
        private void WriteHistory(HistoryRecord record, ObjRef curveRef, RevolveData data)
        {
            record.SetObjRef(0, curveRef);
            record.SetInt(2, data.PointCount);
            record.SetInt(3, data.StepCount);
            record.SetDouble(10, data.SweepAngle);
            record.SetInt(6, data.EndIndex);
            record.SetInt(7, data.StartIndex);
            record.SetPoint3d(12, data.WorkPlane.Origin);
            record.SetVector3d(11, data.WorkPlane.Normal);
        }
    }
}
