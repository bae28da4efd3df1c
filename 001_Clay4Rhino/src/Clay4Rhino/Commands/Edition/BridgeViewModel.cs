using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Rhino.Geometry;
using Clay4Rhino.DocObjects;
using RhinoWindows;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using LocalizationGlobal;
using ClayKernel.Geometry;
using ClayKernel;
using ClayKernel.Symmetry;
using ClayToNurbs;
using RhinoWindows.Input;
using Gumballs;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;
using Resources = global::Gumballs.ImageResources;
using Clay4Rhino.App;
using Clay4Rhino.UI;
using Triangulation;

namespace Clay4Rhino.Commands.Edition
{
    /// <summary>
    /// Clay surface bridge ViewModel
    /// </summary>
    public sealed class BridgeViewModel : ClayBaseViewModel
    {
        /// <summary>
        /// The struct to save the necesary info for the bridge method
        /// </summary>
        internal struct BridgeState
        {
            /// <summary>
            /// Filled by LoadObjects. usesSingleCurve is FlagTwo and keepsEnds is FlagOne.
            /// </summary>
            internal bool usesSingleCurve;
            internal bool keepsEnds;
            /// <summary>
            /// Holds the first object's SmoothLevel.
            /// </summary>
            internal int sourceIndex;
            internal SymmetryInfoV2 symmetry;
            internal Vector3d startTangent;
            internal Vector3d endTangent;
            internal Point3d startPoint;
            internal Point3d endPoint;
            internal ObjectAttributes attributes;
        }

        internal Curve bridgeCurve;

        private readonly RhinoDoc doc; //Document in wich the command is being taken place
        private int _divisions;
        private BridgeState Bridge;
        private ClayMeshing.SeamPath _bridgePatch; //Solver that controls the bridge
        private App.BridgeMode _bridgeMode;

        private int _symmetryLoopPlaneIndex;
        #region Constructor

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="doc"> RhinoDoc where the command is taiking place</param>
        internal BridgeViewModel(RhinoDoc doc)
        {
            EnableDisplay(true);
            this.doc = doc;
            // -1 means no symmetry plane was recorded for the loops.
            _symmetryLoopPlaneIndex = -1;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Number of divisions of the bridge
        /// </summary>
        public int Divisions
        {
            get { return _divisions; }

            set
            {
                // Stored even without a solver so LoadObjects can pass it on.
                _divisions = value;
                _bridgePatch?.Select(value);

                Compute();

                RaisePropertyChangedEvent(Resources.property_bridgeDivisions);
            }
        }

        /// <summary>
        /// Bridge mode, bound to the combobox
        /// </summary>
        public App.BridgeMode BridgeMode
        {
            get { return _bridgeMode; }

            set
            {
                _bridgeMode = value;

                if (_bridgeMode == App.BridgeMode.Linear)
                {
                    // Linear mode drops the guide curve and turns off curve guidance in the solver.
                    this.bridgeCurve = null;

                    _bridgePatch?.Recompute(false, null);
                }
                else if (_bridgeMode == App.BridgeMode.ByCurve)
                {
                    // If no curve is picked, the setter returns before Compute and the change
                    // notification. _bridgeMode already holds the new value at that point.
                    if (execute_aling_curve())
                    {
                        _bridgePatch?.Recompute(true, this.bridgeCurve);
                    }
                    else
                    {
                        GetBaseClass.PostCustomMessage(Resources.message_prompt_invalidSelection);
                        return;
                    }

                }
                else if (_bridgeMode == App.BridgeMode.Tangential)
                {
                    // Cleared first so a failed tangent curve leaves no stale guide behind.
                    this.bridgeCurve = null;

                    if (execute_aling_curve_TangentsMode())
                    {
                        _bridgePatch?.Recompute(true, this.bridgeCurve);
                    }
                    else
                    {
                        GetBaseClass.PostCustomMessage(Resources.message_prompt_invalidSelection);
                        return;
                    }
                }

                Compute();

                RaisePropertyChangedEvent(Resources.property_bridgeMode);
            }
        }

        /// <summary>
        /// Returns the ICommand necesary to bind the align bridge curves button
        /// </summary>
        public ICommand ALIGN { get { return new DelegateCommand(execute_align); } }

        /// <summary>
        /// Returns the ICommand necesary to bind the select bridge curve button
        /// </summary>
        public ICommand SelCurve { get { return new DelegateCommand(execute_selectCurve); } }

        /// <summary>
        /// Returns the ICommand necesary to bind the curve set as invalid button
        /// </summary>
        public ICommand INVALIDSELECTION { get { return new DelegateCommand(execute_invalidSelection); } }

        /// <summary>
        /// Returns the ICommand necesary to bind the flip curve button
        /// </summary>
        public ICommand FlipCurve
        {
            get { return new DelegateCommand(ReverseCurve); }
        }

        #endregion

        #region Accesors

        /// <summary>
        /// Returns true if the loop is open, false otherwise
        /// </summary>
        public bool IsOpenLoop => _bridgePatch.IsReversed;

        #endregion

        #region Methods

        /// <summary>
        /// This method is callled when a bridge is started. It saves the neccesary data for the bridge and creates the
        /// bridge solver, then the first compute call creates the bridge for the first time
        /// </summary>
        /// <param name="selectedObjs"> ClayObjects of the selected strokes </param>
        /// <param name="loops"> strokes indexes </param>
        /// <param name="flags"> options of the bridge</param>
        internal void LoadObjects(ClayObjectBase[] selectedObjs, List<List<int>> loops, FlagSet flags)
        {
            // Reset on every load so a plane from an earlier bridge is not reused.
            _symmetryLoopPlaneIndex = -1;

            // Symmetry is only read when a single object is selected. Bridging two objects always
            // uses identity symmetry.
            SymmetryInfoV2 symConst = (selectedObjs.Length == 1) ? selectedObjs[0].GetSymmetryInfo() : SymmetryInfoV2.Empty;
            bool symBroken = false;

            if (symConst.HasSymmetry)
            {
                // Loops are replaced by their reflections only when each one is open under
                // symmetry and all lie on the same plane. In that case symBroken is true and
                // _symmetryLoopPlaneIndex holds that plane.
                loops = Calculate_symmetry_plane(selectedObjs[0].GetClay(), symConst, loops, out symBroken );
                SelectionCallback.Instance.SymmetryBroken = !symBroken;
            }

            var clayGeoms = new Clay[selectedObjs.Length];
            for (int i = 0; i < selectedObjs.Length; ++i)
            {
                // Reflected loops index the full clay from GetClay, so that geometry is used.
                // Otherwise the loops index PrimitiveClay.
                clayGeoms[i] = symBroken ? selectedObjs[i].GetClay() : selectedObjs[i].PrimitiveClay;
            }

            // The preview only mirrors when the loops were reflected onto a symmetry plane. In
            // every other case identity is used, so nothing is mirrored.
            this.Bridge.symmetry = symBroken ? symConst : SymmetryInfoV2.Empty;
            this.Bridge.usesSingleCurve = flags.FlagTwo;
            this.Bridge.keepsEnds = flags.FlagOne;
            this.Bridge.sourceIndex = selectedObjs[0].SmoothLevel;
            this.Bridge.attributes = (selectedObjs[0] as RhinoObject).Attributes;

            var symLoopIndices = new List<List<int>>();
            // Without FlagTwo, tangents come from full loop selections. These are either the
            // selection of each of the two objects or the two mirrored halves of one object.
            if (!flags.FlagTwo)
            {
                var Tuple = symBroken ? selectedObjs[0].GetSelectionSnapshot() : selectedObjs[0].GetSelectionData();
                symLoopIndices = new List<List<int>>();

                if (selectedObjs.Length > 1)
                {
                    symLoopIndices.Add(Tuple.Item1);
                    symLoopIndices.Add((symBroken ? selectedObjs[1].GetSelectionSnapshot() : selectedObjs[1].GetSelectionData()).Item1);
                }
                else
                {
                    var symMirrorLoops = ClayMeshing.RegionTopology.ComputeBoundaryLoops(clayGeoms[0], Tuple.Item1);

                    // Reflecting a single object's selection must give exactly two loops, one for
                    // each end. Anything else means the stroke is not closed across the plane, and
                    // loading stops here.
                    if (symMirrorLoops.HasError || symMirrorLoops.InnerIndices.Count != 2)
                        throw new ArgumentException(
                            "Tried to start bridge with an unclosed curve on symmetry plane, not allowed");

                    symLoopIndices = symMirrorLoops.InnerIndices;
                }
            }

            if (flags.FlagTwo)
            {
                this.Bridge.startTangent = ClayMeshing.PointExtensions.GetSelectionNormal(clayGeoms[0], loops[0], SelectionMode.Naked);
                // With one object, both ends are read from clayGeoms[0].
                this.Bridge.endTangent = ClayMeshing.PointExtensions.GetSelectionNormal(clayGeoms[clayGeoms.Length == 2 ? 1 : 0], loops[1], SelectionMode.Naked);
            }
            else
            {
                this.Bridge.startTangent = ClayMeshing.PointExtensions.GetSelectionNormal(clayGeoms[0], symLoopIndices[0], SelectionMode.Loop);
                this.Bridge.endTangent = ClayMeshing.PointExtensions.GetSelectionNormal(clayGeoms[clayGeoms.Length == 2 ? 1 : 0], symLoopIndices[1], SelectionMode.Loop);
            }

            // End points always come from the Naked-mode loops, even when the tangents were taken
            // from the symmetric loop indices.
            this.Bridge.startPoint = ClayMeshing.PointExtensions.GetSelectionCentroid(clayGeoms[0], loops[0], SelectionMode.Naked);
            this.Bridge.endPoint = ClayMeshing.PointExtensions.GetSelectionCentroid(clayGeoms[clayGeoms.Length == 2 ? 1 : 0], loops[1], SelectionMode.Naked);

            // The current division count is passed in here. Setting Divisions before this point
            // only stores the value.
            _bridgePatch = new ClayMeshing.SeamPath(clayGeoms, loops, symLoopIndices, _divisions, flags.FlagThree);

            Compute();
        }

        /// <summary>
        /// Returns the plane from the bridge in the case we used the free form mode
        /// </summary>
        /// <returns></returns>
        internal Tuple<List<Point3d>, List<Point3d>> GetBridgePoints()
        {
            var resultPts =_bridgePatch?.GetPoints();

            //Only call this functionality if we have a valid bridge and symmetry is enabled
            if(_symmetryLoopPlaneIndex < 1) return resultPts;

            if (resultPts == null) return null;

            // The solver works on the reflected loops, so its points are mapped back before the
            // gizmo sees them. SetBridgePoints applies the same transform on the way in.
            List<Point3d> pts1 = Apply_inverse_loop_transform(resultPts.Item1);
            List<Point3d> pts2 = Apply_inverse_loop_transform(resultPts.Item2);

            return new Tuple<List<Point3d>, List<Point3d>>(pts1, pts2);
        }

        /// <summary>
        /// Method used to set the bridge plane points from the bridge on free mode
        /// </summary>
        /// <param name="pts1"></param>
        /// <param name="pts2"></param>
        internal void SetBridgePoints(List<Point3d> pts1, List<Point3d> pts2)
        {
            if(_bridgePatch == null) return;

            //If theres no symmetry plane then set directly
            if (_symmetryLoopPlaneIndex < 1)
            {
                _bridgePatch.UpdatePoints(pts1, pts2);
                Compute();
                return;
            }

            var newPts1 = Apply_inverse_loop_transform(pts1);
            var newPts2 = Apply_inverse_loop_transform(pts2);

           _bridgePatch.UpdatePoints(newPts1, newPts2);
           
            Compute();

        }

        /// <summary>
        /// Internal method to call the private variable _bridgePatch patch end point flip
        /// </summary>
        internal void ClearBridge()
        {
            // Flips the solver's end points and needs a loaded solver.
            _bridgePatch.ReverseAndApply();
            Compute();
        }

        /// <summary>
        /// Method called by the FlipCurve DelegateCommand used to flip the curve
        /// </summary>
        internal void ReverseCurve()
        {
            if (bridgeCurve == null) return;

            // A copy is reversed, so the curve held before, which may come from a document object,
            // is not modified.
            var crv = bridgeCurve.DuplicateCurve();
            crv.Reverse();
            bridgeCurve = crv;

            _bridgePatch?.Recompute(true, bridgeCurve);

            Compute();
        }

        /// <summary>
        /// Method override to be able to calculate the mesh of the patch in the computing method, to see it on the viewport
        /// </summary>
        protected override void Compute()
        {
            // Redraw is held off while the preview geometry is swapped, then one redraw shows the
            // result.
            RhinoDoc.ActiveDoc.Views.RedrawEnabled = false;

            // With no solver a null mesh is passed, so the preview is cleared.
            SetGeometry(_bridgePatch?.Output, new []{this.Bridge.symmetry});

            if (_bridgePatch?.Output != null)
                if (!_bridgePatch.Output.HasError)
                    (ClayObjects[0] as RhinoObject).Attributes = Bridge.attributes;

            RhinoDoc.ActiveDoc.Views.RedrawEnabled = true;
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Method used to make the necesary logic mindless when dealing with symmetry loops. When all the strokes lie on
        /// the same symmetry plane, each stroke is reflected on to that plane and the reflected indexes are returned.
        /// </summary>
        /// <param name="clayGeom">The clay geometry the strokes are draw ni</param>
        /// <param name="symInfo">The simmetry information related to the clay geometry</param>
        /// <param name="iLoop">The stroke indexes</param>
        /// <param name="success">The output to know if the operation was succesful</param>
        /// <returns></returns>
        private List<List<int>> Calculate_symmetry_plane(Clay clayGeom, SymmetryInfoV2 symInfo, List<List<int>> iLoop, out bool success)
        {
            // Stays false on every early return, and those returns give back the original loops.
            success = false;
            _symmetryLoopPlaneIndex = -1;

            foreach (var item in iLoop)
            {
                var meshedLoop = ClayMeshing.SymmetrySelector.BuildSymmetryMap(item, SelectionMode.Naked, symInfo, clayGeom);

                // Any loop that closes under symmetry keeps all loops as they are.
                if (meshedLoop.HasMultipleSets())
                {
                    return iLoop;
                }

                // Only the first plane index of each loop is compared. All loops must share it.
                int symCount = meshedLoop.GetKeyList()[0];
                if (_symmetryLoopPlaneIndex == -1)
                {
                    _symmetryLoopPlaneIndex = symCount;
                }
                else if (_symmetryLoopPlaneIndex != symCount)
                {
                    return iLoop;
                }
            }

            // With an empty loop list this is reached with the plane index still -1, and an empty
            // list is returned.
            success = true;

            var symLoop = new List<List<int>>(iLoop.Count);

            foreach (var item in iLoop)
            {
                List<int> ptsOut = ClayMeshing.SymmetrySelector.GetPrimarySymmetricIndices(item, _symmetryLoopPlaneIndex, clayGeom, symInfo, SelectionMode.Naked);
                symLoop.Add(ptsOut);
                
            }
            return symLoop;
        }

        /// <summary>
        /// Method to translate back the points with the reflection transform of the symmetry plane of the loops
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        private List<Point3d> Apply_inverse_loop_transform(List<Point3d> pts)
        {
            // Requires a recorded plane index, because -1 would not be a valid index into the
            // reflection array.
            Transform transInv = ClayObjects[0].GetSymmetryInfo().GetMirrorTransforms(false)[_symmetryLoopPlaneIndex];

            List<Point3d> pts1 = new List<Point3d>(pts.Count);
            foreach (var item in pts)
            {
                // Point3d is a struct, so only the copy is transformed and the caller's list stays
                // unchanged.
                var ptTmp = new Point3d(item);
                ptTmp.Transform(transInv);
                pts1.Add(ptTmp);
            }

            return pts1;
        }

        /// <summary>
        /// Method called by the SelCurve DelegateCommand used to select the curve
        /// </summary>
        private void execute_selectCurve()
        {
            if(execute_aling_curve())
            {
                _bridgePatch?.Recompute(true, bridgeCurve);

                Compute();
            }

            GetBaseClass.PostCustomMessage(Resources.message_prompt_invalidSelection); ;

        }

        /// <summary>
        /// Method used to ask the curve for the user and assing the validation that it is valid and return true if it is
        /// </summary>
        /// <returns></returns>
        private bool execute_aling_curve()
        {
            // Mouse capture and focus go back to Rhino so the object prompt gets input while the
            // panel is open.
            bool released = RhinoApp.ReleaseMouseCapture();
            RhinoApp.SetFocusToMainWindow();

            ObjRef objRef;

            if (RhinoGet.GetOneObject(
                Localization.Localize.sSelect_a_Curve, false,
                new GetObjectGeometryFilter(DocumentTools.IsOpenCurve), out objRef) == Result.Success)

            {
                bridgeCurve = objRef.Curve();
            }
            else
            {
                // On cancel the previous bridgeCurve is kept.
                return false;
            }

            // Keeps the picked guide curve from staying selected in the document.
            doc.Objects.UnselectAll();

            return true;
        }

        /// <summary>
        /// Method called by the ALIGN DelegateCommand, it only posts the start bridge message
        /// </summary>
        private void execute_align()
        {
           GetBaseClass.PostCustomMessage(Resources.message_startBridge);
        }

        /// <summary>
        /// Method called when the user doesn't select a valid curve but one is needed, it posts the invalid selection message
        /// </summary>
        private void execute_invalidSelection()
        {
            GetBaseClass.PostCustomMessage(Resources.message_prompt_invalidSelection);
        }

        /// <summary>
        /// Method called when aligning in tangent mode. It creates a new curve from the tangents and then feeds
        /// it to the bridge
        /// </summary>
        /// <returns></returns>
        private bool execute_aling_curve_TangentsMode()
        {
            Curve curve;
            var endTangent = new Vector3d(this.Bridge.endTangent);

            // Only the end tangent is checked. A zero or invalid one falls back to a straight line
            // between the end points.
            if (!endTangent.IsValid || endTangent.SquareLength == 0 )
            {
                curve = new LineCurve(this.Bridge.startPoint, this.Bridge.endPoint);
            }
            else
            {
               // Reversed so the interpolated curve arrives at the end point against the stored
               // end tangent, instead of leaving along it.
               endTangent.Reverse();
                // Two points with degree 3 give a single cubic shaped only by the two end
                // tangents.
                curve = Curve.CreateInterpolatedCurve(new[] {this.Bridge.startPoint, this.Bridge.endPoint}, 3,
                    CurveKnotStyle.Uniform, this.Bridge.startTangent, endTangent);
            }
            
            bridgeCurve = null;

            // Creation can fail and return null, or return an invalid curve. Either way the result
            // is false and bridgeCurve stays null.
            if (curve != null)
            {
                if (curve.IsValid)
                {
                    bridgeCurve = curve;
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
