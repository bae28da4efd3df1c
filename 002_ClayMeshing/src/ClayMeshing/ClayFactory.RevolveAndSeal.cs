/*
 * Builds the rectangular cross-section curves and their planes for two profile layouts, and
 * revolves a sampled profile into a grid of points for meshing. BuildProfileCurves places three
 * rectangles at the top, side and bottom of a circle in the world XZ plane. MapDirectionToProfile
 * blends their sizes by angle around that circle. RevolveProfile validates its input, samples the
 * profile and rotates it in steps before handing the point grid to BuildGridClay. BuildSealProfile
 * must refresh the seal thickness before the six seal planes are made, and those planes must exist
 * before the curves that are placed on them.
 */
namespace ClayMeshing {
  using Rhino.Collections;
  using Rhino.Geometry;
  using Rhino;
  using System;
  using System.Collections.Generic;
internal static partial class ClayFactory {

      internal static void BuildProfileCurves(DivisionSettings settings,
      out System.Collections.Generic.List<Rhino.Geometry.Curve> curves,
      out System.Collections.Generic.List<Rhino.Geometry.Plane> planes) {
      curves = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
      planes = new System.Collections.Generic.List<Rhino.Geometry.Plane>();
      // Each rectangle is centred on X and grows from 0 along Y, so once mapped its Y side points
      // outward from the circle of the given diameter.
      var topRectangle = new Rectangle3d(Rhino.Geometry.Plane.WorldXY,
        new Interval(-settings.TopX / 2, settings.TopX / 2),
        new Interval(0, settings.TopY));
      var middleRectangle = new Rectangle3d(Rhino.Geometry.Plane.WorldXY,
        new Interval(-settings.MiddleX / 2, settings.MiddleX / 2),
        new Interval(0, settings.MiddleY));
      var bottomRectangle = new Rectangle3d(Rhino.Geometry.Plane.WorldXY,
        new Interval(-settings.BottomX / 2, settings.BottomX / 2),
        new Interval(0, settings.BottomY));
      var topPlane = Rhino.Geometry.Plane.WorldYZ;
      topPlane.Origin = new Rhino.Geometry.Point3d(0, 0, settings.Diameter / 2);
      // The X span is symmetric, so mirroring across the YZ plane keeps the extent and only
      // reverses the rectangle's orientation.
      topRectangle.Transform(Transform.Mirror(Rhino.Geometry.Plane.WorldXY.Origin, Rhino.Geometry.Vector3d.XAxis));
      var middlePlane = Rhino.Geometry.Plane.WorldXY;
      // Turning WorldXY by -90° about Z makes the plane's X axis -Y and its Y axis +X, so the
      // middle rectangle's height runs outward along +X from (Diameter/2, 0, 0).
      middlePlane.Rotate(-RhinoMath.ToRadians(90), middlePlane.Normal);
      middlePlane.Origin = new Point3d(settings.Diameter / 2, 0, 0);
      var bottomPlane = Rhino.Geometry.Plane.WorldYZ;
      bottomPlane.Origin = new Rhino.Geometry.Point3d(0, 0, -settings.Diameter / 2);
      // The half turn about the YZ normal sends the Y axis to -Z, so the bottom rectangle grows
      // downward, away from the circle.
      bottomPlane.Rotate(RhinoMath.ToRadians(180), bottomPlane.Normal);
      topRectangle.Transform(Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, topPlane));
      middleRectangle.Transform(Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, middlePlane));
      bottomRectangle.Transform(Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, bottomPlane));
      // Planes and curves are added in the same top, middle, bottom order, so index i in one list
      // matches index i in the other.
      planes.Add(topPlane);
      planes.Add(middlePlane);
      planes.Add(bottomPlane);
      var topPolyline = topRectangle.ToPolyline();
      var middlePolyline = middleRectangle.ToPolyline();
      var bottomPolyline = bottomRectangle.ToPolyline();
      curves.Add(new PolylineCurve(topPolyline));
      curves.Add(new PolylineCurve(middlePolyline));
      curves.Add(new PolylineCurve(bottomPolyline));
      }

    private static Vector3d MapDirectionToProfile(Point3d point,
      DivisionSettings settings,
      out double width, out double height) {
      // The angle is measured from +Z toward +X in WorldZX, giving 0 at the top, HalfPi at +X and
      // Math.PI at the bottom, which matches the three profile planes.
      Vector3d direction = new Vector3d(point);
      direction.Unitize();
      double angle = Vector3d.VectorAngle(Vector3d.ZAxis, direction, Rhino.Geometry.Plane.WorldZX);
      double factor, endWidth, startWidth, endHeight,
        startHeight;
      // Each quarter turn blends linearly between two neighbouring profiles. For example, angle =
      // HalfPi/2 gives factor 0.5, so width is (TopX + MiddleX)/2. The last two quarters run back
      // through middle to top.
      if (angle < HalfPi) {
        endWidth = settings.MiddleX;
        startWidth = settings.TopX;
        endHeight = settings.MiddleY;
        startHeight = settings.TopY;
        factor = angle / HalfPi;
      } else if (angle < Math.PI) {
        endWidth = settings.BottomX;
        startWidth = settings.MiddleX;
        endHeight = settings.BottomY;
        startHeight = settings.MiddleY;
        factor = (angle - HalfPi) / HalfPi;
      } else if (angle < HalfPi * 3) {
        endWidth = settings.MiddleX;
        startWidth = settings.BottomX;
        endHeight = settings.MiddleY;
        startHeight = settings.BottomY;
        factor = (angle - Math.PI) / HalfPi;
      } else {
        endWidth = settings.TopX;
        startWidth = settings.MiddleX;
        endHeight = settings.TopY;
        startHeight = settings.MiddleY;
        factor = (angle - HalfPi * 3) / HalfPi;
      }
      double complement = 1 - factor;
      width = endWidth * factor + complement * startWidth;
      height = endHeight * factor + complement * startHeight;
      // The returned direction is unit length; width and height are the blended profile size at
      // that angle.
      return direction;
      }

      internal static ClayResult RevolveProfile(RevolveParameters parameters) {
      // A null profile, a zero count, or a sweep below the document's absolute tolerance is
      // rejected with a table message before any geometry is built.
      if (parameters.Profile==null || parameters.PointCount < 1 || parameters.StepCount < 1 ||
        parameters.SweepAngle < Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance){
        return new ClayResult() {ErrorMessage=StringTable.GetString(1483)};
      }

      // Sampling works on a duplicate, so the caller's profile curve is left untouched.
      var curves=new List<Curve>(1) { parameters.Profile.DuplicateCurve()};
      var curveParameters=CurveDivider.BuildCurveParameters(curves);
      if (curveParameters.HasError) {
        return new ClayResult() { ErrorMessage = curveParameters.ErrorMessage };
      }

      Point3f[] points = BuildRotatedPoints(curveParameters,
        curves, parameters);
      if (points == null) {
        // BuildRotatedPoints returns null only when sampling fails, so sampling is repeated here
        // just to recover its error message.
        return new ClayResult() { ErrorMessage = CurveDivider.SampleCurves(curveParameters, curves, parameters.PointCount, null).ErrorMessage };
      }

      // Columns are the sampled profile points. For example, 2 segments at 10 points each give 21
      // columns; StepCount 4 gives 5 rows.
      int columnCount = curveParameters.SegmentCount * parameters.PointCount + 1;
      return BuildGridClay(points, parameters.StepCount + 1, columnCount,
        parameters.StartIndex, parameters.EndIndex,
        parameters.WorkPlane.Origin, true, ClayMeshBuilder.WrapMode.None);
      }

    private static Point3f[] BuildRotatedPoints(CurveParameters curveParameters, List<Curve> curves, RevolveParameters parameters) {
      SampledCurves sampled = CurveDivider.SampleCurves(curveParameters, curves, parameters.PointCount, null);
      if (sampled.HasError) {
        return null;
      }

      Polyline profile = new Polyline(sampled.Curves[0]);
      // SweepAngle is treated as degrees, because each step's angle is converted with ToRadians.
      // Steps 0 and StepCount are both included, so both ends of the sweep are present.
      double stepAngle = parameters.SweepAngle / parameters.StepCount;
      Point3f[] points = new Point3f[(parameters.StepCount + 1) * profile.Count];
      for (int step = 0; step <= parameters.StepCount; step++) {
        Transform rotation = Transform.Rotation(RhinoMath.ToRadians(step * stepAngle), parameters.WorkPlane.Normal,
          parameters.WorkPlane.Origin);
        // Each step rotates a fresh copy of the unrotated profile, so rotations do not accumulate.
        Polyline rotated = new Polyline(profile);
        rotated.Transform(rotation);
        Point3d[] stepPoints = rotated.ToArray();
        for (int index = 0; index < stepPoints.Length; index++) {
          // Points are stored grouped by profile point, with all steps of one point kept together.
          // For example, with StepCount 4, profile point 2 at step 3 lands at 3 + 2*5 = 13.
          points[step + index * (parameters.StepCount + 1)] = PointExtensions.ToPoint3f(stepPoints[index]);
        }
      }

      return points;
      }

      internal static IntervalResult BuildClayResult(ClayProfile profile) {
      System.Collections.Generic.Dictionary<System.String, Rhino.Geometry.Vector3d> directions = CreateAxisDirections();
      ClayKernel.Geometry.Clay clay = ScaleToReference(profile.Clay, profile.IndexVertices, profile.Radius);
      float maximum, minimum;
      // The scaled clay is replaced by the panelled result, which also reports the maximum and
      // minimum values packed into the single-clay IntervalResult.
      clay=BuildPanelGeometry(profile, clay, profile.IndexVertices,
        directions, out maximum, out minimum);

      IntervalResult result = new IntervalResult() {
        Clays = new ClayKernel.Geometry.Clay[] { clay },
        Maximum = maximum,
        Minimum = minimum
      };
      return result;
      }

      internal static void BuildSealProfile(ClayProfile profile,
      out List<Rhino.Geometry.Curve> curves,
      out List<Rhino.Geometry.Plane> planes) {
      // The seal thickness must be current first, because the third seal plane is lowered by
      // SealThickness.
      profile.UpdateSealThickness();
      planes = CreateSealPlanes(profile);
      curves = CreateSealCurves(profile, planes);
      }

    private static List<Plane> CreateSealPlanes(ClayProfile profile) {
      var planes = new List<Rhino.Geometry.Plane>();
      // The first vertex in the named index group anchors the seal, and every other seal plane's
      // position is derived from it or from Radius.
      var anchorIndices = profile.IndexVertices[StringTable.GetString(1538)];
      planes.Add(MakePlane(0, Vector3d.ZAxis, profile.Clay.
        Vertices[anchorIndices[0]].Location));
      planes.Add(MakePlane(Math.PI, Vector3d.ZAxis,
        new Point3d(profile.SealWidth * 0.5, profile.SealDepth * 0.5, planes[0].Origin.Z)));
      planes.Add(MakePlane(-HalfPi, Vector3d.YAxis,
        new Point3d(planes[0].Origin.X, planes[0].Origin.Y,
        planes[0].Origin.Z - profile.TopThickness - profile.SealThickness), Math.PI, Vector3d.ZAxis));
      // Adding equal X and Z parts and unitizing gives the 45° direction. For example, Radius 10
      // puts the shoulder at about (7.07, 0, 7.07).
      var shoulderDirection = new Vector3d(profile.Radius, 0, 0) + new Vector3d(0, 0, profile.Radius);
      shoulderDirection.Unitize();
      var shoulderPoint = new Rhino.Geometry.Point3d(0, 0, 0) + shoulderDirection * profile.Radius;
      planes.Add(MakePlane(RhinoMath.ToRadians(-45), Vector3d.YAxis, shoulderPoint, Math.PI, Vector3d.ZAxis));
      // A zero rotation leaves this plane parallel to WorldXY, just moved to (Radius, 0, 0).
      planes.Add(MakePlane(0, Vector3d.XAxis,
        new Rhino.Geometry.Point3d(profile.Radius, 0, 0)));
      planes.Add(MakePlane(HalfPi, Vector3d.YAxis,
        new Point3d(0, 0, -profile.Radius)));
      return planes;
      }

    private static Rhino.Geometry.Plane MakePlane(double angle, Rhino.Geometry.Vector3d axis,
      Rhino.Geometry.Point3d origin, double secondAngle = 0, Rhino.Geometry.Vector3d secondAxis = default(Rhino.Geometry.Vector3d)) {
      // Plane.Rotate turns about the plane's own origin, so the rotations change only the axes.
      var plane = new Rhino.Geometry.Plane(origin, Rhino.Geometry.Vector3d.ZAxis);
      plane.Rotate(angle, axis);
      // The default second axis is the zero vector, so the second rotation runs only when a caller
      // supplies an axis, and secondAngle is otherwise ignored.
      if (secondAxis != Vector3d.Zero) {
        plane.Rotate(secondAngle, secondAxis);
      }

      // Setting the origin again after the rotations pins the plane exactly at the requested
      // point.
      plane.Origin = origin;
      return plane;
    }

    private static List<Rhino.Geometry.Curve> CreateSealCurves(ClayProfile profile, List<Rhino.Geometry.Plane> planes) {
      // Curve i is placed on plane i, so this order must match CreateSealPlanes. Apart from the
      // first two, each rectangle spans twice its thickness in X and half its width in Y. For
      // example, TopThickness 2 and TopWidth 10 give a 4 by 5 rectangle.
      var curves = new List<Rhino.Geometry.Curve>() {
        CreateRectangleCurve(new Interval(-profile.SealWidth * 0.5, profile.SealWidth * 0.5),
        new Interval(0, profile.SealDepth * 0.5), planes[0]),
        CreateRectangleCurve(new Interval(-profile.MoveCornerWidth * 0.5, profile.MoveCornerWidth * 0.5),
        new Interval(0, profile.MoveCornerDepth * 0.5), planes[1]),
        CreateRectangleCurve(new Interval(-profile.TopThickness, profile.TopThickness),
        new Interval(0, profile.TopWidth * 0.5), planes[2]),
        CreateRectangleCurve(new Interval(-profile.ShoulderThickness, profile.ShoulderThickness),
        new Interval(0, profile.ShoulderWidth * 0.5), planes[3]),
        CreateRectangleCurve(new Interval(-profile.MiddleThickness, profile.MiddleThickness),
        new Interval(0, profile.MiddleWidth * 0.5), planes[4])
      };
      curves.Add(CreateRectangleCurve(new Interval(-profile.BottomThickness, profile.BottomThickness),
      new Interval(0, profile.BottomWidth * 0.5), planes[5]));
      return curves;
    }

    private static Rhino.Geometry.Curve CreateRectangleCurve(Rhino.Geometry.Interval xInterval,
      Rhino.Geometry.Interval yInterval, Rhino.Geometry.Plane plane) {
      // The rectangle is built in WorldXY and then mapped, so its intervals are read in the target
      // plane's own X and Y axes.
      var rectangle = new Rhino.Geometry.Rectangle3d(Rhino.Geometry.Plane.WorldXY, xInterval, yInterval);
      rectangle.Transform(
        Rhino.Geometry.Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, plane));
      return new PolylineCurve(rectangle.ToPolyline());
      }
  }
}
