/*
 * Scales geometry with a gumball in Rhino viewports. It draws three axis handles and a
 * uniform-scale handle, tracks which one the mouse is over, and while dragging it moves a user
 * copy of the grabbed handle along a guide line toward the mouse ray. GetTransform turns the ratio
 * of the user point's and the reference handle's distances from the plane origin into a scale
 * about the plane, on one, two or all three axes depending on the drag mode. Reference handles are
 * stored per viewport id and read for the active viewport, so Compute, which runs on each overlay
 * draw, must have filled the uniform handle before hover, drag or transform code reads it. A
 * mouse-down picks the mode, Drag updates the user points and raises change events, and a
 * double-click dialog can instead set a user point from a typed factor.
 */
using System;
using System.Windows.Forms;
using Clay4Rhino.Gumballs;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

namespace Gumballs
{
   internal class AxisGumball : PlanarArrowGumball
   {
      /// <summary>
      /// Positions the user has dragged to, or typed, for each handle; Drag resets all of them to
      /// Point3d.Unset before setting the one being dragged, so only the active handle ever holds a
      /// real point. _pointPicked is the point returned by BeginDragging and is used as the
      /// reference point for the planar modes.
      /// </summary>
      private Point3d _pointX_User, _pointY_User, _pointZ_User, _pointNormal_User, _pointXy_User, _pointYz_User, _pointZx_User, _pointPicked;

      /// <summary>
      /// Position of the uniform-scale handle per viewport id, refilled by Compute on every overlay
      /// draw; indexing it for a viewport that has not been drawn yet throws KeyNotFoundException.
      /// </summary>
      private System.Collections.Generic.Dictionary<Guid, Point3d> _pointNormalDictionnary;

      /// <summary>
      /// Selects which branch GetTransform, GetDragDistance and MoveHandle follow; it starts as
      /// None and is set on mouse-down from BeginDragging.
      /// </summary>
      private DragMode _gumballMode;
      public AxisGumball(Plane plane) : base(plane)
      {
         _gumballMode = DragMode.None;
         // Base-class flag that is set for every instance of this class.
         _scaleDlg = true;

         _pointNormalDictionnary = new System.Collections.Generic.Dictionary<Guid, Point3d>();

         // Built here after the dictionary exists, so the base meshes are ready before the first
         // draw.
         BuildArrowMesh();
      }

      internal DragMode Mode
      {
         get
         {
            return _gumballMode;
         }
         set
         {
            _gumballMode = value;
         }
      }

      protected override bool OnGumball
      {
         get
         {
            // Keeps the gumball counted as active for the whole drag, even when the cursor leaves
            // the handle.
            return (base.OnGumball || IsDragging);
         }
      }

      internal override bool HasPlaneChanged()
      {
         // Any non-identity result counts as a change; in None mode GetTransform returns
         // Transform.Unset, which does not equal the identity.
         var transform = GetTransform();
         return (!transform.Equals(
            Transform.Identity));
      }

      /// <summary>
      /// Returns the transformation associated with the current scale.
      /// </summary>
      /// <returns>Transform of geometry under scale.</returns>
      public override Transform GetTransform()
      {
         // Each case pairs the reference handle for the active viewport with the user point and
         // chooses the axes that scale, so Normal scales uniformly and XY, YZ and ZX scale two
         // axes. The planar cases go through the mesh overload, so a missing plane mesh yields
         // Transform.Unset.
         switch (_gumballMode)
         {
            case DragMode.X:
               return ComputeScale(_pointX[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id],
                  _pointX_User, true, false, false);
            case DragMode.Y:
               return ComputeScale(_pointY[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id],
                  _pointY_User, false, true, false);
            case DragMode.Z:
               return ComputeScale(_pointZ[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id],
                  _pointZ_User, false, false, true);
            case DragMode.Normal:
               return ComputeScale(
                  _pointNormalDictionnary[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id],
                  _pointNormal_User, true, true, true);
            case DragMode.XY:
               return ComputeScale(XyPlaneMeshes[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id],
                  _pointPicked, _pointXy_User, true, true, false);
            case DragMode.YZ:
               return ComputeScale(YzPlaneMeshes[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id],
                  _pointPicked, _pointYz_User, false, true, true);
            case DragMode.ZX:
               return ComputeScale(ZxPlaneMeshes[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id],
                  _pointPicked, _pointZx_User, true, false, true);
         }
         // Reached in None mode.
         return Transform.Unset;
      }

      /// <summary>
      /// Returns the signed length of the offset from the reference handle to the user point and
      /// hands back that offset through zoneDrag. For an axis mode the sign is the sign of the dot
      /// product with that axis; with the X axis (1,0,0), a reference at (10,0,0) and a user point
      /// at (7,0,0) the offset is (-3,0,0) and the result is -3. The planar and Normal modes keep
      /// vAxis at 1, so their result is never negative.
      /// </summary>
      public double GetDragDistance(out Vector3d zoneDrag)
      {
         // Default used in None mode, where the result is the length of the plane's X axis.
         zoneDrag = new Vector3d(_plane.XAxis);

         var vAxis = 1.0;

         switch (_gumballMode)
         {
            case DragMode.X:
               zoneDrag = _pointX_User - _pointX[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id];
               // Dot product of the plane axis and the offset; only its sign is used, and a value
               // of exactly 0 makes the result negative (or -0 for a zero offset).
               vAxis = _plane.XAxis.X * zoneDrag.X + _plane.XAxis.Y * zoneDrag.Y + _plane.XAxis.Z * zoneDrag.Z;
               break;
            case DragMode.Y:
               zoneDrag = _pointY_User - _pointY[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id];
               vAxis = _plane.YAxis.X * zoneDrag.X + _plane.YAxis.Y * zoneDrag.Y + _plane.YAxis.Z * zoneDrag.Z;
               break;
            case DragMode.Z:
               zoneDrag = _pointZ_User - _pointZ[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id];
               vAxis = _plane.ZAxis.X * zoneDrag.X + _plane.ZAxis.Y * zoneDrag.Y + _plane.ZAxis.Z * zoneDrag.Z;
               break;
            case DragMode.Normal:
               // A user point within 0.1 of the origin is nudged by 0.1 on each coordinate before
               // the offset is taken; this writes to the field, so the change persists after the
               // call.
               if (_plane.Origin.DistanceTo(_pointNormal_User) <= 0.1)
               {
                  _pointNormal_User.X += 0.1;
                  _pointNormal_User.Y += 0.1;
                  _pointNormal_User.Z += 0.1;
               }
               zoneDrag = _pointNormal_User - _pointNormalDictionnary[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id];
               break;
            case DragMode.XY:
               zoneDrag = _pointXy_User - XyPlaneOrigins[
                  RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id];
               break;
            case DragMode.YZ:
               zoneDrag = _pointYz_User - YzPlaneOrigins[
                  RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id];
               break;
            case DragMode.ZX:
               zoneDrag = _pointZx_User - ZxPlaneOrigins[
                  RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id];
               break;
         }

         // Only the sign comes from vAxis; the magnitude is always the full offset length,
         // including any part that is not along the axis.
         return vAxis > 0 ? zoneDrag.Length : -zoneDrag.Length;
      }

      /// <summary>
      /// Rebuilds the active user point from the reference handle plus a translation, the inverse
      /// of GetDragDistance. Axis modes move along the plane axis by the signed distance, for
      /// example a reference at (10,0,0) and distance -3 on X give (7,0,0). The Normal and planar
      /// modes move along the normalised zoneDrag.
      /// </summary>
      public void MoveHandle(Vector3d zoneDrag, double distance)
      {
         // Unitize normalises this local copy in place, so in the planar and uniform cases distance is
         // a distance along the drag direction.
         zoneDrag.Unitize();

         switch (_gumballMode)
         {
            case DragMode.X:
               _pointX_User = new Point3d(_pointX[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewportID]);
               _pointX_User.Transform(Rhino.Geometry.Transform.Translation(_plane.XAxis * distance));
               break;
            case DragMode.Y:
               _pointY_User = new Point3d(_pointY[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewportID]);
               _pointY_User.Transform(Rhino.Geometry.Transform.Translation(_plane.YAxis * distance));
               break;
            case DragMode.Z:
               _pointZ_User = new Point3d(_pointZ[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewportID]);
               _pointZ_User.Transform(Rhino.Geometry.Transform.Translation(_plane.ZAxis * distance));
               break;
            case DragMode.Normal:
               _pointNormal_User = new Point3d(_pointNormalDictionnary[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewportID]);
               _pointNormal_User.Transform(Rhino.Geometry.Transform.Translation(zoneDrag * distance));
               break;
            case DragMode.XY:
               _pointXy_User = new Point3d(XyPlaneOrigins[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id]);
               _pointXy_User.Transform(Rhino.Geometry.Transform.Translation(zoneDrag * distance));
               break;
            case DragMode.YZ:
               _pointYz_User = new Point3d(YzPlaneOrigins[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id]);
               _pointYz_User.Transform(Rhino.Geometry.Transform.Translation(zoneDrag * distance));
               break;
            case DragMode.ZX:
               _pointZx_User = new Point3d(ZxPlaneOrigins[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id]);
               _pointZx_User.Transform(Rhino.Geometry.Transform.Translation(zoneDrag * distance));
               break;
            default:
               // None, or any other mode, has no handle to move.
               throw new ArgumentOutOfRangeException();
         }
      }

      /// <summary>
      /// Called when the mouse button is pressed.
      /// </summary>
      /// <param name="sender">Event sender.</param><param name="e">MouseCallbackEventArgs.</param>
      internal override void HandleMouseDown(object sender, MouseCallbackEventArgs e)
      {
         // Ignores clicks unless the cursor is over a handle (or a drag is already running) and
         // the left button is pressed.
         if (!OnGumball)
         {
            return;
         }
         if (e.Button != MouseButtons.Left)
         {
            return;
         }
         Curve curve;
         Vector3d normal;
         // BeginDragging also reports the picked point, which becomes the reference for planar
         // scaling in GetTransform.
         _gumballMode = BeginDragging(e, out curve, out normal, out _pointPicked);
         // Makes the next Drag call raise the begin-move event exactly once for this drag.
         _isFirstMovement = true;
      }

      internal override void OnMouseDoubleClick(object sender, MouseCallbackEventArgs e)
      {
         // Any open dialog is closed first, even when the gumball is off.
         if (_gumballDlg != null)
         {
            _gumballDlg.Close();
         }
         if (!IsOn)
         {
            return;
         }
         // A fresh dialog is made each time; its FormClosed handling below applies the typed
         // value.
         _gumballDlg = new TypeNumberDlg(1.0, 100, false);
         ((System.ComponentModel.CancelEventArgs)e).Cancel = true;

         base.OnMouseDoubleClick(sender, e);
      }

      /// <summary>
      /// Computes the position of the uniform scale point for the given viewport.
      /// </summary>
      protected override bool Compute(RhinoViewport viewport)
      {
         //compute point for free move
         var pointNormalDictionnaryCopyVector = _plane.Origin;

         // Places the handle along the world diagonal (1,1,1), not the plane axes, at 0.33 of this
         // viewport's arrow length; with an arrow length of 10 it sits at origin + (3.3, 3.3,
         // 3.3).
         pointNormalDictionnaryCopyVector.Transform(Transform.Translation(new Vector3d(0.33, 0.33, 0.33) * _arrowLength[viewport.Id]));

         _pointNormalDictionnary[viewport.Id] = pointNormalDictionnaryCopyVector;
         return true;
      }

      /// <summary>
      /// Searches which point has been overflown by the mouse to start dragging or scaling the respective geometry.
      /// </summary>
      /// <param name="activeViewport">Current active viewport.</param>
      protected override void NotDragging(RhinoViewport activeViewport)
      {
         // Hover test, run only when the mouse ray misses the planar handles, so those take
         // precedence over the axis and uniform handles.
         if (IsRayClearOfPlanes(activeViewport, _frustrumLine.From, _frustrumLine.UnitTangent))
         {
            // Returns until the axis handles exist for this viewport; the uniform handle is filled
            // by Compute during drawing.
            if (!_pointX.ContainsKey(activeViewport.Id)
                || !_pointY.ContainsKey(activeViewport.Id)
                || !_pointZ.ContainsKey(activeViewport.Id))
            {
               return;
            }
            // Each distance is from a handle to its closest point on the bounded mouse ray
            // segment.
            var pointNormalDictionnary = _frustrumLine.ClosestPoint(
               _pointNormalDictionnary[activeViewport.Id], true);
            var distNormalDictionnary = pointNormalDictionnary.DistanceTo(
               _pointNormalDictionnary[activeViewport.Id]);
            var pointX = _frustrumLine.ClosestPoint(_pointX[activeViewport.Id], true);
            var distX = pointX.DistanceTo(_pointX[activeViewport.Id]);
            var pointY = _frustrumLine.ClosestPoint(_pointY[activeViewport.Id], true);
            var distY = pointY.DistanceTo(_pointY[activeViewport.Id]);
            var pointZ = _frustrumLine.ClosestPoint(_pointZ[activeViewport.Id], true);
            var distZ = pointZ.DistanceTo(_pointZ[activeViewport.Id]);
            double dist;
            // Candidates are passed in X, Y, Z, uniform order, which the switch below maps back to
            // flags.
            var axe = PickNearestCandidate(distX, distY, distZ, distNormalDictionnary, out dist);
            // The nearest handle is taken only within this viewport's sensitivity distance;
            // otherwise no hover flag is set.
            if (dist > _sensibilityDistance[activeViewport.Id])
            {
               return;
            }
            switch (axe)
            {
               case AxisCandidate.FirstCandidate:
                  _isOnX = true;
                  // Seeds the user point with the reference handle so a transform read before any
                  // drag is an identity scale.
                  _pointX_User = _pointX[activeViewport.Id];
                  break;
               case AxisCandidate.SecondCandidate:
                  _isOnY = true;
                  _pointY_User = _pointY[activeViewport.Id];
                  break;
               case AxisCandidate.ThirdCandidate:
                  _isOnZ = true;
                  _pointZ_User = _pointZ[activeViewport.Id];
                  break;
               case AxisCandidate.FourthCandidate:
                  // The uniform handle sets only the hover flag; its user point is not seeded
                  // here.
                  _isOnOrigin = true;
                  break;
            }
         }
      }

      /// <summary>
      /// Sets the from point of the proper gumball point to equal the from point of the frustum line, drags the point to outside the view, 
      /// and calculates the intersection between the two lines.
      /// </summary>
      /// <param name="activeViewport">Active viewport.</param>
      protected override void Drag(RhinoViewport activeViewport)
      {
         if (_isFirstMovement)
         {
            ThrowOnBeginMove(this, null);
            _isFirstMovement = false;
         }
         var frustrumRays = _plane.Origin;

         var userFrustrumArrow = new Point3d(frustrumRays);

         // Clearing every user point makes ComputeScale return Transform.Unset for any handle
         // other than the one set below.
         _pointX_User = _pointY_User = _pointZ_User = _pointXy_User = _pointYz_User = _pointZx_User = _pointNormal_User =
            Point3d.Unset;

         var bbox = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetFrustumBoundingBox();
         // The frustum bounding box diagonal is used as a length long enough for the guide line to
         // run past the visible area.
         var max = bbox.Diagonal.Length;

         if (_isDraggingX)
         {
            // Each active drag flag adds its own offset, so the guide line runs from the origin
            // along the dragged direction.
            userFrustrumArrow.Transform(Transform.Translation(_plane.XAxis * max));
         }
         if (_isDraggingY)
         {
            userFrustrumArrow.Transform(Transform.Translation(_plane.YAxis * max));
         }
         if (_isDraggingZ)
         {
            userFrustrumArrow.Transform(Transform.Translation(_plane.ZAxis * max));
         }
         if (_isDraggingXy)
         {
            // The planar and uniform directions use world vectors such as (1,1,0), not the plane
            // axes.
            userFrustrumArrow.Transform(Transform.Translation(new Vector3d(1, 1, 0) * max));
         }
         if (_isDraggingYz)
         {
            userFrustrumArrow.Transform(Transform.Translation(new Vector3d(0, 1, 1) * max));
         }
         if (_isDraggingZx)
         {
            userFrustrumArrow.Transform(Transform.Translation(new Vector3d(1, 0, 1) * max));
         }
         if (_isDraggingNormal)
         {
            userFrustrumArrow.Transform(Transform.Translation(new Vector3d(1, 1, 1) * max));
         }

         Point3d a, b;
         var guideLine = new LineCurve(frustrumRays, userFrustrumArrow);
         // a is the point on the guide line closest to the mouse ray and b the matching point on
         // the ray; a becomes the new user point.
         guideLine.ClosestPoints(new LineCurve(_frustrumLine), out a, out b);

         // Stored as the gap between the guide line and the mouse ray.
         _vector = a - b;

         if (_isDraggingX)
         {
            _pointX_User = a;
         }
         if (_isDraggingY)
         {
            _pointY_User = a;
         }
         if (_isDraggingZ)
         {
            _pointZ_User = a;
         }
         if (_isDraggingNormal)
         {
            _pointNormal_User = a;
         }
         if (_isDraggingXy)
         {
            _pointXy_User = a;
         }
         if (_isDraggingYz)
         {
            _pointYz_User = a;
         }
         if (_isDraggingZx)
         {
            _pointZx_User = a;
         }

         // Only Alt on its own selects the extrude event; Alt with Shift or Ctrl raises the
         // ordinary change event.
         if (Control.ModifierKeys == Keys.Alt)
         {
            ThrowOnChangeExtrude(this, null);
         }
         else
         {
            ThrowOnChange(this, null);
         }

         _eventCounter = 0;
      }

      protected override void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e)
      {
         base.DisplayPipeline_DrawOverlay(sender, e);

         // Recomputed on every draw so the uniform handle follows the current plane and this
         // viewport's arrow length.
         var computed = Compute(e.Viewport);
         //Show axes
         e.Display.DrawLine(_plane.Origin, _pointX[e.Viewport.Id], _colours.ColorX, 3);
         e.Display.DrawLine(_plane.Origin, _pointY[e.Viewport.Id], _colours.ColorY, 3);
         e.Display.DrawLine(_plane.Origin, _pointZ[e.Viewport.Id], _colours.ColorZ, 3);
         e.Display.DrawDottedLine(_plane.Origin, _pointNormalDictionnary[e.Viewport.Id], _colours.ColorNormalScale);
         // A handle is drawn in the highlight colour while hovered or dragged, otherwise in its
         // own colour.
         if (_isOnOrigin || _isDraggingNormal)
         {
            e.Display.DrawPoint(_pointNormalDictionnary[e.Viewport.Id], PointStyle.ControlPoint, 5,
               _colours.ColorOver);
         }
         else
         {
            e.Display.DrawPoint(_pointNormalDictionnary[e.Viewport.Id], PointStyle.ControlPoint, 5,
               _colours.ColorNormalScale);
         }
         if (_isOnX || _isDraggingX)
         {
            e.Display.DrawPoint(_pointX[e.Viewport.Id], PointStyle.ControlPoint, 5, _colours.ColorOver);
         }
         else
         {
            e.Display.DrawPoint(_pointX[e.Viewport.Id], PointStyle.ControlPoint, 5, _colours.ColorX);
         }
         if (_isOnY || _isDraggingY)
         {
            e.Display.DrawPoint(_pointY[e.Viewport.Id], PointStyle.ControlPoint, 5, _colours.ColorOver);
         }
         else
         {
            e.Display.DrawPoint(_pointY[e.Viewport.Id], PointStyle.ControlPoint, 5, _colours.ColorY);
         }
         if (_isOnZ || _isDraggingZ)
         {
            e.Display.DrawPoint(_pointZ[e.Viewport.Id], PointStyle.ControlPoint, 5, _colours.ColorOver);
         }
         else
         {
            e.Display.DrawPoint(_pointZ[e.Viewport.Id], PointStyle.ControlPoint, 5, _colours.ColorZ);
         }
         DrawScaledGumball(ref e);
      }

      protected override void GumballDlg_FormClosed(object sender, FormClosedEventArgs e)
      {
         // Cancelled or closed dialogs change nothing and raise no events.
         if (_gumballDlg.DialogResult != DialogResult.OK)
         {
            return;
         }
         // Raises begin, change and end in that order, so listeners see one complete move.
         ThrowOnBeginMove(this, null);

         // Only the first dialog flag that is set is applied.
         if (_dialogOnX)
         {
            _pointX_User = new Point3d(_pointX[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id]);
            // Scaling about the plane by (Num, 0, 0) keeps the plane X coordinate times Num and
            // zeroes the others; a reference handle 10 units along X with Num 2 becomes a point 20
            // units along X, so ComputeScale gives a factor of 2.
            _pointX_User.Transform(Transform.Scale(_plane, _gumballDlg.Num, 0, 0));
         }
         else if (_dialogOnY)
         {
            _pointY_User = new Point3d(_pointY[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id]);
            _pointY_User.Transform(Transform.Scale(_plane, 0, _gumballDlg.Num, 0));
         }
         else if (_dialogOnZ)
         {
            _pointZ_User = new Point3d(_pointZ[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id]);
            _pointZ_User.Transform(Transform.Scale(_plane, 0, 0, _gumballDlg.Num));
         }
         //free
         else if (_dialogOnNormal)
         {
            _pointNormal_User = new Point3d(_pointNormalDictionnary[RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id]);
            _pointNormal_User.Transform(Transform.Scale(_plane, _gumballDlg.Num, _gumballDlg.Num, _gumballDlg.Num));
         }
         ThrowOnChange(this, null);
         ThrowOnEndMove(this, null);
      }

      /// <summary>
      /// Returns the scale transformation between the initial point and the user point. If the user point is unset,
      /// the Unset Transformation is returned. The transformation returned is a function of the closest contrainst axis.
      /// </summary>
      /// <returns>Scale transformation.</returns>
      private Transform ComputeScale(Point3d initialPoint, Point3d userPoint, bool iScaleX, bool iScaleY, bool iScaleZ)
      {
         if (userPoint == Point3d.Unset)
         {
            return Transform.Unset;
         }
         var scaleBase = _plane.Origin.DistanceTo(initialPoint);
         var scale = _plane.Origin.DistanceTo(userPoint) / scaleBase;
         // IsParallelTo returns 1 for parallel, -1 for anti-parallel and 0 otherwise; 5 marks that
         // no axis was tested.
         var axe = 5;
         var vector = userPoint - _plane.Origin;
         if (iScaleX)
         {
            axe = vector.IsParallelTo(_plane.XAxis);
         }
         // Later tests overwrite earlier ones, so for XY the Y test decides and for Normal the Z
         // test decides.
         if (iScaleY)
         {
            axe = vector.IsParallelTo(_plane.YAxis);
         }
         if (iScaleZ)
         {
            axe = vector.IsParallelTo(_plane.ZAxis);
         }
         //change of sign
         if (axe == -1)
         {
            // A user point behind the origin, such as (-5,0,0) on X, gives a factor of 0 instead
            // of a mirrored scale.
            scale = 0;
         }
         return Transform.Scale(_plane, iScaleX ? scale : 1, iScaleY ? scale : 1,
            iScaleZ ? scale : 1);
      }

      /// <summary>
      /// Returns the scale transformation for a given mesh. If the mesh is null, the function returns
      /// the Unset Transformation.
      /// </summary>
      /// <returns>Scale transformation.</returns>
      private Transform ComputeScale(Mesh initialMesh, Point3d initialPoint, Point3d userPoint, bool iScaleX, bool iScaleY, bool iScaleZ)
      {
         if (initialMesh == null)
         {
            return Transform.Unset;
         }
         return ComputeScale(initialPoint, userPoint, iScaleX, iScaleY, iScaleZ);
      }

      /// <summary>
      /// Explicit values fix the numeric codes; None is the starting mode and the only value
      /// GetTransform treats as having no handle.
      /// </summary>
      public enum DragMode
      {
         X = 0,
         Y = 1,
         Z = 2,
         Normal = 3,
         XY = 4,
         YZ = 5,
         ZX = 6,
         None = 7,
      }
   }
}
