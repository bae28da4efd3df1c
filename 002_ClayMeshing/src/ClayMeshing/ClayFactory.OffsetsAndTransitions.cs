/*
 * Moves or scales chosen vertices of a Clay mesh along an axis direction, and builds new primitive
 * meshes: a six-sided box surface, a sphere and a radial grid surface. ApplyOffset picks, by the
 * axis key, either TranslateVertices or ScaleSelection. ScaleSelection measures a bounding-box
 * extent, and ScaleVertices turns the displacement into a scale ratio about a center taken from
 * the fixer vertices. A fixer list, when present, halves translations and supplies that scale
 * center. CreateMesh checks TransitionSettings and then builds either a welded box from six
 * rotated copies of one grid or a sphere, placed on the construction plane.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using ClayKernel.Geometry;


namespace ClayMeshing
{
    internal static partial class ClayFactory
    {
        /// <summary>
        /// Does nothing when the displacement is within model tolerance; otherwise the axis key
        /// selects the direction and the moved vertex list, and Key selects the fixer list. Both
        /// keys are read with the dictionary indexer, so a missing key throws KeyNotFoundException;
        /// the first branch reads the Key list even when utilizeFixers is false.
        /// </summary>
        static void ApplyOffset(ref Clay mesh,
                                Dictionary<string, List<int>> selectedVertices,
                                Dictionary<string, Vector3d> directionPerAxis,
                                string axis,
                                string Key,
                                bool utilizeFixers,
                                double displacement)
        {

            if (Math.Abs(displacement) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                Vector3d _direction = directionPerAxis[axis];
                // Unitizing makes the move length equal to the displacement, e.g. direction
                // (0,0,2) becomes (0,0,1), so a displacement of 5 moves 5 units, or 2.5 when
                // fixers halve it.
                _direction.Unitize();

                // In this branch the displacement is a target distance: the current nearest
                // distance to the fixers is subtracted first. Example: displacement 10 and nearest
                // distance 4 give a move of 6, or 3 once TranslateVertices halves it for fixers.
                if (axis == StringTable.GetString(1538))
                {
                    double originalScaleFactor = FindMinimumDistance(ref mesh,
                                                                     selectedVertices[axis],
                                                                     selectedVertices[Key]);

                    double appliedDisplacement = displacement - originalScaleFactor;

                    TranslateVertices(ref mesh,
                                      appliedDisplacement,
                                      _direction,
                                      selectedVertices[axis],
                                      utilizeFixers ? selectedVertices[Key] : null);

                }
                else if (axis.Contains(StringTable.GetString(2102)))
                {
                    // Any axis key containing this text scales with planar set, which changes the
                    // orientation of the scale plane, and with the extent kept positive.
                    ScaleSelection(ref mesh,
                                   displacement,
                                   _direction,
                                   selectedVertices[axis],
                                   utilizeFixers ? selectedVertices[Key] : null,
                                   false,
                                   true);
                }
                else if (axis == StringTable.GetString(1787) ||
                         axis == StringTable.GetString(1867) ||
                         axis == StringTable.GetString(1667) ||
                         axis == StringTable.GetString(1727))
                {
                    // These four axis keys move the vertices by the raw displacement, with no
                    // distance correction.
                    TranslateVertices(ref mesh,
                                      displacement,
                                      _direction,
                                      selectedVertices[axis],
                                      utilizeFixers ? selectedVertices[Key] : null);
                }
                else if (axis == StringTable.GetString(2426))
                {
                    // invertExtent makes an X-only or Y-only extent negative, so the scale ratio
                    // flips sign.
                    ScaleSelection(ref mesh,
                                   displacement,
                                   _direction,
                                   selectedVertices[axis],
                                   utilizeFixers ? selectedVertices[Key] : null,
                                   true,
                                   false);
                }
                else
                {
                    ScaleSelection(ref mesh,
                                   displacement,
                                   _direction,
                                   selectedVertices[axis],
                                   utilizeFixers ? selectedVertices[Key] : null,
                                   false,
                                   false);
                }
            }
        }


        /// <summary>
        /// The fixer points enlarge the box used for the extent, and their own box supplies the
        /// scale center. With no fixers, fixBox keeps its default value, and ScaleVertices uses
        /// that value's center.
        /// </summary>
        static void ScaleSelection(ref Clay mesh,
                                   double displacement,
                                   Vector3d directionNormVal,
                                   List<int> verticesToMove,
                                   List<int> verticesToFix,
                                   bool invertExtent,
                                   bool planar = false)
        {
            List<Point3d> selectionPoints = new List<Point3d>();

            foreach (var vertex in verticesToMove)
                selectionPoints.Add(mesh.Vertices[vertex].Location);

            BoundingBox fixBox = default(BoundingBox);

            if (verticesToFix != null)
            {
                List<Point3d> fixPoints = new List<Point3d>();

                foreach (var fix in verticesToFix)
                {
                    selectionPoints.Add(mesh.Vertices[fix].Location);
                    fixPoints.Add(mesh.Vertices[fix].Location);
                }

                fixBox = new BoundingBox(fixPoints);
            }

            BoundingBox selectionBox = new BoundingBox(selectionPoints);
            // The extent is measured on the combined box, so fixers that lie away from the
            // selection raise it and shrink the resulting ratio.
            double extent = MeasureExtent(directionNormVal, invertExtent, selectionBox);

            ScaleVertices(ref mesh,
                          displacement,
                          directionNormVal,
                          verticesToMove,
                          planar,
                          extent,
                          fixBox);
        }


        /// <summary>
        /// Picks a span of the box by which direction components are nonzero, checking X first,
        /// then Y, then Z. X together with Z gives the XZ diagonal, e.g. width 3 and height 4 give
        /// 5, and this is never negated. X alone or Y alone gives that width, negated when
        /// invertExtent is set. Z alone gives the height, never negated. A zero direction returns
        /// 0.
        /// </summary>
        static double MeasureExtent(Vector3d directionNormVal,
                                    bool invertExtent,
                                    BoundingBox extentBox)
        {
            double extent = 0.0;

            if (directionNormVal.X != 0)
            {
                if (directionNormVal.Z != 0)
                {
                    double width = extentBox.Max.X - extentBox.Min.X;
                    double height = extentBox.Max.Z - extentBox.Min.Z;
                    extent = Math.Sqrt(width * width + height * height);
                }
                else
                {
                    extent = extentBox.Max.X - extentBox.Min.X;
                    if (invertExtent)
                        extent *= -1.0;
                }
            }
            else if (directionNormVal.Y != 0)
            {
                extent = extentBox.Max.Y - extentBox.Min.Y;
                if (invertExtent)
                    extent *= -1.0;
            }
            else if (directionNormVal.Z != 0)
                extent = extentBox.Max.Z - extentBox.Min.Z;

            return extent;
        }


        /// <summary>
        /// The fixer list only changes the distance: when it is present the move is halved, e.g. 4
        /// becomes 2. The fixer vertices themselves stay put.
        /// </summary>
        static void TranslateVertices(ref Clay mesh,
                                      double displacement,
                                      Vector3d directionNormVal,
                                      List<int> verticesToMove,
                                      List<int> verticesToFix)
        {
            double getScaleFactor = verticesToFix == null ? displacement : (displacement * 0.5);
            Transform displaceXform = Transform.Translation(directionNormVal * getScaleFactor);

            foreach (var vertex in verticesToMove)
            {
                mesh.Vertices[vertex].Location.Transform(displaceXform);
            }
        }


        /// <summary>
        /// The scaleFactor argument is the extent, so the ratio is displacement divided by extent,
        /// e.g. 2 / 4 = 0.5. A zero extent gives an infinite ratio and a zero ratio would collapse
        /// the vertices; both fall back to 1, an identity scale.
        /// </summary>
        static void ScaleVertices(ref Clay mesh,
                                  double displacement,
                                  Vector3d directionNormVal,
                                  List<int> verticesToMove,
                                  bool planar,
                                  double scaleFactor,
                                  BoundingBox directionBox)
        {
            double _scaleFactor = displacement / scaleFactor;
            if (_scaleFactor == 0 || double.IsInfinity(_scaleFactor))
                _scaleFactor = 1;

            Vector3d directionVec;

            // With planar set, the plane normal is the vector from the world origin to the box
            // center; otherwise the normal is world Z.
            if (planar)
                directionVec = new Vector3d(directionBox.Center);
            else
                directionVec = Plane.WorldXY.Normal;

            Plane planeForScale = new Plane(directionBox.Center, directionVec);

            // Axes that the direction does not touch keep a factor of 1 and so are not scaled.
            double Xaxis = 1.0;
            double Yaxis = 1.0;
            double Zaxis = 1.0;

            // The X factor is weighted by the X component, but a diagonal X/Z direction gives Z
            // the plain ratio. Example: direction (0.6,0,0.8) with ratio 0.5 gives X 0.3 and Z
            // 0.5.
            if (directionNormVal.X != 0)
            {
                Xaxis = directionNormVal.X * _scaleFactor;

                if (directionNormVal.Z != 0)
                {
                    Zaxis = _scaleFactor;
                }
            }
            else if (directionNormVal.Z != 0)
                Zaxis = directionNormVal.Z * _scaleFactor;

            // Y is checked apart from X, so a direction with both X and Y scales both axes.
            if (directionNormVal.Y != 0)
                Yaxis = directionNormVal.Y * _scaleFactor;

            // The factors apply along the scale plane's own axes, not along world axes, whenever
            // its normal differs from world Z.
            Transform geoScale = Transform.Scale(planeForScale, Xaxis, Yaxis, Zaxis);

            foreach (var vertex in verticesToMove)
            {
                mesh.Vertices[vertex].Location.Transform(geoScale);
            }
        }


        /// <summary>
        /// Returns the smallest distance from any moved vertex to the fixers, or double.MaxValue
        /// when there are no moved vertices. verticesToFix must not be null, because the foreach
        /// over it would throw.
        /// </summary>
        static double FindMinimumDistance(ref Clay clayMesh,
                                          List<int> verticesToMove,
                                          List<int> verticesToFix)
        {
            double scaleFactor = double.MaxValue;
            List<Point3d> verticesToFixPoints = new List<Point3d>();

            foreach (var vertex in verticesToFix)
                verticesToFixPoints.Add(clayMesh.Vertices[vertex].Location);


            if (verticesToFix.Count == 2)
            {
                // With exactly two fixers, the reference is the plane through this point and the
                // two fixer points. The point takes the first fixer's X and Y halved and its Z
                // unchanged.
                Point3d planeOrigin = new Point3d(verticesToFixPoints[0].X * 0.5,
                                                  verticesToFixPoints[0].Y * 0.5,
                                                  verticesToFixPoints[0].Z);

                Plane checkPlane = new Plane(planeOrigin, verticesToFixPoints[0], verticesToFixPoints[1]);

                foreach (var move in verticesToMove)
                {
                    Point3d closest = checkPlane.ClosestPoint(clayMesh.Vertices[move].Location);

                    double calcScaleFactor = closest.DistanceTo(clayMesh.Vertices[move].Location);
                    if (calcScaleFactor < scaleFactor)
                        scaleFactor = calcScaleFactor;
                }

            }
            else
            {
                // With any other fixer count, distances go to the fixers' bounding box, so a
                // vertex inside that box counts as distance zero.
                BoundingBox boundingBoxToFix = new BoundingBox(verticesToFixPoints);
                foreach (var move in verticesToMove)
                {
                    Point3d closetFix = boundingBoxToFix.ClosestPoint(clayMesh.Vertices[move].Location);
                    double calcScaleFactor = closetFix.DistanceTo(clayMesh.Vertices[move].Location);
                    if (calcScaleFactor < scaleFactor)
                        scaleFactor = calcScaleFactor;
                }
            }

            return scaleFactor;
        }


        /// <summary>
        /// Rejects null settings, segment counts below 1, a width under model tolerance, and
        /// uncapped settings with U below 3 or V below 2. Example: U = 2 fails when uncapped but
        /// passes when capped. Capped settings build the box, all others the sphere.
        /// </summary>
        internal static ClayResult CreateMesh(TransitionSettings parameters)
        {
            if (parameters == null || parameters.TransitionSegmentsU < 1 || parameters.TransitionSegmentsV < 1 ||
                parameters.TransitionWidth < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance ||
               (!parameters.IsCapped && (parameters.TransitionSegmentsU < 3 || parameters.TransitionSegmentsV < 2)))
            {
                return new ClayResult { ErrorMessage = StringTable.GetString(2650) };
            }
            else if (parameters.IsCapped)
            {
                return BuildBoxMesh(parameters);
            }


            return BuildSphereMesh(parameters);
        }

        /// <summary>
        /// Builds a U-by-U grid of separate quads on the box face at Min.Y. Both the X and Z steps
        /// divide by TransitionSegmentsU, and each cell adds four new vertices, so neighbouring
        /// cells duplicate their shared corners until those are merged later.
        /// </summary>
        static Mesh BuildGridMesh(BoundingBox innerBox, TransitionSettings parameters)
        {
            Mesh newBoxRhinoMesh = new Mesh();
            double bboxDepth = (innerBox.Max.X - innerBox.Min.X) / parameters.TransitionSegmentsU;
            double bboxHeight = (innerBox.Max.Z - innerBox.Min.Z) / parameters.TransitionSegmentsU;

            for (int boxX = 0; boxX < parameters.TransitionSegmentsU; boxX++)
            {
                for (int boxZ = 0; boxZ < parameters.TransitionSegmentsU; boxZ++)
                {
                    Point3d newTopLeft = new Point3d(innerBox.Min.X, innerBox.Min.Y, innerBox.Min.Z);
                    Point3d newTopRight = new Point3d(innerBox.Min.X, innerBox.Min.Y, innerBox.Min.Z);
                    Point3d newBottomRight = new Point3d(innerBox.Min.X, innerBox.Min.Y, innerBox.Min.Z);
                    Point3d newBottomLeft = new Point3d(innerBox.Min.X, innerBox.Min.Y, innerBox.Min.Z);

                    // boxZ steps the cell along X and boxX steps it along Z, so each translation
                    // fixes one corner of the current cell.
                    Transform translatingZToRight = Transform.Translation(boxZ * bboxDepth, 0, boxX * bboxHeight);
                    Transform translatingXRight = Transform.Translation((boxZ + 1) * bboxDepth, 0, boxX * bboxHeight);
                    Transform translatingZRight = Transform.Translation((boxZ + 1) * bboxDepth, 0, (boxX + 1) * bboxHeight);
                    Transform translatingXToZ = Transform.Translation(boxZ * bboxDepth, 0, (boxX + 1) * bboxHeight);

                    newTopLeft.Transform(translatingZToRight);
                    newTopRight.Transform(translatingXRight);
                    newBottomRight.Transform(translatingZRight);
                    newBottomLeft.Transform(translatingXToZ);

                    Plane coreCube = Plane.WorldXY;
                   
                    // Each of these vectors points from a corner toward the world origin, and its
                    // length is that corner's distance from the origin.
                    Vector3d topLeftMin = coreCube.Origin - newTopLeft;
                    Vector3d topRightMin = coreCube.Origin - newTopRight;
                    Vector3d bottomRightMin = coreCube.Origin - newBottomRight;
                    Vector3d bottomLeftMin = coreCube.Origin - newBottomLeft;

                    double topLeftDist = topLeftMin.Length;
                    double topRightDist = topRightMin.Length;
                    double bottomRightDist = bottomRightMin.Length;
                    double bottomLeftDist = bottomLeftMin.Length;

                    topLeftMin.Unitize();
                    topRightMin.Unitize();
                    bottomRightMin.Unitize();
                    bottomLeftMin.Unitize();

                    // Moving a corner by its distance minus the width leaves it exactly
                    // TransitionWidth from the origin, so every corner lands on a sphere. Example:
                    // width 1 and corner (-1,-1,-1) at distance 1.732 move 0.732 inward, to about
                    // (-0.577,-0.577,-0.577).
                    double tLeftScaleDist = topLeftDist - parameters.TransitionWidth;
                    double tRightScaleDist = topRightDist - parameters.TransitionWidth;
                    double bRightScaleDist = bottomRightDist - parameters.TransitionWidth;
                    double bLeftScaleDist = bottomLeftDist - parameters.TransitionWidth;

                    newTopLeft.Transform(Transform.Translation(topLeftMin * tLeftScaleDist));
                    newTopRight.Transform(Transform.Translation(topRightMin * tRightScaleDist));
                    newBottomRight.Transform(Transform.Translation(bottomRightMin * bRightScaleDist));
                    newBottomLeft.Transform(Transform.Translation(bottomLeftMin * bLeftScaleDist));

                    int topLeftIndex = newBoxRhinoMesh.Vertices.Add(newTopLeft);
                    int topRightIndex = newBoxRhinoMesh.Vertices.Add(newTopRight);
                    int bottomRightIndex = newBoxRhinoMesh.Vertices.Add(newBottomRight);
                    int bottomLeftIndex = newBoxRhinoMesh.Vertices.Add(newBottomLeft);

                    // Faces are wound top-left, top-right, bottom-right, bottom-left, and the
                    // rotated copies keep this winding.
                    newBoxRhinoMesh.Faces.AddFace(topLeftIndex, topRightIndex, bottomRightIndex, bottomLeftIndex);
                }
            }

            return newBoxRhinoMesh;
        }

        static ClayResult BuildBoxMesh(TransitionSettings parameters)
        {

            // The cube spans minus to plus the width on each axis, so the grid starts on its face
            // at Y = -width.
            BoundingBox gBox = new BoundingBox(new Point3d(-parameters.TransitionWidth, - parameters.TransitionWidth, -parameters.TransitionWidth),
                                               new Point3d( parameters.TransitionWidth,  parameters.TransitionWidth,  parameters.TransitionWidth));

            Mesh newBoxRhinoMesh = BuildGridMesh(gBox, parameters);

            Mesh sideQuads_ON = newBoxRhinoMesh.DuplicateMesh();
            Mesh sideOthers_ON = newBoxRhinoMesh.DuplicateMesh();
            Mesh sideBothers_ON = newBoxRhinoMesh.DuplicateMesh();
            Mesh bottomQuads_ON = newBoxRhinoMesh.DuplicateMesh();
            Mesh topQuads_ON = newBoxRhinoMesh.DuplicateMesh();

            // Rotating the front grid by 90, 180 and 270 degrees about Z yields the other three
            // sides. Rotating it by 90 and 270 degrees about X yields the bottom (z = -w) and the
            // top (z = +w).
            Transform sideOQuadRotTransform = Transform.Rotation(RhinoMath.ToRadians(90), Vector3d.ZAxis, Point3d.Origin);
            sideQuads_ON.Transform(sideOQuadRotTransform);

            Transform sideOtherRotTransform = Transform.Rotation(RhinoMath.ToRadians(180), Vector3d.ZAxis, Point3d.Origin);
            sideOthers_ON.Transform(sideOtherRotTransform);

            Transform sideBRotTransform = Transform.Rotation(RhinoMath.ToRadians(270), Vector3d.ZAxis, Point3d.Origin);
            sideBothers_ON.Transform(sideBRotTransform);

            Transform bottomQuadRotTransform = Transform.Rotation(RhinoMath.ToRadians(90), Vector3d.XAxis, Point3d.Origin);
            bottomQuads_ON.Transform(bottomQuadRotTransform);

            Transform topQuadRotTransform = Transform.Rotation(RhinoMath.ToRadians(270), Vector3d.XAxis, Point3d.Origin);
            topQuads_ON.Transform(topQuadRotTransform);


            newBoxRhinoMesh.Append(sideQuads_ON);
            newBoxRhinoMesh.Append(sideOthers_ON);
            newBoxRhinoMesh.Append(sideBothers_ON);
            newBoxRhinoMesh.Append(bottomQuads_ON);
            newBoxRhinoMesh.Append(topQuads_ON);

            // Merges the duplicated cell corners and the seam vertices where faces meet, so the
            // six grids share vertices.
            newBoxRhinoMesh.Vertices.CombineIdentical(true, true);

            // GetNakedEdges returns null for a closed mesh, so MeshWelder runs only when open
            // edges remain after the merge.
            if (newBoxRhinoMesh.GetNakedEdges() != null)
                newBoxRhinoMesh = MeshWelder.Weld(newBoxRhinoMesh);

            Clay newBox = new Clay(newBoxRhinoMesh);

            // The box is built about the world origin and only then mapped onto the construction
            // plane.
            Transform transformation = Transform.PlaneToPlane(Plane.WorldXY, parameters.ConstructionPlane);
            newBox.TransformVertices(transformation);

            return new ClayResult { Clays = new Clay[1] { newBox } };
        }

        static ClayResult BuildSphereMesh(TransitionSettings parameters)
        {


            // The sphere has radius TransitionWidth, is centred on the construction plane's
            // origin, and uses U and V as its mesh segment counts, which CreateMesh guarantees to
            // be at least 3 and 2.
            Sphere sphere = new Sphere(Plane.WorldXY, parameters.TransitionWidth);
            sphere.Transform(Transform.PlaneToPlane(Plane.WorldXY, parameters.ConstructionPlane));

            Mesh newRhinoMesh = Mesh.CreateFromSphere(sphere, parameters.TransitionSegmentsU, parameters.TransitionSegmentsV);

            return new ClayResult { Clays = new Clay[1] { new Clay(newRhinoMesh) } };
        }

        /// <summary>
        /// Checks the side count, then the step count, then scale and radius against model
        /// tolerance, each with its own error. Grid counts are segments plus one, e.g. 4 sides and
        /// 2 steps give 3 by 5 points, with no wrapping.
        /// </summary>
        internal static ClayResult CreateGridSurface(ProfileDefaults profile)
        {
            if (profile.SideCount < 1)
            {
                return new ClayResult { ErrorMessage = StringTable.GetString(2711) };
            }

            if (profile.StepCount < 1)
            {
                return new ClayResult { ErrorMessage = StringTable.GetString(2786) };
            }

            if (profile.Scale < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance ||
                profile.Radius < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                return new ClayResult { ErrorMessage = StringTable.GetString(2861) };
            }

            ClayMeshBuilder meshBuilder = new ClayMeshBuilder(BuildRadialPoints(profile),
                                                              profile.StepCount + 1,
                                                              profile.SideCount + 1,
                                                              ClayMeshBuilder.WrapMode.None,
                                                              -1,
                                                              -1);

            return new ClayResult { Clays = new Clay[1] { meshBuilder.Clay } };
        }
    }
}
