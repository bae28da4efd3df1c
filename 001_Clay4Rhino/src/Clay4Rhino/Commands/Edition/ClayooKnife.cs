/*
 * Cuts the clay objects returned by DocumentTools.GetObjects with a plane the user defines, then
 * replaces each object that cuts without error by its cut result. RunCommand takes either a
 * named-plane option or two picked points; for points, both are projected onto a plane facing the
 * camera, and the cut plane is built from the second point, the projected line between the points
 * and the view ray under the mouse. The cut extent is the projected line length, or
 * double.MaxValue for a named plane. For symmetric objects the plane is mapped into the mirrored
 * component the cut touches, and symmetry is dropped when no single component matches. _firstPoint
 * is shared between the first pick and the handler that draws the rubber-band line during the
 * second pick.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Clay4Rhino;
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.Commands;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using System.Collections;
using System.Runtime.InteropServices;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Clay4Rhino.Commands.Edition
{
    /// <summary>
    /// Knife command: cuts clay objects with a plane.
    /// </summary>
    [Guid("98e0d93c-61cc-4974-9766-f70ae36bcadf")]
    [HotKeysDefinition.HotKeysDefinition("F99D7531-0718-456D-A8DF-DFA1F67ED9D0", HotKeysDefinition.DefaultModes.NoKey, HotKeysDefinition.UiCategory.Edition, 12, typeof(ClayooKnife), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.K, Keys.None)]
    public sealed class ClayooKnife : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Initializes this command.
        /// </summary>
        public ClayooKnife()
        {
            // Set singleton
            Instance = this;
        }

        /// <summary>The only instance of this command.</summary>
        private static ClayooKnife Instance;

        /// <summary>
        /// Hotkey builds its scripted command string from this name.
        /// </summary>
        public override string EnglishName
        {
            get { return Localization.Common._ClayKnife; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClayKnife; }
        }

        public override bool MandatoryEdit
        {
            get { return true; }
        }

        /// <summary>
        /// Relies on Instance having been set by the constructor; in Rhino's script syntax "_"
        /// selects the English command name and "-" the command-line form.
        /// </summary>
        public static void Hotkey()
        {
            RunScriptHelper.Run("_-"+ClayooKnife.Instance.EnglishName, true, "");
        }
        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_EDITION_KNIFE;
        }
        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cKnife;
        }

        /// <summary>
        /// Set by the first pick and read by PlaneGetSecondPointOnDynamicDraw while the second
        /// point is picked; it keeps its value between runs.
        /// </summary>
        Point3d _firstPoint;

        /// <summary>
        /// Processes command input.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //OPEN BASE COMMAND INTERFACE
            if (base.RunCommand(doc, mode) != Result.Success) return Result.Failure;
            // Verify if there is clay geometry
            var clayObjects = DocumentTools.GetObjects<ClayObjectBase>(true,true);
            // Dispose is called on every exit path once the base run has succeeded.
            if (clayObjects.Count == 0)
            {
                Dispose();
                return Result.Nothing;
            }

            //
            //Getting plane
            //
            GetPoint plane_pt_gp = new GetPoint();
            plane_pt_gp.SetCommandPrompt(Localization.Localize.sSelect_line_inital_point);
            plane_pt_gp.ConstrainToTargetPlane();
            // Enter with no pick returns Nothing, which is handled like Cancel.
            plane_pt_gp.AcceptNothing(true);
            int cplane_option = plane_pt_gp.AddOption("CPlane");
            int wxy_option = plane_pt_gp.AddOption("WorldXY");
            int wyz_option = plane_pt_gp.AddOption("WorldYZ");
            int wzx_option = plane_pt_gp.AddOption("WorldZX");

            bool return_canceled = false;
            Rhino.Geometry.Plane custom_plane = Plane.Unset;
            double infinite_distance = 0.0;

            GetResult result = plane_pt_gp.Get();

            if(result==GetResult.Nothing || result==GetResult.Cancel)
            {
                return_canceled = true;
            }
            else if(result==GetResult.Option)
            {
                // An unmatched option index marks the run as cancelled; the plane is then rejected
                // by the validity check below.
                int index = plane_pt_gp.OptionIndex();
                if (index == cplane_option) custom_plane = doc.Views.ActiveView.ActiveViewport.ConstructionPlane();
                else if (index == wxy_option) custom_plane= Rhino.Geometry.Plane.WorldXY;
                else if (index == wyz_option) custom_plane = Rhino.Geometry.Plane.WorldYZ;
                else if (index == wzx_option) custom_plane = Rhino.Geometry.Plane.WorldZX;
                else return_canceled = true;
                // A standard plane has no picked extent, so the slice distance is made unbounded
                // and starts far behind the origin: the cut spans the whole plane.
                infinite_distance = double.MaxValue;
                custom_plane.Origin -= custom_plane.XAxis * (infinite_distance / 2);
            }
            else
            {
                _firstPoint = plane_pt_gp.Point();
                GetPoint plane_pt_gp_second = new GetPoint();
                plane_pt_gp_second.SetCommandPrompt(Localization.Localize.sSelect_line_end_point);
                plane_pt_gp_second.ConstrainToTargetPlane();
                // The second pick must be a real point, so Enter cannot end this prompt with
                // Nothing.
                plane_pt_gp_second.AcceptNothing(false);
                plane_pt_gp_second.DynamicDraw += PlaneGetSecondPointOnDynamicDraw;
                GetResult result_second = plane_pt_gp_second.Get();
                if (result_second != GetResult.Nothing && result_second != GetResult.Cancel)
                {
                    // Projecting onto a plane whose normal is the camera direction removes depth,
                    // so vecKnife is the line as seen on screen; e.g. picks (0,0,5) and (10,0,0)
                    // seen from straight above give vecKnife (-10,0,0) and an extent of 10.
                    Plane camPlane = new Plane(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraLocation, RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraDirection);
                    Point3d secondpoint = plane_pt_gp_second.Point();
                    Transform camXform = Transform.PlanarProjection(camPlane);
                    Point3d firstPoint2 = new Point3d(_firstPoint); firstPoint2.Transform(camXform);
                    Point3d secondPoint2 = new Point3d(secondpoint); secondPoint2.Transform(camXform);
                    Vector3d vecKnife = firstPoint2 - secondPoint2;
                    infinite_distance = firstPoint2.DistanceTo(secondPoint2);
                    Line camDir;
                    // The view ray under the current mouse position is the plane's second
                    // direction, so the cut contains the drawn line and runs straight into the
                    // screen.
                    System.Drawing.Point point = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ScreenToClient(Control.MousePosition);
                    bool res=RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetFrustumLine(point.X, point.Y, out camDir);
                    // The origin is the second point and the X axis points back toward the first,
                    // so the extent runs along X from the origin.
                    custom_plane = new Plane(secondpoint, vecKnife, camDir.Direction);
                }
                else
                {
                    return_canceled = true;
                }
            }
            //END OF INITIAL USER INPUT
            //
            if (return_canceled || !custom_plane.IsValid)
            {
                Dispose();
                return Result.Nothing;
            }

            //
            //Now iterating over input
            //
            foreach (ClayObjectBase co in clayObjects)
            {
                SymmetryInfoV2 symmetryInfo = co.GetSymmetryInfo();
                Clay clayObject = co.GetClay();
                // Each object starts from the picked plane, so a symmetry mapping for one object
                // does not carry over to the next.
                Plane cutPlane = custom_plane;
                if (symmetryInfo.HasSymmetry)
                {
                    BitArray newSelectionBitArray;
                    BitArray selectionBitArrayPositive;
                    int[] components;
                    Point3d[] vectorCenters;

                    // Only the positive-side selection is used here, to find which mirrored
                    // component the cut falls in.
                    ClayMeshing.ClayCutter.ComputeCutEdges(co.PrimitiveClay, custom_plane, infinite_distance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out newSelectionBitArray, out selectionBitArrayPositive, out components, out vectorCenters);
                    int numComponent = findSymmetryComponent(clayObject, symmetryInfo, selectionBitArrayPositive);
                    
                    if (numComponent == -1)
                    {
                        // Without a single matching component the object is cut as plain primitive
                        // clay, rebuilt without symmetry, and the broken state is flagged on
                        // SelectionCallback.
                        clayObject = co.PrimitiveClay;
                        symmetryInfo = null;
                        SelectionCallback.Instance.SymmetryBroken = true;
                    }
                    else
                    {
                        // The plane is moved into the matching component's frame for this object
                        // only; each object starts from the picked plane.
                        cutPlane = translateExtrusionVector(custom_plane, symmetryInfo, numComponent);
                    }
                }
                var solutionFinal = ClayMeshing.ClayCutter.CutMesh(cutPlane, infinite_distance, clayObject, 0.001);
                // An error without intersection leaves that object unchanged and the loop
                // continues; an error after intersection ends the whole command with Failure,
                // keeping any objects already replaced.
                if (solutionFinal.HasError)
                {
                    if (solutionFinal.WasIntersected)
                    {
                        RhinoApp.WriteLine(solutionFinal.ErrorMessage);
                        Dispose();
                        return Result.Failure;
                    }
                }
                else
                {
                    // Only the first resulting clay is used; the source attributes are copied so
                    // the replacement keeps its layer and other properties.
                    var clayOutput = ClayMeshBuilder.CreateClayObject(solutionFinal.Clays[0], SelectionCallback.Instance.DominantVisualization, ClaySettings.SmoothLevel, symmetryInfo);
                    clayOutput.Attributes = co.Attributes.Duplicate();
                    RhinoDoc.ActiveDoc.Objects.Replace(new Rhino.DocObjects.ObjRef(co.Id), clayOutput);
                }
            }

            Dispose();
            // result is the first prompt's result, a point or an option, since both cancel paths
            // have already returned.
            return GetCommandResult(result);
        }

        /// <summary>
        /// Plane is a value type, so the transform changes only this copy, which is returned; the
        /// caller's plane is untouched.
        /// </summary>
        private Plane translateExtrusionVector(Plane ExtrusionVector, SymmetryInfoV2 symmetryInfo, int numComponent)
        {
            var transformations = symmetryInfo.GetMirrorTransforms(false);
            bool result=ExtrusionVector.Transform(transformations[numComponent]);
            return ExtrusionVector;
        }

        // Returns the symmetry component holding the selection, or -1 if none is found
        private int findSymmetryComponent(Clay clayObject, SymmetryInfoV2 symmetryInfo, BitArray selectionBitArray)
        {
            // A null map, or one with more than one set, yields -1; otherwise the first key is the
            // component index.
            var solution = ClayMeshing.SymmetrySelector.BuildSymmetryMap(ClayMeshing.BitArrayHelpers.ToIndexList(selectionBitArray), ClayKernel.SelectionMode.Single, symmetryInfo, clayObject);
            if (solution != null && solution.HasSingleSet())
                return solution.GetKeyList()[0];
            return -1;
        }

        /// <summary>
        /// Redraws a black line from the stored first point to the cursor on each dynamic draw of
        /// the second pick.
        /// </summary>
        void PlaneGetSecondPointOnDynamicDraw(object sender, GetPointDrawEventArgs e)
        {
            Line ln = new Line(_firstPoint, e.CurrentPoint);
            e.Display.DrawLine(ln, Color.Black);
        }
    }
}
