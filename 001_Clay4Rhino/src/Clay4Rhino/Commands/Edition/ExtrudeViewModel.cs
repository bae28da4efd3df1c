/*
 * Builds an extrude preview for selected clay objects and exposes its settings to a WPF view.
 * LoadSelection turns each object's selection state into an ExtrudeRequest, using symmetry to
 * choose a mirror transform and a set of key faces. Compute then re-runs every request with the
 * current divisions, distance, taper, optional guide curve and forced direction. It fills
 * ClayObjects and FacesToSelect with the results. Compute, UpdateTaperLimits and the curve
 * commands iterate the list that LoadSelection fills, which is null until then. A separate
 * InsetView code-behind binds an InsetViewModel and restores an empty mode selection.
 */
using System;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using ClayKernel.Symmetry.Selection;
using Gumballs;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using RhinoWindows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Matrix = Rhino.Geometry.Transform;

namespace Clay4Rhino.Commands.Edition
{
    public sealed class ExtrudeViewModel : ClayBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Holds the divisions and distance; the Divisions and Distance properties read and write
        /// it directly, so it keeps no copy of its own.
        /// </summary>
        private readonly ExtrudeOptions _operator;
        /// <summary>
        /// One entry per selected clay object, in dictionary order, created by LoadSelection; it
        /// stays null until that runs.
        /// </summary>
        private List<SelectionOperation> _selObjectsInfo;
        /// <summary>
        /// The taper amount, passed to ExecuteWith as the hold argument; UpdateTaperLimits clamps
        /// it into the current taper range.
        /// </summary>
        private double _hold;
        /// <summary>
        /// True only while Mode is LocalNormals; Compute forwards it to ExecuteWith.
        /// </summary>
        private bool _previuosHold;
        private Curve _curve;
        private ExtrudeMode _mode;
        private bool _enableCurve;
        private bool _rhinoMode;
        private double _maxHold;
        private double _minHold;
        private string _buttonText;
        /// <summary>
        /// Vector3d.Unset means no forced direction; Compute checks for exactly that value.
        /// </summary>
        private Vector3d _forceDirection;
        /// <summary>
        /// Parallel to ClayObjects: entry i holds the face indices to select on result object i.
        /// </summary>
        private List<List<int>> _facesToSelect;

        #endregion

        #region Public Members

        /// <summary>
        /// In Rhino mode the names come in the order Group, LocalNormals, Individual; otherwise
        /// Individual is the only choice.
        /// </summary>
        public string[] ExtrudeModeString // This drives the UI.
        {
            get
            {
                string mode = Enum.GetName(typeof(ExtrudeMode), ExtrudeMode.Individual);
                // If we open inside Rhino add two more options
                if (_rhinoMode)
                {
                    string g = Enum.GetName(typeof(ExtrudeMode), ExtrudeMode.Group);
                    string l = Enum.GetName(typeof(ExtrudeMode), ExtrudeMode.LocalNormals);
                    return new [] { g, l, mode };
                }
                return new [] { mode };
            }
        }

        public ICommand SelCurve
        {
            // A new DelegateCommand is created on every read.
            get { return new DelegateCommand(SelectCurve); }
        }

        public ICommand FlipCurve
        {
            get { return new DelegateCommand(FlipCurveExecute); }
        }

        public bool ExtrudeModes
        {
            get { return _rhinoMode; }
            set
            {
                _rhinoMode = value;
                RaisePropertyChangedEvent("ExtrudeModes");
            }
        }

        public int Divisions
        {
            get { return _operator.Divisions; }
            set
            {
                _operator.Divisions = value;
                RaisePropertyChangedEvent("Divisions");
            }
        }

        public double Distance
        {
            get { return _operator.Distance; }
            set
            {
                _operator.Distance = value;
                RaisePropertyChangedEvent("Distance");
            }
        }

        public double Tappered
        {
            get { return _hold; }
            set
            {
                _hold = value;
                RaisePropertyChangedEvent("Tappered");
            }
        }

        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                RaisePropertyChangedEvent("ButtonText");
            }
        }

        /// <summary>
        /// Setting a value other than the three handled modes throws ArgumentOutOfRangeException.
        /// Change events are raised for EnableCurve and EnableHeight because both are derived from
        /// the mode. The mode is not applied to existing requests until Compute or LoadSelection
        /// runs.
        /// </summary>
        public ExtrudeMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                _previuosHold = false;
                switch (_mode)
                {
                    case ExtrudeMode.Group:
                        _enableCurve = true;
                        break;
                    case ExtrudeMode.LocalNormals:
                        _previuosHold = true;
                        _enableCurve = false;
                        break;
                    case ExtrudeMode.Individual:
                        _enableCurve = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                RaisePropertyChangedEvent("Mode");
                RaisePropertyChangedEvent("EnableCurve");
                RaisePropertyChangedEvent("EnableHeight");
            }
        }

        public double MaximumTaper
        {
            get { return _maxHold; }
            set
            {
                _maxHold = value;
                RaisePropertyChangedEvent("MaximumTaper");
            }
        }

        public double MinimumTaper
        {
            get { return _minHold; }
            set
            {
                _minHold = value;
                RaisePropertyChangedEvent("MinimumTaper");
            }
        }

        public bool EnableCurve
        {
            get { return _enableCurve; }
        }

        public bool EnableHeight
        {
            // Height stays editable when no guide curve is set, or in LocalNormals mode even when
            // one is set.
            get { return ((_curve == null) || (Mode == ExtrudeMode.LocalNormals)); }
        }

        public Curve Curve
        {
            get { return _curve; }
            // No recomputation happens here; SelectCurve and FlipCurveExecute call Compute after
            // assigning.
            set
            {
                _curve = value;
                RaisePropertyChangedEvent("EnableHeight");
                RaisePropertyChangedEvent("IsCurveSelected");
            }
        }

        /// <summary>
        /// Setting this raises no change event and does not recompute.
        /// </summary>
        public Vector3d ForcedDirection
        {
            get { return _forceDirection; }
            set { _forceDirection = value; }
        }

        public bool IsCurveSelected
        {
            get { return (_curve != null); }
        }

        internal List<List<int>> FacesToSelect
        {
            get { return _facesToSelect; }
            private set { _facesToSelect = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Starts in Rhino mode, so all three mode names are offered, and with the button in its
        /// select state.
        /// </summary>
        public ExtrudeViewModel()
        {
            _rhinoMode = true;
            _operator = new ExtrudeOptions();
            ClayObjects = new List<ClayObjectBase>();
            FacesToSelect = new List<List<int>>();
            _enableCurve = true;
            PropertyChanged += PropertyChangedBase;
            EnableDisplay(true);
            ButtonText = Localize.sSelect;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Sets the taper range to plus or minus the shortest edge among all loaded selections. For
        /// example, shortest edges of 2.0 and 0.5 give a range of -0.5 to 0.5, and a taper of 0.8
        /// is clamped to 0.5. With no selections the range stays at plus or minus double.MaxValue.
        /// </summary>
        internal void UpdateTaperLimits()
        {
            double abs = double.MaxValue;
            foreach (SelectionOperation v in _selObjectsInfo)
            {
                double h = v.Selection.GetShortestEdgeLength();
                if (h < abs)
                {
                    abs = h;
                }
            }
            MaximumTaper = abs;
            MinimumTaper = -abs;
            if (Tappered > MaximumTaper)
            {
                Tappered = MaximumTaper;
            }
            else if (Tappered < MinimumTaper)
            {
                Tappered = MinimumTaper;
            }
        }

        /// <summary>
        /// Builds one extrude request per object and then computes the preview. On the first
        /// request that reports an error, it prints the message and returns false without
        /// computing, and the list keeps only the earlier objects.
        /// </summary>
        internal bool LoadSelection(Dictionary<Guid, ObjectSelectionState> selObjInfo)
        {
            _selObjectsInfo = new List<SelectionOperation>();
            foreach (KeyValuePair<Guid, ObjectSelectionState> objInfo in selObjInfo)
            {
                // Handly Symmetry.
                var matrix = Matrix.Identity;
                ClayObjectBase clayObject = objInfo.Value.ClayObjectSelected;
                List<int> decoModelFacesSelected = objInfo.Value.OperationSelection;
                Clay decoModelToOperateOn = clayObject.GetClay();
                SymmetryInfoV2 symmetryInfo = clayObject.GetSymmetryInfo();
                Clay refinedClay = decoModelToOperateOn;
                var newFacesSel = decoModelFacesSelected;
                List<int> newClayFaceSelection = null;
                List<int> operationFacesSeleciton = null;
                // The symmetric path runs only when the selection is not a MultipleSet. The mirror
                // transform is then indexed by the first key face of the symmetry map. In the
                // MultipleSetSymmetrycSelection case the full edge-symmetric index set is also
                // gathered.
                if (symmetryInfo.HasSymmetry)
                {
                    List<int> initialSelection = objInfo.Value.DocumentSelection;
                    SymmetryGroupMap symSel = ClayMeshing.SymmetrySelector.BuildSymmetryMap(initialSelection,
                        SelectionCallback.Instance.SelectionMode, symmetryInfo, decoModelToOperateOn);
                    SymmetrySelectionType selectionType = symSel.GetSelectionType();
                    if (selectionType != SymmetrySelectionType.MultipleSet)
                    {
                        operationFacesSeleciton = symSel.GetKeyList();
                        matrix = symmetryInfo.GetMirrorTransforms(false)[operationFacesSeleciton[0]];
                        if (selectionType == SymmetrySelectionType.MultipleSetSymmetrycSelection)
                        {
                            // Get the full selection as well.
                            newClayFaceSelection = ClayMeshing.SymmetrySelector.GetEdgeSymmetricIndices(
                                decoModelToOperateOn,
                                clayObject.PrimitiveClay, initialSelection, symmetryInfo);
                        }
                    }
                }
                // The request uses the unmodified clay and operation selection; symmetry only
                // contributes the extra index list and, below, the transform and key faces.
                var operation = new ExtrudeRequest(refinedClay, newFacesSel, Mode== ExtrudeMode.Individual,
                Mode == ExtrudeMode.LocalNormals, newClayFaceSelection);

                if (operation.Output.HasError)
                {
                    RhinoApp.WriteLine(operation.Output.ErrorMessage);
                    return false;
                }

                // operationFacesSeleciton stays null without symmetry, and Compute relies on that
                // to skip correcting the selection.
                _selObjectsInfo.Add(new SelectionOperation(clayObject, operation, matrix, operationFacesSeleciton));
            }
            Compute();
            return true;
        }

        /// <summary>
        /// Acts as a toggle. With no curve it prompts for one; with a curve it clears it. The
        /// button text switches between the select and delete labels to match.
        /// </summary>
        internal void SelectCurve()
        {
            if (_curve == null)
            {
                ObjRef obj;
                var selection = RhinoGet.GetOneObject(Localize.sSelect_a_Curve, false, ObjectType.Curve, out obj);
                if (selection == Result.Success)
                {
                    // Unselect the picked curve.
                    bool f = RhinoDoc.ActiveDoc.Objects.Select(obj, false);
                    var hold = obj.Curve();
                    // An invalid or closed curve is refused and the curve stays unset, but the
                    // preview is still recomputed.
                    if (!hold.IsValid || hold.IsClosed)
                    {
                        RhinoApp.WriteLine(Localize.sThe_selection_is_invalid);
                        Compute();
                        return;
                    }
                    Curve = obj.Curve();
                    ButtonText = Localize.sDelete;
                }
                else
                {
                    Curve = null;
                    ButtonText = Localize.sSelect;
                }
            }
            else
            {
                Curve = null;
                ButtonText = Localize.sSelect;
            }
            Compute();
        }

        /// <summary>
        /// Clears and rebuilds both output lists. An object whose operation reports an error is
        /// skipped in both lists, so their indices stay aligned.
        /// </summary>
        protected override void Compute()
        {
            ClayObjects.Clear();
            FacesToSelect.Clear();
            foreach (SelectionOperation computationObject in _selObjectsInfo)
            {
                Curve curveToUse = null;
                if (Curve != null) // Move the curve to the proper placement.
                {
                    // The shared curve is copied before moving it with each object's transform, so
                    // the stored curve is left unchanged.
                    curveToUse = Curve.DuplicateCurve();
                    bool t = curveToUse.Transform(computationObject.ObjectTransform);
                }

                Vector3d forced = Vector3d.Unset;
                if (ForcedDirection != Vector3d.Unset)
                {
                    // The forced direction is copied and transformed per object, in the same way
                    // as the curve.
                    forced = new Vector3d(ForcedDirection);
                    forced.Transform(computationObject.ObjectTransform);
                }

                // The request is configured first and then executed; the boolean results are not
                // used, and errors are read from Output instead.
                bool u = computationObject.Selection.ExecuteWith(Mode == ExtrudeMode.Individual, _operator.Divisions,
                    _operator.Distance, curveToUse, _hold, _previuosHold, forced);

                bool s = computationObject.Selection.Execute();
                if (computationObject.Selection.Output.HasError)
                {
                    RhinoApp.WriteLine(computationObject.Selection.Output.ErrorMessage);
                    continue;
                }

                // Only the first output clay is used. It keeps the source object's smooth level,
                // symmetry info and a duplicate of its attributes.
                ClayObjectBase newClay = ClayMeshBuilder.CreateClayObject(computationObject.Selection.Output.Clays[0],
                    SelectionCallback.Instance.DominantVisualization, computationObject.ClayObject.SmoothLevel,
                    computationObject.ClayObject.GetSymmetryInfo());

                // Apply attributes.
                newClay.Attributes = computationObject.ClayObject.Attributes.Duplicate();

                // Correct symmetrical selection.
                var correctedSelection = computationObject.Selection.VertexIndices;
                // With symmetry key faces, the selection is rebuilt by mapping the vertex indices
                // onto the primary symmetric indices once for each key face, appending the
                // results.
                if (computationObject.OperationIndices != null)
                {
                    correctedSelection = new List<int>();
                    foreach (int particalSelection in computationObject.OperationIndices)
                    {
                        correctedSelection.AddRange(ClayMeshing.SymmetrySelector.GetPrimarySymmetricIndices(
                            computationObject.Selection.VertexIndices, particalSelection, newClay.GetClay(),
                            newClay.GetSymmetryInfo(), SelectionMode.Face));
                    }
                }
                FacesToSelect.Add(correctedSelection);
                ClayObjects.Add(newClay);
            }
        }

        /// <summary>
        /// Reverses a copy rather than the stored curve, assigns it through the property so the
        /// bindings update, and then recomputes.
        /// </summary>
        private void FlipCurveExecute()
        {
            if (_curve == null)
            {
                return;
            }
            var hold = _curve.DuplicateCurve();
            bool t = hold.Reverse();
            Curve = hold;
            Compute();
        }
        #endregion
    }

    /// <summary>
    /// Interaction logic for InsetView.xaml
    /// </summary>
    public partial class InsetView
    {
        /// <summary>
        /// Resources are loaded before the DataContext is assigned, so bindings resolve against the
        /// loaded resources.
        /// </summary>
        public InsetView(InsetViewModel viewModel)
        {
            InitializeComponent();
            Clay4Rhino.UI.ResourcesLoader.AddResources(this);
            DataContext = viewModel;
        }

        /// <summary>
        /// When the combo box loses its selection (index -1), it reselects the first description of
        /// the view model's current mode value.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (modeComboBox.SelectedIndex == -1)
            {
                var vmodel = (InsetViewModel)DataContext;
                modeComboBox.SelectedItem = EnumerateExtension.GetDescriptions(vmodel.Mode.GetType(), vmodel.Mode)[0];
            }
        }
    }
}
