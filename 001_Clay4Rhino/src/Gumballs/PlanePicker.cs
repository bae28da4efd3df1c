/*
 * Lets the user pick a plane at a point prompt, either through command-line options or, in
 * interactive mode, by clicking one of three translucent squares drawn on the world XY, YZ and ZX
 * planes. The constructor sets up the GetPoint options and, when interactive, the square meshes
 * and outlines. PickPlane then hooks the display pipeline, loops on the prompt until a choice ends
 * it, and puts the viewport's construction plane back. OnMouseMove writes the hover flags that
 * OnPostDrawObjects highlights and that a point click turns into a plane, which is read through
 * SelectedPlane.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Gumballs
{
    internal class PlanePicker
    {
        /// <summary>
        /// One prompt reused on every pass of the PickPlane loop; its options and mouse handler are
        /// set once in the constructor.
        /// </summary>
        private readonly GetPoint getPoint;
        /// <summary>
        /// Indexes returned by AddOption, matched against OptionIndex after an Option result to
        /// tell which option was chosen.
        /// </summary>
        private readonly int optionCPlane;
        private readonly int optionWorldXY;
        private readonly int optionWorldYZ;
        private readonly int optionWorldZX;
        private readonly int optionByLine;
        private readonly int optionDynamic;
        /// <summary>
        /// Written by OnMouseMove, read by OnPostDrawObjects for highlighting and by PickPlane on a
        /// point click; two can be true at once when two planes are hit at exactly the same line
        /// parameter.
        /// </summary>
        private bool hoverXY;
        private bool hoverYZ;
        private bool hoverZX;
        /// <summary>
        /// Starts as Plane.Unset; passes of the loop that don't end it leave it unchanged, except a
        /// failed by-line pick, which resets it to Unset.
        /// </summary>
        private Plane plane;
        private Mesh meshXY;
        private Mesh meshYZ;
        private Mesh meshZX;
        /// <summary>
        /// Half the bounds diagonal, used both as the half-width of each preview square and as the
        /// in-square limit in OnMouseMove.
        /// </summary>
        private double halfSize;
        /// <summary>
        /// Cleared while an option runs its own input so the squares don't cover it, and set again
        /// before each prompt.
        /// </summary>
        private bool drawPreview;
        /// <summary>
        /// The second DisplayMaterial argument is transparency, so each colored square is mostly
        /// see-through.
        /// </summary>
        private readonly DisplayMaterial materialXY = new DisplayMaterial(Color.Blue, 0.7);
        private readonly DisplayMaterial materialYZ = new DisplayMaterial(Color.Red, 0.7);
        private readonly DisplayMaterial materialZX = new DisplayMaterial(Color.Green, 0.7);
        /// <summary>
        /// Square outlines, drawn only for the hovered plane.
        /// </summary>
        private PolyCurve curveXY;
        private PolyCurve curveYZ;
        private PolyCurve curveZX;
        /// <summary>
        /// Non-interactive runs skip the mouse handler, the preview and the display hooks, and
        /// change how by-line picks and point results behave in PickPlane.
        /// </summary>
        private RunMode runMode;
        /// <summary>
        /// Bounds only sizes the preview squares and is unused in non-interactive mode.
        /// </summary>
        public PlanePicker(BoundingBox bounds,RunMode mode = RunMode.Interactive)
        {
            plane = Plane.Unset;
            runMode = mode;
            getPoint = new GetPoint();
            getPoint.SetCommandPrompt(LocalizationGlobal.Localization.Localize.sSelect_projection_plane_);
            // Hover tracking only serves clicking on the preview squares, so it is wired only when
            // they are built.
            if (runMode == RunMode.Interactive)
            {
                getPoint.MouseMove += OnMouseMove;
            }
            // Makes the view repaint fully during the get so the squares drawn from
            // PostDrawObjects and their hover outline follow the mouse.
            getPoint.FullFrameRedrawDuringGet = true;
            optionCPlane = getPoint.AddOption(LocalizationGlobal.
                                                                                             Localization.Localize.
                                                                                             sCPlane);
            optionWorldXY = getPoint.AddOption(
                StringTable.GetString(8509));
            optionWorldYZ = getPoint.AddOption(
                StringTable.GetString(8514));
            optionWorldZX = getPoint.AddOption(
                StringTable.GetString(8519));
            optionByLine = getPoint.AddOption(
                new LocalizeStringPair(StringTable.GetString(8524),
                                       LocalizationGlobal.Localization.Localize.sSetPlaneByLine));
            optionDynamic = getPoint.AddOption(
                LocalizationGlobal.Localization.Localize.sDynamic);
            // Without this call the meshes stay null, which OnCalculateBoundingBox checks for.
            if (runMode == RunMode.Interactive)
            {
                BuildPreview(bounds);
            }
        }

        /// <summary>
        /// Holds Plane.Unset after a cancel or failed line pick; a value set here beforehand is
        /// what a point click with nothing hovered leaves in place.
        /// </summary>
        public Plane SelectedPlane
        {
            get { return plane; }
            set { plane = value; }
        }

        /// <summary>
        /// Runs the prompt loop until a choice ends it, leaving the result in SelectedPlane.
        /// Display handlers are attached here and detached after the loop, so the preview shows
        /// only during this call.
        /// </summary>
        public void PickPlane()
        {
            if (runMode == RunMode.Interactive)
            {
                DisplayPipeline.PostDrawObjects += OnPostDrawObjects;
                DisplayPipeline.CalculateBoundingBox += OnCalculateBoundingBox;
            }
            // Copy taken before the loop: by-line replaces the viewport's construction plane, and
            // this copy is both the CPlane choice and what is restored afterwards.
            Plane savedPlane =
                new Plane(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane());
            RhinoViewport viewport = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
            bool running = true;
            while (running)
            {
                // Re-enabled and redrawn on each pass so the squares come back after an option
                // that hid them failed or was cancelled.
                drawPreview = true;
                RhinoDoc.ActiveDoc.Views.Redraw();
                GetResult result = getPoint.Get();
                if (result == GetResult.Option)
                {
                    drawPreview = false;
                    RhinoDoc.ActiveDoc.Views.Redraw();
                    int optionIndex = getPoint.OptionIndex();
                    if (optionIndex == optionByLine)
                    {
                        // A plane through the world origin facing the camera, set as the
                        // construction plane so the line is drawn in the view plane.
                        Plane viewPlane = new Plane(Point3d.Origin,
                                            RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.
                                                CameraDirection);
                        if (runMode == RunMode.Interactive)
                        {
                            viewport.SetConstructionPlane(viewPlane);
                        }
                        Line line;
                        if (RhinoGet.GetLine(out line) == Result.Success)
                        {
                            if (runMode == RunMode.Interactive)
                            {
                                // X axis is the camera direction and Y the line direction, so the
                                // plane contains the line and is seen edge-on. E.g. looking down
                                // world -Z at a line along world X gives axes (0,0,-1) and
                                // (1,0,0), normal (0,-1,0): a vertical plane through the line
                                // start.
                                plane = new Plane(line.From,
                                                                              RhinoDoc.
                                                                                      ActiveDoc.Views.ActiveView.
                                                                                      ActiveViewport.
                                                                                      CameraDirection,
                                                                              line.Direction);
                                running = false;
                            }
                            else
                            {
                                // With no camera to give the second axis, a second line supplies
                                // it: origin at the first line's start, X along the first line, Y
                                // from the second line's direction.
                                Line secondLine;
                                if (RhinoGet.GetLine(out secondLine) == Result.Success)
                                {
                                    plane =
                                        new Plane(line.From, line.Direction,
                                                  secondLine.Direction);
                                    running = false;
                                }
                                else
                                {
                                    // A failed line pick resets the result but leaves running
                                    // true, so the prompt comes back.
                                    plane = Plane.Unset;
                                }
                            }
                        }
                        else
                        {
                            plane = Plane.Unset;
                        }
                    }
                    // The world options end the loop at once with a fixed world plane.
                    if (optionIndex == optionWorldXY)
                    {
                        plane = Plane.WorldXY;
                        running = false;
                    }
                    if (optionIndex == optionWorldYZ)
                    {
                        plane = Plane.WorldYZ;
                        running = false;
                    }
                    if (optionIndex == optionWorldZX)
                    {
                        plane = Plane.WorldZX;
                        running = false;
                    }
                    if (optionIndex == optionCPlane)
                    {
                        // The construction plane as it was before the loop, not a view plane set
                        // by by-line.
                        plane = savedPlane;
                        running = false;
                    }
                    // The dynamic picker runs its own input; only a successful Get ends the loop,
                    // otherwise the prompt repeats with the result unchanged.
                    if (optionIndex == optionDynamic)
                    {
                        PlanePicker2 dynamicPicker =
                            new PlanePicker2(LocalizationGlobal.Localization.Localize.
                                                                   sSelect_projection_plane_);
                        if (dynamicPicker.Get())
                        {
                            plane = dynamicPicker.Plane;
                            running = false;
                        }
                    }
                }
                else if (result == GetResult.Point)
                {
                    // When more than one flag is set the last test wins, so ZX beats YZ beats XY;
                    // with none set the result is left as it was.
                    if (hoverXY)
                    {
                        plane = Plane.WorldXY;
                    }
                    if (hoverYZ)
                    {
                        plane = Plane.WorldYZ;
                    }
                    if (hoverZX)
                    {
                        plane = Plane.WorldZX;
                    }
                    // In non-interactive mode the hover flags never change, so a point is ignored
                    // and the prompt repeats.
                    if (runMode == RunMode.Interactive)
                    {
                        running = false;
                    }
                }
                else if (result == GetResult.Cancel)
                {
                    plane = Plane.Unset;
                    running = false;
                }
                else
                {
                    // Any other result ends the loop and keeps the current plane.
                    running = false;
                }
            }
            // Runs on every exit and undoes the by-line change to the construction plane; removing
            // handlers that were never added, as in non-interactive mode, has no effect.
            viewport.SetConstructionPlane(savedPlane);
            DisplayPipeline.PostDrawObjects -= OnPostDrawObjects;
            DisplayPipeline.CalculateBoundingBox -= OnCalculateBoundingBox;
        }

        /// <summary>
        /// Builds one square on world XY and copies it onto YZ and ZX with plane-to-plane
        /// transforms, so all three share a size and are centered on the world origin.
        /// </summary>
        private void BuildPreview(BoundingBox bounds)
        {
            // E.g. bounds from (0,0,0) to (10,10,10) have a diagonal of about 17.32, giving
            // halfSize 8.66 and squares 17.32 wide, centered on the origin rather than on the
            // bounds.
            halfSize = bounds.Diagonal.Length / 2;
            Point3d corner1 = new Point3d(halfSize, halfSize, 0);
            Point3d corner2 = new Point3d(-halfSize, halfSize, 0);
            Point3d corner3 = new Point3d(-halfSize, -halfSize, 0);
            Point3d corner4 = new Point3d(halfSize, -halfSize, 0);
            curveXY = new PolyCurve();
            curveXY.Append(new Line(corner1, corner2));
            curveXY.Append(new Line(corner2, corner3));
            curveXY.Append(new Line(corner3, corner4));
            curveXY.Append(new Line(corner4, corner1));
            meshXY = new Mesh();
            meshXY.Vertices.AddVertices(new[] { corner1, corner2, corner3, corner4 });
            meshXY.Faces.AddFace(0, 1, 2, 3);
            // The same quad with reversed winding, so the square has a face pointing each way and
            // shades from either side.
            meshXY.Faces.AddFace(3, 2, 1, 0);
            meshYZ = meshXY.DuplicateMesh();
            // PlaneToPlane maps world X and Y onto the target plane's axes, so for YZ the square's
            // x and y become world y and z.
            meshYZ.Transform(Transform.PlaneToPlane(Plane.WorldXY,
                                                                                        Plane.WorldYZ));
            curveYZ = curveXY.DuplicatePolyCurve();
            curveYZ.Transform(Transform.PlaneToPlane(Plane.WorldXY, Plane.WorldYZ));
            meshZX = meshXY.DuplicateMesh();
            meshZX.Transform(Transform.PlaneToPlane(Plane.WorldXY,
                                                                                        Plane.WorldZX));
            curveZX = curveXY.DuplicatePolyCurve();
            curveZX.Transform(Transform.PlaneToPlane(Plane.WorldXY,
                                                                                     Plane.WorldZX));
        }


        /// <summary>
        /// Adds the preview meshes to the scene bounds so the view's clipping range doesn't cut off
        /// squares that reach past the model.
        /// </summary>
        private void OnCalculateBoundingBox(object sender,
                                                       CalculateBoundingBoxEventArgs
                                                           e)
        {
            // Null when no preview was built.
            if (meshXY != null)
            {
                e.IncludeBoundingBox(
                    meshXY.GetBoundingBox(false));
            }
            if (meshYZ != null)
            {
                e.IncludeBoundingBox(
                    meshYZ.GetBoundingBox(false));
            }
            if (meshZX != null)
            {
                e.IncludeBoundingBox(
                    meshZX.GetBoundingBox(false));
            }
        }


        /// <summary>
        /// Draws all three squares while drawPreview is set, then outlines the hovered ones in the
        /// selected-object color.
        /// </summary>
        private void OnPostDrawObjects(object sender,
                                                       DrawEventArgs e)
        {
            if (!drawPreview)
            {
                return;
            }
            e.Display.DrawMeshShaded(meshXY,
                                                                     materialXY);
            e.Display.DrawMeshShaded(meshYZ,
                                                                     materialYZ);
            e.Display.DrawMeshShaded(meshZX,
                                                                     materialZX);
            if (hoverXY)
            {
                e.Display.DrawCurve(curveXY,
                                                                    Rhino.ApplicationSettings.AppearanceSettings.
                                                                        SelectedObjectColor);
            }
            if (hoverYZ)
            {
                e.Display.DrawCurve(curveYZ,
                                                                    Rhino.ApplicationSettings.AppearanceSettings.
                                                                        SelectedObjectColor);
            }
            if (hoverZX)
            {
                e.Display.DrawCurve(curveZX,
                                                                    Rhino.ApplicationSettings.AppearanceSettings.
                                                                        SelectedObjectColor);
            }
        }

        /// <summary>
        /// Casts the mouse pixel into the scene and flags the preview square it hits first,
        /// clearing all flags when it hits none.
        /// </summary>
        private void OnMouseMove(object sender,
                                                       GetPointMouseEventArgs e)
        {
            Line frustumLine;
            if (e.Viewport.GetFrustumLine(e.
                                                                           WindowPoint.X,
                                                                          e.
                                                                              WindowPoint.Y, out frustumLine))
            {
                // Reversing the line makes the smallest parameter the hit nearest the viewer,
                // which the minimum below relies on.
                frustumLine.Flip();
                double paramYZ;
                double paramZX;
                double paramXY;
                // Only records whether any plane was hit; its value is not otherwise used.
                int hitIndex = -1;
                var candidates = new List<double>();
                // A missed plane keeps its Unset point, whose huge-magnitude coordinates fail the
                // halfSize test below and keep it out of the candidates.
                Point3d pointXY = Point3d.Unset;
                Point3d pointYZ = Point3d.Unset;
                Point3d pointZX = Point3d.Unset;
                if (Intersection.LinePlane(frustumLine, Plane.WorldXY, out paramXY))
                {
                    hitIndex = 0;
                    Point3d hitXY = frustumLine.PointAt(paramXY);
                    // Local coordinates on the plane, so the square test reduces to |x| and |y|
                    // within halfSize.
                    Plane.WorldXY.RemapToPlaneSpace(hitXY, out pointXY);
                }
                if (Intersection.LinePlane(frustumLine, Plane.WorldYZ, out paramYZ))
                {
                    hitIndex = 1;
                    Point3d hitYZ = frustumLine.PointAt(paramYZ);
                    Plane.WorldYZ.RemapToPlaneSpace(hitYZ, out pointYZ);
                }
                if (Intersection.LinePlane(frustumLine, Plane.WorldZX, out paramZX))
                {
                    hitIndex = 2;
                    Point3d hitZX = frustumLine.PointAt(paramZX);
                    Plane.WorldZX.RemapToPlaneSpace(hitZX, out pointZX);
                }
                if (hitIndex >= 0)
                {
                    // A hit counts only inside the square; e.g. with halfSize 5, local (3,-4) is
                    // in, while (3,6) is out.
                    if (Math.Abs(pointXY.X) <= halfSize)
                    {
                        if (Math.Abs(pointXY.Y) <= halfSize)
                        {
                            candidates.Add(paramXY);
                        }
                    }
                    if (Math.Abs(pointYZ.X) <= halfSize)
                    {
                        if (Math.Abs(pointYZ.Y) <= halfSize)
                        {
                            candidates.Add(paramYZ);
                        }
                    }
                    if (Math.Abs(pointZX.X) <= halfSize)
                    {
                        if (Math.Abs(pointZX.Y) <= halfSize)
                        {
                            candidates.Add(paramZX);
                        }
                    }
                    if (candidates.Count > 0)
                    {
                        // E.g. the ray crosses XY at parameter 0.3 and YZ at 0.7, both inside
                        // their squares: nearest is 0.3, so only hoverXY is set.
                        double nearest = candidates.Min(value => value);
                        // Exact equality works because nearest is copied from one of these same
                        // parameters.
                        if (paramXY == nearest)
                        {
                            hoverXY = true;
                        }
                        else
                        {
                            hoverXY = false;
                        }
                        if (paramYZ == nearest)
                        {
                            hoverYZ = true;
                        }
                        else
                        {
                            hoverYZ = false;
                        }
                        if (paramZX == nearest)
                        {
                            hoverZX = true;
                        }
                        else
                        {
                            hoverZX = false;
                        }
                        return;
                    }
                }
            }
            // Reached when there is no frustum line, no plane hit or no hit inside a square, so
            // nothing stays highlighted.
            hoverXY = false;
            hoverYZ = false;
            hoverZX = false;
        }
    }
}
