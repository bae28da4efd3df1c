/*
 * Builds a shell from the faces selected on the first chosen clay object and previews it live. The
 * user adjusts the thickness with a one-axis gumball or the command line, and the result then
 * replaces the original. RunCommand converts the selection to faces, hides the source object and
 * runs ClayCutOperation once. It then loops on command-line input, rerunning the operation and
 * rebuilding _shellMesh after each option or gumball change. While ToggleDraw(true) is in effect,
 * the display pipeline handlers draw _shellMesh and add its bounding box. Gumball drags reach the
 * loop because doOnGdChange posts a custom message. OnEndCommand rebuilds _shellMesh from the last
 * _shellResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.Display;
using Rhino.UI;

using HotKeysDefinition;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Clay4Rhino.Gumballs;
using Gumballs;

using ClayKernel;
using LocalizationGlobal.Localization;
using Clay = ClayKernel.Geometry.Clay;

namespace Clay4Rhino.Commands.Edition
{
    [System.Runtime.InteropServices.Guid("a016ce11-fcae-492e-a44e-b255155fbecc")]
    [HotKeysDefinition.HotKeysDefinition("3BCBE8D1-0C75-4993-AF7F-B34F629C68BE", DefaultModes.edition, UiCategory.Finishing, 11, typeof(ClayooShellCommand), nameof(Hotkey), nameof(HotkeyIcon), nameof(HotkeyTitle), System.Windows.Forms.Keys.G)]
    public sealed class ClayooShellCommand : ClayBaseCommand<ClayBaseViewModel>
    {
        // The one and only instance of this command
        private static ClayooShellCommand _instance;
        public static ClayooShellCommand Instance { get { return _instance; } }

        /// <summary>
        /// Last output of the shell operation; OnEndCommand rebuilds the preview from it.
        /// </summary>
        private ComputeResult _shellResult;
        private ClayObjectBase _clayObj;
        private ClayKernel.Geometry.Clay _clayMesh;
        /// <summary>
        /// Created only in interactive mode and null in scripted runs; the Enter branch of the loop
        /// uses this to decide how to finish.
        /// </summary>
        private Gumball1D2way _gumball;
        /// <summary>
        /// Smooth level copied from the first selected object and passed to every rebuild of the
        /// shell mesh.
        /// </summary>
        private int _bc;
        /// <summary>
        /// One duplicated attribute set, assigned to each rebuilt preview mesh inside the loop and
        /// in OnEndCommand.
        /// </summary>
        private Rhino.DocObjects.ObjectAttributes _objAttr;
        private ClayObjectBase _shellMesh;
        /// <summary>
        /// Current shell distance. It starts at 1, and the Enter branch compares against that
        /// starting value.
        /// </summary>
        private double _d = 1d;

        public ClayooShellCommand()
        {
            _instance = this;
        }

        public override string EnglishName
        {
            get
            {
                return Common._ClayShell;
            }
        }

        public override string LocalName
        {
            get
            {
                return Localize._ClayShell;
            }
        }

        public override bool MandatoryEdit
        {
            get
            {
                return true;
            }
        }
        public static void Hotkey()
        {
            App.RunScriptHelper.Run("!_" + Common._ClayShell, true);
        }

        public static string HotkeyTitle(System.Guid guid)
        {
            return Localize.cShell;
        }

        public static System.Drawing.Bitmap HotkeyIcon(System.Guid guid)
        {
            return ImageResources.ICO_CLAYOO_EDITION_SHELL;
        }

        /// <summary>
        /// Processes the face selection of the clay mesh and builds the shell interactively.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            // Ensures the selection mode is one the shell supports
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Face)
            {
                // Any mode other than Face or InitialState is reset to InitialState, so the shell
                // works either on faces directly or on a selection resolved to faces below.
                if (SelectionCallback.Instance.SelectionMode != SelectionMode.InitialState)
                    SelectionCallback.Instance.SelectionMode = SelectionMode.InitialState;
            }

            // Get previously selected Clay objects list
            List<ClayObjectBase> selObjs = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            Dictionary<Guid, ObjectSelectionState> selection;

            // Pick Clay objects if nothing is selected
            if (selObjs.Count == 0)
            {
                // The prompt asks for faces in Face mode and for a whole object otherwise.
                if (!DocumentTools.PickObjects(SelectionCallback.Instance.SelectionMode == SelectionMode.Face ? Localize.sSelect_faces : Localize.sSelect_a_Clayoo_Object, SelectionCallback.Instance.SelectionMode, out selection, 0, 0))
                {
                    Dispose();
                    return Result.Nothing;
                }

                // Fills selObjs from the pick, because later steps read selObjs[0] for attributes,
                // smooth level and the replace.
                foreach (ObjectSelectionState CObj in selection.Values)
                    selObjs.Add(CObj.ClayObjectSelected);
            }
            else
            {
                // Builds selection states from the objects that were already selected, so both
                // paths hand the same structure to the code below.
                selection = ObjectSelectionState.CreateSelectionStates(selObjs);
            }

            // Only the first entry in the selection is shelled; any other selected objects are
            // ignored.
            _clayObj = selection.ElementAt(0).Value.ClayObjectSelected;
            List<int> selFaces = selection.ElementAt(0).Value.DocumentSelection;
            // With no faces there is nothing to offset, so the command fails.
            if (selFaces.Count == 0)
            {
                Dispose();
                return Result.Failure;
            }
            _clayMesh = _clayObj.PrimitiveClay;
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Face)
            {
                // Outside Face mode, the selection is first resolved for the current mode and then
                // expanded to face indices. Either step's error message is printed and ends the
                // command.
                ClayMeshing.SelectionState faceSelection = ClayMeshing.BitArrayHelpers.ResolveSelection(_clayMesh, SelectionCallback.Instance.SelectionMode, selFaces);
                if (faceSelection.HasError)
                {
                    RhinoApp.WriteLine(faceSelection.ErrorMessage);
                    Dispose();
                    return Result.Failure;
                }

                ClayMeshing.SelectionState finalFaceSelection = ClayMeshing.BitArrayHelpers.ExpandToMode(_clayMesh, SelectionMode.Face, faceSelection.Indices, false);
                if (finalFaceSelection.HasError)
                {
                    RhinoApp.WriteLine(finalFaceSelection.ErrorMessage);
                    Dispose();
                    return Result.Failure;
                }
                selFaces = finalFaceSelection.Indices;
            }

            // hide the current object when shell is activated, so that the shell can be seen better.
            bool hideRes = doc.Objects.Hide(_clayObj, true);

            // The operation receives the mesh and faces once. Each run's parameters are passed
            // through ExecuteWith as distance, model tolerance and the Borders Filled flag, where
            // false means Regular.
            var shellSolver = new ClayMeshing.ClayCutOperation(_clayMesh, selFaces);

            // in the current version of the shell, the result of the preview calculation is the same as the real one
            // therefore, we calculate it only once
            bool shellRes = shellSolver.ExecuteWith(new object[] { _d, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, false });

            // Compute the display after the go() method, because go() changes the Status value.
            shellSolver.Execute();
            // The output is read only after Execute, which is what produces it.
            _shellResult = shellSolver.Output;

            if (_shellResult.HasError)
            {
                // The source object was hidden above, so it is shown again before the command
                // gives up.
                doc.Objects.Show(selObjs[0].Id, true);
                RhinoApp.WriteLine(_shellResult.ErrorMessage);
                Dispose();
                return Result.Nothing;
            }

            // Set material to fit to the original mesh
            _bc = selObjs[0].SmoothLevel;
            // Attributes are duplicated so the preview and final shell carry the original's
            // material without sharing its attribute object.
            _objAttr = selObjs[0].Attributes.Duplicate();

            _shellMesh = ClayMeshBuilder.CreateClayObject(_shellResult.Clays[0], SelectionCallback.Instance.DominantVisualization, _bc, null);
            _shellMesh.Attributes = selObjs[0].Attributes.Duplicate();

            Point3d gumBasePt = new Point3d();
            Vector3f gumBaseDir;
            // A fresh visit stamp is taken before each of the two face queries below.
            uint clayId = _clayMesh.NextVisitStamp();
            
            // Only interactive runs get a gumball, placed at the first selected face's center and
            // pointing along its normal.
            if (mode == RunMode.Interactive)
            {
                // place the gumball on the first selected face, along its normal.
                gumBaseDir = _clayMesh.GetFaceNormal(selFaces[0], clayId, false);
                clayId = _clayMesh.NextVisitStamp();
                gumBasePt = new Point3d(_clayMesh.GetFaceCenter(selFaces[0], clayId));
            
                InitGumball(gumBasePt, gumBaseDir, _d);
            }
            doc.Views.Redraw();
            // Hooks the preview into the display pipeline; every later exit calls
            // ToggleDraw(false) to unhook it.
            ToggleDraw(true);

            InitCommandLine(Localize.sDefine_shell_distance);

            // hide gumball
            GumballController.GetCurrent().SetEnabled(false, default(Plane));
            // The global gumball and selection are turned off while the shell is being edited.
            // Both the cancel path and the normal exit turn them back on.
            SelectionCallback.Instance.IsSelectionActive = false;
            doc.Views.Redraw();

            // the shell breaks the symmetry
            if (_clayObj.GetSymmetryInfo().HasSymmetry)
            {
                // Shelling changes the mesh so that any existing symmetry no longer holds.
                SelectionCallback.Instance.SymmetryBroken = true;
            }

            // Off shows Regular and on shows Borders Filled; the current value is passed as the
            // third operation parameter.
            OptionToggle shellModeOption = new OptionToggle(false, new LocalizeStringPair(Common.sRegular, ToCommandLineName(Localize.sRegular)), new LocalizeStringPair(Common.sBordersFilled, ToCommandLineName(Localize.sBorders_Filled)));
            while (true)
            {
                // Options are rebuilt on every pass so the distance shown always starts from the
                // current _d.
                _commandLine.ClearCommandOptions();
                var currentDist = new OptionDouble(_d);
                _commandLine.AddOptionDouble(new LocalizeStringPair(Common.sDistance, ToCommandLineName(Localize.sDistance)), ref currentDist);
                _commandLine.AddOptionToggle(new LocalizeStringPair(Common.sShellMode, ToCommandLineName(Localize.sShellMode)), ref shellModeOption);

                Rhino.Input.GetResult res = _commandLine.Get();

                // A distance that changed by more than 0.001 is stored and moved onto the gumball.
                // For example, _d = 1 and typed 2.5 gives a difference of 1.5, so _d becomes 2.5.
                // Otherwise the mode toggle was clicked and the operation reruns. Either way,
                // control falls through to the update at the end of the loop.
                if (res == Rhino.Input.GetResult.Option)
                {
                    // Manual update of the distance.
                    if (Math.Abs(currentDist.CurrentValue - currentDist.InitialValue) > 0.001)
                    {
                        _d = currentDist.CurrentValue;
                        if (_gumball != null)
                            _gumball.Distance = _d;
                    }
                    else
                    {
                        shellSolver.ExecuteWith(new object[] { _d, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, shellModeOption.CurrentValue });
                        bool sharedPreview = shellSolver.Execute();
                    }
                    // there is an option to continue
                }
                else if (res == Rhino.Input.GetResult.Cancel)
                {
                    // Cancel undoes the setup: it shows the original, removes the preview hooks,
                    // disables the local gumball and restores the global gumball and selection. It
                    // leaves the document unchanged.
                    Rhino.RhinoDoc.ActiveDoc.Objects.Show(_clayObj.Id, true);
                    ToggleDraw(false);

                    // Clear Gumball.
                    if (_gumball != null)
                        _gumball.Enabled = false;

                    // update status of gumball.
                    GumballController.GetCurrent().SetEnabled(true, default(Plane));
                    SelectionCallback.Instance.IsSelectionActive = true;

                    Dispose();
                    return Rhino.Commands.Result.Nothing;
                }
                else if (res == Rhino.Input.GetResult.CustomMessage)
                {
                    // The custom message carries the gumball distance posted by doOnGdChange.
                    _d = (double)_commandLine.CustomMessage();
                    currentDist.CurrentValue = _d;
                }
                else if (res == Rhino.Input.GetResult.Nothing)
                {
                    // Scripted, there is no gumball: Enter ends with the shell.
                    if (_gumball == null)
                        break;

                    // Clear the gumball manipulators.
                    if (_d == 1d)
                    {
                        // Copies currentDist back into _d and the gumball. Both branches then
                        // disable the gumball and end the loop, keeping the last computed shell.
                        _d = currentDist.CurrentValue;
                        _gumball.Distance = _d;
                        _gumball.Enabled = false;
                        break;
                    }

                    // there is NO other option to continue.
                    _gumball.Enabled = false;
                    break;
                }

                // update the display
                shellSolver.ExecuteWith(new object[] { _d, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, shellModeOption.CurrentValue });
                // Each pass that neither returns nor breaks ends here. The operation has just
                // received the current distance, tolerance and mode, and Execute recomputes the
                // output.
                shellSolver.Execute();
                _shellResult = shellSolver.Output;

                // On an error the previous _shellMesh stays as the preview and the loop keeps
                // asking for input.
                if (_shellResult.HasError)
                {
                    RhinoApp.WriteLine(_shellResult.ErrorMessage);
                }
                else
                {
                    // compute the display.
                    _shellMesh = ClayMeshBuilder.CreateClayObject(_shellResult.Clays[0], SelectionCallback.Instance.DominantVisualization, _bc, null);
                    // Every rebuilt preview shares the single duplicated attribute set.
                    _shellMesh.Attributes = _objAttr;
                    doc.Views.Redraw();
                }
            }

            // show the original object again.
            bool showRes = doc.Objects.Show(selObjs[0].Id, true);

            // replace the original object with the shell.
            if (_shellMesh != null)
            {
                // The original is shown again first and then replaced in its document slot by the
                // last built shell mesh.
                bool cloneShellRes = doc.Objects.Replace(new ObjRef(selObjs[0].Id), _shellMesh);
            }

            // Removes the preview hooks and re-enables selection on the successful path.
            ToggleDraw(false);
            SelectionCallback.Instance.IsSelectionActive = true;
            Dispose();
            return Rhino.Commands.Result.Success;
        }
        /// <summary>
        /// Rebuilds the preview mesh from the stored result when it holds at least one clay.
        /// </summary>
        protected override void OnEndCommand(object sender, EventArgs e)
        {
            // rebuild the shell from the last result.
            if (_shellResult != null)
            {
                // Post process the shell.
                // Why ? Because the event is not triggered if the user valid the command by ENTER key or RIGHT
                // clic, so the bake mesh function is not called, and the mesh not updated.
                if (_shellResult.Clays.Any())
                {
                    _shellMesh = ClayMeshBuilder.CreateClayObject(_shellResult.Clays[0], SelectionCallback.Instance.DominantVisualization, _bc, null);
                    _shellMesh.Attributes = _objAttr;
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
            }
        }
        /// <summary>
        /// Creates the one-axis gumball at basePt along the face normal. Its changes are routed to
        /// doOnGdChange before it is enabled and given the starting distance.
        /// </summary>
        private void InitGumball(Point3d basePt, Vector3f planeNormal, double distance)
        {
            _gumball = new Gumball1D2way(basePt, (Vector3d)planeNormal);
            _gumball.OnChange += new EventHandler(doOnGdChange);
            _gumball.Enabled = true;
            _gumball.Distance = distance;
        }

        /// <summary>
        /// Adds or removes the three pipeline handlers as a group. A call with true must be matched
        /// by a call with false, or the handlers keep drawing and sizing the preview after the
        /// command ends.
        /// </summary>
        private void ToggleDraw(bool on)
        {
            if (on)
            {
                DisplayPipeline.CalculateBoundingBox += Pipeline_CalculateBoundingBox;
                DisplayPipeline.PostDrawObjects += Pipeline_PostDrawObjects;
                DisplayPipeline.CalculateBoundingBoxZoomExtents += Pipeline_CalculateBoundingBoxZoomExtents;
            }
            else
            {
                DisplayPipeline.CalculateBoundingBox -= Pipeline_CalculateBoundingBox;
                DisplayPipeline.PostDrawObjects -= Pipeline_PostDrawObjects;
                DisplayPipeline.CalculateBoundingBoxZoomExtents -= Pipeline_CalculateBoundingBoxZoomExtents;
            }
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
        /// <summary>
        /// Draws the current preview shell, if one has been built, after the document objects.
        /// </summary>
        private void Pipeline_PostDrawObjects(object sender, DrawEventArgs e)
        {
            _shellMesh?.DrawPreview(e);
        }
        /// <summary>
        /// Adds the preview's box so that zoom extents frame the shell as well as the hidden
        /// original.
        /// </summary>
        private void Pipeline_CalculateBoundingBoxZoomExtents(object sender, CalculateBoundingBoxEventArgs e)
        {
            if (_shellMesh != null)
                e.IncludeBoundingBox(_shellMesh.MeshGeometry.GetBoundingBox(true));
        }
        /// <summary>
        /// Adds the preview's box to the view bounds so the drawn shell is not clipped.
        /// </summary>
        private void Pipeline_CalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e)
        {
            if (_shellMesh != null)
                e.IncludeBoundingBox(_shellMesh.MeshGeometry.GetBoundingBox(true));
        }

        /// <summary>
        /// Active when the gumball is update by the mouse.
        /// </summary>
        private void doOnGdChange(object sender, EventArgs e)
        {
            // Posting the distance makes _commandLine.Get return CustomMessage in RunCommand's
            // loop, which stores the distance and recomputes the shell.
            GetBaseClass.PostCustomMessage(_gumball.Distance);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
    }
}
