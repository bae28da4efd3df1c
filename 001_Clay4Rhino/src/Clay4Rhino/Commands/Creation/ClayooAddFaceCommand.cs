/*
 * Rhino command that adds new faces to clay mesh objects in one of two ways: at once from a vertex
 * or edge selection already made, or interactively by picking points and edges in the viewport.
 * RunCommand tries the selection path first and falls back to the interactive loop. In that loop
 * QueryInput switches between an edge getter and a reused GetPoint, collecting the vertex indices
 * of the face in progress until a face is built. The face is merged with the objects it touches
 * when welding is on, and the step is pushed onto an undo list. Picked points are deduplicated
 * into a shared vertex list and matched against every clay vertex location to find which objects
 * they belong to; with the retopology option they are also projected onto document meshes and
 * breps and pushed out along the surface normal. GetCmdParams must run before the loop to reset
 * this state, hook the overlay handlers and build the working meshes, and end restores the
 * selection mode afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.Commands.Creation.AddFace;
using Clay4Rhino.DocObjects;
using Gumballs;
using Clay = ClayKernel.Geometry.Clay;
using SelectionMode = ClayKernel.SelectionMode;
using SymmetryInfoV2 = ClayKernel.Symmetry.SymmetryInfoV2;
using Localize = LocalizationGlobal.Localization.Localize;

// HotKeyAttribute requirements
using HotKeysDefinition;
using Keys = System.Windows.Forms.Keys;

namespace Clay4Rhino.Commands.Creation
{
    /// <summary>
    /// Registers the command for hotkeys: the handler names refer to the static Hotkey, HotkeyIcon
    /// and HotkeyTitle methods of this class, and the default shortcut is the A key.
    /// </summary>
    [HotKeysDefinition.
     HotKeysDefinition("FE5CD37A-3199-4522-B156-6F790576B5BE" // GUID
                                , DefaultModes.RIGIDTOOLS
                                , UiCategory.APPENDTOOLS
                                , 0
                       // Handlers
                                , typeof(ClayooAddFaceCommand)
                       , "Hotkey"
                       , "HotkeyIcon"
                       , "HotkeyTitle"
                           // Shortcuts
                       , Keys.A
                       )
    ]
    [Guid("7a2385d2-ad96-44fd-b3d5-b9a8a8e2839a")]
    public sealed class ClayooAddFaceCommand : ClayBaseCommand<ClayBaseViewModel>
    {
        /// <summary>
        /// Upper bound on the points of one face when autoquad is off; it is also the initial
        /// capacity of the preview arrow list.
        /// </summary>
        private const int MaxQuadVertexCount = 100;
        /// <summary>
        /// With autoquad on, the face is created by itself as soon as this many points are picked,
        /// so the fourth click closes a quad.
        /// </summary>
        private const int AutoQuadVertexCount = 4;

        /// <summary>
        /// Point count at which AddPickedPoint creates the face without waiting for Enter; it is
        /// set from the autoquad setting in GetCmdParams and again whenever the option is toggled.
        /// </summary>
        private int _mMaxQuadVertCount;
        /// <summary>
        /// In Chain mode, the ordered indices into _vertices of the boundary loop found from the
        /// picked edge; IsLastFaceCreatedMergeableWithSelection consumes it one vertex per face to
        /// seed the next triangle.
        /// </summary>
        private List<int> _lastGeneratedFace;
        /// <summary>
        /// Indices into _vertices of the face being built, in pick order; AddPointToCacheIfValid
        /// refuses an index that is already present, so a face never repeats a vertex.
        /// </summary>
        private List<int> _maskedCache;

        /// <summary>
        /// Maps each distinct picked point to its position in _vertices, so exactly equal
        /// single-precision points share one index.
        /// </summary>
        private Dictionary<Point3f, int> _vertexIndices;
        /// <summary>
        /// Every vertex location of every clay object, mapped to the (object id, vertex index)
        /// pairs found there; several objects can share a location. ConvertSelectionToVertices
        /// rebuilds it.
        /// </summary>
        private Dictionary<Point3f, List<Tuple<Guid, int>>> _vertexDictionary;
        /// <summary>
        /// Objects touched by the current face, with the vertex indices touched on each; with
        /// welding on, these objects are merged into the new face and deleted from the document.
        /// </summary>
        private Dictionary<Guid, List<int>> _associatedIndices;
        /// <summary>
        /// Grows with each accepted point so that the display bounding box always contains the
        /// picked points.
        /// </summary>
        private BoundingBox _boundingBox;

        /// <summary>
        /// Preview segments between consecutive picked points, drawn by the overlay and rebuilt by
        /// GetPointsFromMask.
        /// </summary>
        private readonly List<Line> _mArrows = new List<Line>(MaxQuadVertexCount);
        /// <summary>
        /// Last clicked point; InitializeGetPoint uses it as the base point of the next pick, and
        /// Point mode resets it to Unset when the prompt is rebuilt.
        /// </summary>
        private Point3d _clickBackface = Point3d.Unset;
        /// <summary>
        /// Rubber-band line from the first picked vertex to the cursor; together with _arrowTo it
        /// outlines the closing edges of the face in progress.
        /// </summary>
        private Line _arrowFrom = Line.Unset;
        private Line _arrowTo   = Line.Unset;
        /// <summary>
        /// Line between the offset point and the raw surface hit under the cursor in retopology
        /// mode; it stays Unset when the offset is within model tolerance.
        /// </summary>
        private Line _arrowFocus = Line.Unset;

        private List<Point3f> _vertices = new List<Point3f>();

        /// <summary>
        /// Ray-intersection target: all clay meshes joined together, with the retopology mesh
        /// appended after normals are computed.
        /// </summary>
        private Mesh     _workingMesh;
        /// <summary>
        /// Plain (non-clay) document meshes joined into one mesh for retopology.
        /// </summary>
        private Mesh     _retopoMesh;
        /// <summary>
        /// All document breps and extrusions joined into a single brep so that one curve-brep
        /// intersection covers them all.
        /// </summary>
        private Brep     _part;
        /// <summary>
        /// Points already registered as snap points on _getPoint; a point found here is used as is
        /// and not projected again.
        /// </summary>
        private HashSet<Point3d> _snaps;

        // TOOL OPTIONS 
        private OptionToggle _autoQuadOption;
        /// <summary>
        /// Toggle bound to the weld option; its current value is copied into snapEnabled when that
        /// option is chosen.
        /// </summary>
        private OptionToggle _weldOption;
        private OptionToggle _retopoOption;
        /// <summary>
        /// The option index fields hold the values returned by the AddOption calls in
        /// ConstructOptions, and HandleOption compares the chosen index against them; they are
        /// reassigned every time options are built.
        /// </summary>
        private int _quadConstraintIndex;
        private int _modeOptionIndex;
        private int _undoOptionIndex;
        private int _weldCheckIndex;
        private int _retopoCheckIndex;
        private int _offsetOptionIndex;

        // SELECTION HANDLING
        private SelectionMode _previousSelectionMode;

        // CACHE
        private List<ObjectSwapAction>    _cache;
        /// <summary>
        /// Position in _cache of the last applied action, or -1 when none; undo moves it back, and
        /// creating a face drops every entry after it.
        /// </summary>
        private int                       _index;
        /// <summary>
        /// Created only when null, so the settings stay for the life of this command instance and
        /// carry over between runs.
        /// </summary>
        private AddFaceSettings           _toolParameters;
        /// <summary>
        /// Reused across picks; InitializeGetPoint creates it once and afterwards only clears its
        /// options and constraints.
        /// </summary>
        private GetPoint                  _getPoint;
        private OptionDouble              _offsetOption;

        /// <summary>
        /// Last constructed instance, exposed through Instance.
        /// </summary>
        private static ClayooAddFaceCommand _instance;

        public ClayooAddFaceCommand()
        {
            _instance = this;
        }

        #region Utils

        /// <summary>
        /// Chooses, among ray hits on _workingMesh, the one nearest the camera, and returns it with
        /// a normal turned toward the camera. input and indices are parallel arrays of hit points
        /// and hit face indices. The method returns false when input is empty.
        /// </summary>
        bool GetPointForQuads(Point3d[] input, int[] indices, Vector3d cameraPlaneVector, out Point3d point, out double distance, out Vector3d normal)
        {
            // Init out variables
            point = Point3d.Unset;
            normal = Vector3d.Unset;
            distance = Double.MaxValue;

            int index = -1;
            for (int i = 0; i < input.Length; i++)
            {
                var candidate = input[i];

                // Distance to the camera location, not the ray parameter, decides which hit is
                // front-most.
                var proj_mouse_vector = candidate - RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraLocation;
                if (proj_mouse_vector.Length < distance)
                {
                    distance = proj_mouse_vector.Length;
                    point = candidate;
                    index = indices[i];
                }
            }
            // A face index of -1 survives only when there were no hits at all.
            if (index >= 0)
            {
                // Get face normal
                var face = _workingMesh.Faces[index];

                // A hit lying on a face corner, within model tolerance, gets a smoothed vertex
                // normal instead of the faceted face normal.
                var vertIndex = GetVertexIndexFromFace(point, face);

                Vector3d firstGuess;

                if (vertIndex >= 0)
                {
                    firstGuess = new Vector3d(0, 0, 0);
                    // The topology vertex groups all coincident mesh vertices, so the average
                    // below also spans seams where the same corner is stored several times.
                    var topoVertIndex = _workingMesh.TopologyVertices.TopologyVertexIndex(vertIndex);
                    var connectedVerts = _workingMesh.TopologyVertices.MeshVertexIndices(topoVertIndex);

                    foreach (var connectedVert in connectedVerts)
                    {
                        firstGuess += _workingMesh.Normals[connectedVert];
                    }

                    firstGuess.Unitize();
                }
                else
                {
                    firstGuess = _workingMesh.FaceNormals[index];
                }


                // Both orientations are compared because mesh normals may point either way
                // relative to the viewer.
                var inverseFirstGuess = new Vector3d(firstGuess);
                inverseFirstGuess.Reverse();

                // The orientation whose angle to the camera-facing vector is smaller wins; for
                // example, if firstGuess is at 120 degrees and its reverse at 60 degrees, the
                // reverse is kept.
                if (Vector3d.VectorAngle(cameraPlaneVector, firstGuess) <= Vector3d.VectorAngle(cameraPlaneVector, inverseFirstGuess))
                {
                    normal = firstGuess;
                }
                else //Inverse
                {
                    normal = inverseFirstGuess;
                }

                // Rounds the hit to single precision so it compares equal with the Point3f keys
                // used by the vertex and snap tables.
                point = ClayMeshing.PointExtensions.ToPoint3f(point);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Intersects the view ray with _workingMesh; MeshLine returns the face index of each hit,
        /// and both arrays go to GetPointForQuads. No hit gives false, with distance left at
        /// MaxValue.
        /// </summary>
        bool GetPointForQuadsMeshIntersection(Line frustumLine, Vector3d cameraPlaneVector, out Point3d point, out double distance, out Vector3d normal)
        {
            distance = Double.MaxValue;
            point = Point3d.Unset;
            normal = Vector3d.Unset;

            int[] faceIndices;
            var intersectionPoints = Intersection.MeshLine(_workingMesh, frustumLine, out faceIndices);

            if (intersectionPoints == null || intersectionPoints.Length < 1)
            {
                return false;
            }

            return GetPointForQuads(intersectionPoints, faceIndices, cameraPlaneVector, out point, out distance, out normal);
        }

        /// <summary>
        /// Builds the view ray through the screen pixel of mousePoint and returns the projected,
        /// offset point and the raw surface hit for it. When the viewport cannot give a frustum
        /// line, both outputs stay Unset.
        /// </summary>
        bool GetTopoSnapPoint(Point3f mousePoint, out Point3f computedResult, out Point3f finalSnap)
        {
            computedResult = Point3f.Unset;
            finalSnap = Point3f.Unset;

            Line frustumLine;
            var screenPoint = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.WorldToClient(mousePoint);
            if (!RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetFrustumLine(screenPoint.X, screenPoint.Y, out frustumLine))
            {
                return false;
            }

            // Unitize returns a success flag and changes cameraPlaneVector in place; only the
            // direction of the vector matters below.
            var cameraPlaneVector = frustumLine.From - frustumLine.To;
            var unitized = cameraPlaneVector.Unitize();

            // Orient the vector towards the camera
            if (frustumLine.From.DistanceTo(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraLocation) >
                frustumLine.To.DistanceTo(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraLocation))
            {
                cameraPlaneVector.Reverse();
            }

            return GetPointForQuads(mousePoint, frustumLine, cameraPlaneVector, out computedResult, out finalSnap);
        }

        /// <summary>
        /// Same job as the mesh version, but against _part: the intersection point nearest the
        /// camera is taken, then ClosestPoint on the brep supplies the surface normal there. Curve
        /// overlaps returned in cvs are not used.
        /// </summary>
        bool GetPointForQuadsSurfaceIntersection(Line frustumLine, Vector3d cameraPlaneVector, out Point3d point, out double distance, out Vector3d normal)
        {
            // Init out variables
            distance = Double.MaxValue;
            point = Point3d.Unset;
            normal = Vector3d.Unset;

            Curve[] cvs;
            Point3d[] pts;

            // GEOMETRY INTERSECTION
            var intersects = Intersection.CurveBrep(new LineCurve(frustumLine), _part, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out cvs, out pts);
            if (intersects)
            {
                // With several surface crossings, only the one nearest the camera location is
                // kept.
                for (var i = 0; i < pts.Length; i++)
                {
                    var proj_mouse_vector = pts[i] - RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraLocation;
                    if (proj_mouse_vector.Length < distance)
                    {
                        distance = proj_mouse_vector.Length;
                        point = pts[i];
                    }
                }
                Point3d pt;
                ComponentIndex index;
                double u, v;

                // The closest-point query is what yields the normal; without a result the method
                // reports no hit even though the ray crossed the brep.
                var res = _part.ClosestPoint(point, out pt, out index, out u, out v,
                    RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out normal);

                if (res)
                {
                    Vector3d inverse = new Vector3d(normal);
                    var invertRes = inverse.Reverse();
                    // Turns the normal toward the viewer, the same way as the mesh normal choice.
                    if (Vector3d.VectorAngle(cameraPlaneVector, normal) > Vector3d.VectorAngle(cameraPlaneVector, inverse))
                    {
                        normal = inverse;
                    }
                    return true;
                }

            }
            return false;


        }

        /// <summary>
        /// Snapping function
        /// </summary>
        bool GetPointForQuads(Point3f mousSnapPoint, Line frustumLine, Vector3d cameraPlaneVector, out Point3f computedResult, out Point3f finalSnap)
        {
            // Runs both the mesh and the brep intersection for the same ray so that whichever
            // surface is in front of the other is used.
            Point3d intersectPointFrustumMeshIntersection;
            double distanceFrustumMeshIntersection;
            Vector3d normalFrustumMeshIntersection;
            var intersectionFrustmuMeshIntersection = GetPointForQuadsMeshIntersection(frustumLine, cameraPlaneVector, out intersectPointFrustumMeshIntersection, 
                out distanceFrustumMeshIntersection, out normalFrustumMeshIntersection);


            // GEOMETRY INTERSECTION
            Point3d intersectPointFrustumNurbsIntersection;
            double distanceFrustumNurbsIntersection;
            Vector3d normalFrustumNurbsIntersection;
            var intersectionFrustmuNurbsIntersection = GetPointForQuadsSurfaceIntersection(frustumLine, cameraPlaneVector, out intersectPointFrustumNurbsIntersection, 
                out distanceFrustumNurbsIntersection, out normalFrustumNurbsIntersection);


            Point3d usedPoint;
            Vector3d usedNormal;

            // Both surfaces hit: the smaller camera distance decides, and on equal distances the
            // brep hit is used because the test is strict.
            if (intersectionFrustmuNurbsIntersection && intersectionFrustmuMeshIntersection)
            {
                // The closest intersection wins
                usedPoint = distanceFrustumMeshIntersection < distanceFrustumNurbsIntersection ? intersectPointFrustumMeshIntersection : intersectPointFrustumNurbsIntersection;
                usedNormal = distanceFrustumMeshIntersection < distanceFrustumNurbsIntersection ? normalFrustumMeshIntersection : normalFrustumNurbsIntersection;

            }
            else if (intersectionFrustmuNurbsIntersection)
            {
                usedPoint = intersectPointFrustumNurbsIntersection;
                usedNormal = normalFrustumNurbsIntersection;
            }
            else if (intersectionFrustmuMeshIntersection)
            {
                usedPoint = intersectPointFrustumMeshIntersection;
                usedNormal = normalFrustumMeshIntersection;
            }
            else
            {
                // Nothing under the cursor: both outputs fall back to the raw mouse point and the
                // caller is told false.
                finalSnap = computedResult = mousSnapPoint;
                return false;
            }

            // A unit normal makes the translation below exactly Tolerance long.
            bool res = usedNormal.Unitize();

            // Apply parameters
            finalSnap = ClayMeshing.PointExtensions.ToPoint3f(usedPoint);

            // Pushes the point off the surface along the normal; for example, a hit at (0,0,0)
            // with normal (0,0,1) and Tolerance 0.5 gives (0,0,0.5) in computedResult, while
            // finalSnap keeps (0,0,0).
            usedPoint.Transform(Transform.Translation(usedNormal * _toolParameters.Tolerance));
            computedResult = ClayMeshing.PointExtensions.ToPoint3f(usedPoint);

            return true;

        }

        /// <summary>
        /// Returns the first face corner within model tolerance of pt, testing A, B, C and then D
        /// for quads only, or -1 when pt lies inside the face.
        /// </summary>
        int GetVertexIndexFromFace(Point3d pt, MeshFace face)
        {
            if ((pt - _workingMesh.Vertices[face.A]).Length < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                return face.A;
            }

            if ((pt - _workingMesh.Vertices[face.B]).Length < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                return face.B;
            }

            if ((pt - _workingMesh.Vertices[face.C]).Length < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                return face.C;
            }

            if (face.IsQuad)
            {
                if ((pt - _workingMesh.Vertices[face.D]).Length < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                {
                    return face.D;
                }
            }

            return -1;
        }

        /// <summary>
        /// Rebuilds the intersection targets when retopology is on. The retopology mesh must be
        /// built before the working mesh because the working mesh appends it. When
        /// isAddFaceMeshUpdated is true, as after an undo, only the clay part is rebuilt and the
        /// retopology mesh and brep are reused.
        /// </summary>
        void ManageWorkingMeshes(bool isAddFaceMeshUpdated)
        {
            if (_toolParameters.autoClose)
            {

                if (!isAddFaceMeshUpdated)
                {
                    // COMPUTING FRUSTUM ISECT MESH
                    UpdateWorkingMeshForRetopology();
                }

                // COMPUTING ADDFACE ISECT MESH
                UpdateWorkingMeshForAddFace();

                if (!isAddFaceMeshUpdated)
                {
                    UpdatePart();
                }
            }
            else
            {
                // Retopology off: the intersection geometry is released.
                _workingMesh?.Dispose();
                _part?.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds _part from every brep and every extrusion in the document; extrusions are
        /// converted to breps first.
        /// </summary>
        void UpdatePart()
        {
            var breps = RhinoDoc.ActiveDoc.Objects.GetObjectList(ObjectType.Brep);
            var extrusions = RhinoDoc.ActiveDoc.Objects.GetObjectList(ObjectType.Extrusion);

            _part = new Brep();

            foreach (var rhinoObject in breps)
            {
                _part.Append(rhinoObject.Geometry as Brep);
            }

            foreach (var rhinoObject in extrusions)
            {
                _part.Append((rhinoObject.Geometry as Extrusion)?.ToBrep());
            }
        }

        /// <summary>
        /// Only plain meshes go in; clay objects are skipped because they are added through the
        /// working mesh instead.
        /// </summary>
        private void UpdateWorkingMeshForRetopology()
        {
            _retopoMesh = new Mesh();

            // Only the plain meshes of the document are retopology targets
            foreach (var rhinoObject in RhinoDoc.ActiveDoc.Objects.GetObjectList(ObjectType.Mesh))
            {
                if (rhinoObject is ClayObjectBase)
                {
                    continue;
                }

                _retopoMesh.Append(rhinoObject.Geometry as Mesh);
            }

            // Normals are needed for the vertex-normal averaging in GetPointForQuads; Compact
            // removes unused vertices.
            var normComputed = _retopoMesh.Normals.ComputeNormals();
            var compacted = _retopoMesh.Compact();
        }

        /// <summary>
        /// Joins the meshes of the clay objects into one target, computes its normals, then appends
        /// the retopology mesh, which already has normals of its own.
        /// </summary>
        private void UpdateWorkingMeshForAddFace()
        {
            _workingMesh = new Mesh();
            // Combination of all meshes to create a unique target mesh
            foreach (var clayObject in DocumentTools.GetObjects<ClayObjectBase>(true, true))
            {
                _workingMesh.Append(clayObject.Geometry as Mesh);
            }

            var normComputed = _workingMesh.Normals.ComputeNormals();
            var compacted = _workingMesh.Compact();
            _workingMesh.Append(_retopoMesh);
        }

        #endregion Utils

        #region Territorial

        public static ClayooAddFaceCommand Instance => _instance;

        public override string EnglishName => Common._ClayAppendFace;

        public override string LocalName => Localize._ClayAppendFace;

        /// <summary>
        /// Runs the command by its English name with the script prefix so the scripted form is
        /// used.
        /// </summary>
        public static void Hotkey()
        {
            RunScriptHelper.Run("-_" + Common._ClayAppendFace, true, "");
        }
        public static string HotkeyTitle(Guid guid)
        {
            return Localize.cAppendFace;
        }
        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_APPEND_FACE;
        }
        #endregion

        #region Commands management
        /// <summary>
        /// The selection path is tried only when clay objects are selected in vertex or edge mode.
        /// In any other case res stays Failure, the document selection is cleared and the
        /// interactive loop runs instead. Dispose is called on every path that gets past the base
        /// check.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
            {
                return Result.Failure;
            }

            var res = Result.Failure;

            var selectedClays = DocumentTools.GetSelectedObjects<ClayObjectBase>();

            if (selectedClays.Count > 0)
            {
                if (SelectionCallback.Instance.SelectionMode == SelectionMode.Component || SelectionCallback.Instance.SelectionMode == SelectionMode.Edge)
                {
                    res = RunCmdFromSelection(selectedClays, SelectionCallback.Instance.SelectionMode);
                }
            }

            if (res == Result.Failure)
            {
                RhinoDoc.ActiveDoc.Objects.UnselectAll();
                res = RunCmdFromSelection(mode);
            }

            Dispose();
            return res;
        }

        /// <summary>
        /// Builds faces from an existing selection. An object with at least 2 selected edges, or at
        /// least 3 selected vertices, is handled on its own; objects with fewer are collected so
        /// that they can be combined across objects.
        /// </summary>
        private Result RunCmdFromSelection(List<ClayObjectBase> allClayObjects, SelectionMode selectionMode)
        {
            //No selection
            if (selectionMode == SelectionMode.Solid || selectionMode == SelectionMode.Face)
            {
                return Result.Failure;
            }

            var comp = new List<Tuple<ClayObjectBase, List<int>>>();
            var edge = new List<Tuple<ClayObjectBase, List<int>>>();

            // In edge mode two edges can already span a face, and in vertex mode three points can.
            var compareCount = (selectionMode == SelectionMode.Edge) ? 2 : 3;

            foreach (var selectedClay in allClayObjects)
            {
                var indices = selectedClay.GetSelectionData().Item1;

                if (indices.Count >= compareCount)
                {
                    comp.Add(new Tuple<ClayObjectBase, List<int>>(selectedClay, indices));
                }
                else
                {
                    edge.Add(new Tuple<ClayObjectBase, List<int>>(selectedClay, indices));
                }
            }

            if (edge.Count > 0)
            {
                // A lone partial selection is paired with one full selection so that the combine
                // step has two objects; for example, object A with 1 edge and object B with 3
                // edges are combined, and B is not handled separately.
                if (edge.Count < 2 && comp.Count>0)
                {
                    edge.Add(comp[0]);
                    comp.RemoveAt(0);
                }

                // Does nothing when fewer than two objects are in the list.
                SmartHandlecompAndEdgeSelection(edge, selectionMode);
            }

            // Edge and components selection
            foreach (var selecMesh in comp)
            {
                switch (selectionMode)
                {
                    case SelectionMode.Edge:
                        HandleEdgeSelection(selecMesh.Item1, selecMesh.Item2);
                        break;
                    case SelectionMode.Component:
                        HandleCompSelection(selecMesh.Item1, selecMesh.Item2);
                        break;
                }
            }
            // Per-object errors are only written to the command line, so the result here is
            // Success.
            return Result.Success;
        }

        /// <summary>
        /// Builds quads from the selected edges with MergeChainedLoops and replaces the object with
        /// the first resulting clay. On error the message is written to the command line and the
        /// object is left unchanged.
        /// </summary>
        private void HandleEdgeSelection(ClayObjectBase clayObject, List<int> selectedIndices)
        {
            SymmetryInfoV2 oldSymm;
            Clay finalClay;
            List<int> finalSelectedIndices;

            // Get target Clay and selection
            GetModifyingMesh(clayObject, SelectionMode.Edge, selectedIndices, out finalClay, out finalSelectedIndices, out oldSymm);

            // Compute submesh by creating new quads from edge
            var res = ClayMeshing.ClayCutter.MergeChainedLoops(finalClay, finalSelectedIndices);

            if (res.HasError)
            {
                RhinoApp.WriteLine(res.ErrorMessage);
                return;
            }
            ReplaceClayInDocument(clayObject, res.Clays[0], oldSymm);
        }

        /// <summary>
        /// Builds a replacement object that keeps the smooth level of the old one and uses the
        /// current dominant visualization and the given symmetry. Replace keeps the document id of
        /// the object.
        /// </summary>
        private void ReplaceClayInDocument(ClayObjectBase clayObject, Clay finalClay, SymmetryInfoV2 newSymm)
        {
            // Create new Clay object for replacement                
            var cObj = ClayMeshBuilder.CreateClayObject(finalClay, SelectionCallback.Instance.DominantVisualization, clayObject.SmoothLevel, newSymm);
            var success = RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(clayObject.Id), cObj);
        }

        /// <summary>
        /// Treats the selected vertices as one loop and fills it with BuildFromLoops, then replaces
        /// the object with the first result.
        /// </summary>
        private void HandleCompSelection(ClayObjectBase clayObject, List<int> selectedIndices)
        {
            
            SymmetryInfoV2 oldSymm;
            Clay finalClay;
            List<int> finalSelectedIndices;

            // Get target Clay and selection
            GetModifyingMesh(clayObject, SelectionMode.Component, selectedIndices, out finalClay, out finalSelectedIndices, out oldSymm);
            // The nesting holds one group with one loop, in the form BuildFromLoops takes.
            var selectedIndicesAsList = new List<List<List<int>>>{
                new List<List<int>>{
                    finalSelectedIndices
                }
            }
            ;

            var res = ClayMeshing.ClayCutter.BuildFromLoops(finalClay, selectedIndicesAsList, uint.MaxValue);

            if (res.HasError)
            {
                RhinoApp.WriteLine(res.ErrorMessage);
                return;
            }

            ReplaceClayInDocument(clayObject, res.Clays[0], oldSymm);
            return;
        }

        // Handle in Clay only
        private void GetModifyingMesh(ClayObjectBase clayObject,
            SelectionMode selectionMode,
            List<int> inputSelectedIndices,
            out Clay finalClay,
            out List<int> finalSelectedIndices,
            out SymmetryInfoV2 oldSymm)
        {
            // Init Clay
            oldSymm = clayObject.GetSymmetryInfo();
            // By default the symmetric clay and the stored selection snapshot are used.
            finalClay = clayObject.GetClay();
            finalSelectedIndices = clayObject.GetSelectionSnapshot().Item1;

            // When the selection spans more than one symmetry set, symmetry cannot be kept: the
            // primitive clay and the raw input indices are used, symmetry is dropped and the
            // broken-symmetry flag is raised.
            if (oldSymm.HasSymmetry)
            {
                if (ClayMeshing.SymmetrySelector.BuildSymmetryMap(inputSelectedIndices, selectionMode, oldSymm,
                    finalClay).GetSelectionType() == ClayKernel.Symmetry.Selection.SymmetrySelectionType.MultipleSet)
                {
                    SelectionCallback.Instance.SymmetryBroken = true;
                    finalClay = clayObject.PrimitiveClay;
                    finalSelectedIndices = inputSelectedIndices;
                    oldSymm = SymmetryInfoV2.Empty;
                }
            }
        }

        /// <summary>
        /// Combines several objects into one clay and fills a single loop made of their selected
        /// vertices. Each object's vertex indices are shifted by the vertex count of the objects
        /// before it; for example, with A at 10 vertices and B at 8, vCounts is [0,10], meshCount
        /// is 18, and B's vertex 3 becomes 13.
        /// </summary>
        private void SmartHandlecompAndEdgeSelection(List<Tuple<ClayObjectBase, List<int>>> mSelEdges, SelectionMode selMode)
        {
            if (mSelEdges.Count < 2)
            {
                return;
            }

            int meshCount = 0;
            var vCounts = new int[mSelEdges.Count];
            var cls = new Clay[mSelEdges.Count];
            var objs = new ClayObjectBase[mSelEdges.Count];

            // One group holding one loop, which collects the shifted indices of all objects.
            var finalSel = new List<List<List<int>>>(1) { new List<List<int>>(1){new List<int>(1)}};


            for (var j = 0; j < mSelEdges.Count; j++)
            {
                objs[j] = mSelEdges[j].Item1;
                cls[j] = mSelEdges[j].Item1.GetClay();

                vCounts[j] = meshCount;
                meshCount += cls[j].Vertices.Length;

                foreach (var sel in mSelEdges[j].Item2)
                {
                    if (selMode == SelectionMode.Component)
                    {
                        // Vertex selections are added as they come, without a duplicate check.
                        finalSel[0][0].Add(sel + vCounts[j]);

                    }
                    else
                    {
                        // In edge mode both endpoints of each selected edge are added, and a
                        // shared endpoint only once.
                        var index = cls[j].Edges[sel].I + vCounts[j];
                        if (!finalSel[0][0].Contains(index))
                        {
                            finalSel[0][0].Add(index);
                        }
                        index = cls[j].Edges[sel].J + vCounts[j];
                        if (!finalSel[0][0].Contains(index))
                        {
                            finalSel[0][0].Add(index);
                        }
                    }

                }
            }

            // CombineClays uses meshCount and the offsets from the loop above, so the shifted
            // indices in finalSel address the combined clay.
            var clayRes = ClayMeshing.ClayCutter.CombineClays(cls, meshCount, vCounts);
            var newFinalMeshRes = ClayMeshing.ClayCutter.BuildFromLoops(clayRes, finalSel, uint.MaxValue);
            
            if (newFinalMeshRes.HasError)
            {
                RhinoApp.WriteLine(newFinalMeshRes.ErrorMessage);
                return;
            }

            // On success the combined result replaces the first object and the others are removed;
            // on error nothing in the document changes.
            ConvertSymmConcatMeshToSingle(objs, newFinalMeshRes.Clays[0]);
            return;
        }

        /// <summary>
        /// Replaces the first object with the combined clay, without symmetry, and quietly deletes
        /// every other object that was merged into it.
        /// </summary>
        private void ConvertSymmConcatMeshToSingle(ClayObjectBase[] clayObjects, Clay meshAllConcatenated)
        {
            // Create new Clay object for replacement                
            var cObj = ClayMeshBuilder.CreateClayObject(meshAllConcatenated, SelectionCallback.Instance.DominantVisualization, clayObjects[0].SmoothLevel, SymmetryInfoV2.Empty);
           
            var success = RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(clayObjects[0].Id), cObj);

            // Remove the other merged objects
            for (var i = 1; i < clayObjects.Length; i++)
            {
                
                var deleted = RhinoDoc.ActiveDoc.Objects.Delete(new ObjRef(clayObjects[i].Id), true);
            }
        }

        /// <summary>
        /// Interactive path: state is set up, the mouse-move preview is hooked only in interactive
        /// mode, and the input loop runs. An ArgumentException raised while a face is built ends
        /// the command with Failure after the same cleanup.
        /// </summary>
        private Result RunCmdFromSelection(RunMode runMode)
        {
            GetCmdParams(runMode);
            if (runMode == RunMode.Interactive)
            {
                _getPoint.MouseMove += Clayoos_GetPoint_OnMouseMove;
            }
            try
            {
                QueryInput();
            }
            catch (ArgumentException)
            {
                end();
                return Result.Failure;
            }
            return end();
        }
        
        /// <summary>
        /// Unhooks the overlay handlers, restores the selection mode saved by GetCmdParams and
        /// re-enables selection; it always reports Success.
        /// </summary>
        private Result end()
        {
            ExtensionClayDisplayConduit(false);
            SelectionCallback.Instance.SelectionMode = _previousSelectionMode;
            SelectionCallback.Instance.IsSelectionActive = true;

            return Result.Success;
        }

        #endregion

        #region Commands parts

        /// <summary>
        /// Resets all per-run state before the input loop. The order matters: _getPoint must exist
        /// before the prompt and the snap points are set on it, the vertex dictionary must be empty
        /// before it is refilled, and the working meshes are built last.
        /// </summary>
        private void GetCmdParams(RunMode runMode)
        {
            if (_toolParameters == null)
            {
                _toolParameters = new AddFaceSettings();
            }

            _vertexIndices = new Dictionary<Point3f, int>();
            _vertexDictionary = new Dictionary<Point3f, List<Tuple<Guid, int>>>();
            _associatedIndices = new Dictionary<Guid, List<int>>();
            _vertices = new List<Point3f>();

            // Autoquad on means four points close a face; off means the face waits for Enter or
            // 100 points.
            _mMaxQuadVertCount = _toolParameters.previewEnabled ? AutoQuadVertexCount : MaxQuadVertexCount;
            _maskedCache = new List<int>(_mMaxQuadVertCount);
            _boundingBox = new BoundingBox();

            _cache = new List<ObjectSwapAction>();
            _lastGeneratedFace = new List<int>();
            _snaps = new HashSet<Point3d>();

            _index = -1;

            _mArrows.Clear();

            ExtensionClayDisplayConduit(runMode == RunMode.Interactive);

            _previousSelectionMode = SelectionCallback.Instance.SelectionMode;

            // Document selection stays active only in FromEdge mode, and only edges can be
            // selected.
            SelectionCallback.Instance.IsSelectionActive = (_toolParameters.Mode == AddFaceMode.FromEdge);
            SelectionCallback.Instance.SelectionMode = SelectionMode.Edge;

            InitializeGetPoint();
            InitializeCommandPrompt();
            ConvertSelectionToVertices();
            UpdateSnapPoints();
            ManageWorkingMeshes(false);
        }

        /// <summary>
        /// Each pass asks for an edge when no point is collected and the mode is not Point, and
        /// asks for a point otherwise. Enter ends the loop only when HandleValidation says so.
        /// Cancel first drops the face in progress, and a second Cancel with nothing collected
        /// leaves the loop.
        /// </summary>
        private void QueryInput()
        {
            // Input object query loop
            bool queryMore = true;
            while (queryMore)
            {
                GetBaseClass getter;

                if (_maskedCache.Count == 0 && _toolParameters.Mode != AddFaceMode.Point)
                {
                    // HandleGetResultForObject already runs the edge pick, so the getter's Result
                    // below is the outcome of that pick.
                    var getObject = GetGetObject();
                    HandleGetResultForObject(ref getObject);
                    getter = getObject;
                }
                else
                {
                    var rslt = _getPoint.Get();
                    getter = _getPoint;
                }
                
                var crslt = getter.Result();

                switch (crslt)
                {
                    case GetResult.Option:
                        HandleOption(getter);
                        break;
                    case GetResult.Nothing:
                        queryMore = HandleValidation();
                        break;
                    case GetResult.Cancel:
                        if (_maskedCache.Count > 0)
                        {
                            _maskedCache.Clear();
                            _mArrows.Clear();
                            InitializeCommandPrompt();
                        }
                        else
                        {
                            queryMore = false;
                        }
                        break;
                    default:
                        // Other results, such as an object result, need nothing more here; the
                        // loop asks again.
                        if (crslt == GetResult.Point)
                        {
                            HandleGetPointDefault();
                        }
                        break;
                }

                // The object getter assigned the option index fields last, so the point getter's
                // options are rebuilt and those fields match it again.
                if (getter != _getPoint)
                {
                    InitializeGetPoint();
                }
            }
        }

        private void HandleGetResultForObject(ref GetObject go)
        {
            // Get edge
            var getFaceResult = GetEdgeSelection(go);

            // Any result other than an object or Enter leaves the face unchanged.
            if (getFaceResult != GetResult.Object && getFaceResult != GetResult.Nothing)
            {
                //Bail
                return;
            }

            // LOOK For a edge selection, store its vertices and clear the selection in the original
            ClayObjectBase cObjFoPoint = null;
            var indexFoPoint = -1;
            foreach (var currentPair in ObjectSelectionState.CreateSelectionStates(go.Objects()))
            {
                cObjFoPoint = currentPair.Value.ClayObjectSelected;
                // Only one edge can be picked, so the first selected index is that edge.
                indexFoPoint = currentPair.Value.DocumentSelection[0];
                var edge = cObjFoPoint.PrimitiveClay.Edges[indexFoPoint];
                AddPointToCacheIfValid(cObjFoPoint.PrimitiveClay.Vertices[edge.I].Location, cObjFoPoint.Id, edge.I);
                var addVertex2 = AddPointToCacheIfValid(cObjFoPoint.PrimitiveClay.Vertices[edge.J].Location, cObjFoPoint.Id, edge.J);
                cObjFoPoint.SetSelectedIndices(new List<int>(), true);
            }

            if (indexFoPoint < 0 || cObjFoPoint == null)
            {
                return;
            }

            // Chain mode needs the ordered boundary loop to keep adding faces along it.
            if (_toolParameters.Mode == AddFaceMode.Chain)
            {
                AppendFaceOrTriInCompleteChain(cObjFoPoint, indexFoPoint);
            }

            InitializeCommandPrompt();
        }

        /// <summary>
        /// Selects every boundary edge connected to the picked one, orders them into a vertex loop
        /// and appends each loop vertex to the shared vertex list, storing the indices in
        /// _lastGeneratedFace. When the loop cannot be ordered a message is written, and vertices
        /// are still added if indices came back.
        /// </summary>
        private void AppendFaceOrTriInCompleteChain(ClayObjectBase cObjFoPoint, int indexFoPoint)
        {
            var selectionOrError = ClayMeshing.BitArrayHelpers.SelectWhereConnected(cObjFoPoint.PrimitiveClay, ClayMeshing.BitArrayHelpers.IsBoundaryEdge, new List<int>() { indexFoPoint });

            if (selectionOrError.HasError)
            {
                return;
            }

            var orderedVertices = ClayMeshing.BitArrayHelpers.GetOrderedEdgeLoop(cObjFoPoint.PrimitiveClay, selectionOrError.Indices);
            if (orderedVertices.HasError)
            {
                RhinoApp.WriteLine(Localize.sThe_geometry_is_not_valid);
            }

            if (orderedVertices.Indices == null)
            {
                return;
            }

            foreach (var index in orderedVertices.Indices)
            {
                var location = cObjFoPoint.PrimitiveClay.Vertices[index].Location;
                _lastGeneratedFace.Add(AddVertexForOrderedIndices(location));
            }
        }

        /// <summary>
        /// Switches the document to edge picking for a single pick and restores the previous
        /// selection mode and active state afterwards. The overlay is off during the pick and
        /// turned back on after it, and the clay objects' state is set on for the pick and off
        /// after.
        /// </summary>
        private GetResult GetEdgeSelection(GetObject go)
        {
            DocumentTools.SetClayObjectsState(true);

            var wasSelectionActive = SelectionCallback.Instance.IsSelectionActive;
            var prevSelectionMode = SelectionCallback.Instance.SelectionMode;

            // Only edges can be picked
            SelectionCallback.Instance.SelectionMode = SelectionMode.Edge;
            SelectionCallback.Instance.IsSelectionActive = true;

            ExtensionClayDisplayConduit(false);
            var getFaceResult = go.GetMultiple(1, 1);
            ExtensionClayDisplayConduit(true);

            DocumentTools.SetClayObjectsState(false);

            SelectionCallback.Instance.IsSelectionActive = wasSelectionActive;
            SelectionCallback.Instance.SelectionMode = prevSelectionMode;

            return getFaceResult;
        }

        /// <summary>
        /// Sub-object mesh-edge getter with the same options as the point getter; accepting nothing
        /// lets Enter return Nothing, which QueryInput handles as validation.
        /// </summary>
        private GetObject GetGetObject()
        {
            var go = new GetObject
                     {
                         SubObjectSelect = true
                     };
            go = (GetObject)ConstructOptions(go);
            go.AcceptNothing(true);
            go.GeometryFilter = ObjectType.MeshEdge;
            go.DeselectAllBeforePostSelect = false;
            go.OneByOnePostSelect = false;
            go.EnableHighlight(false);
            go.SetCommandPrompt(Localize.sSelect_an_edge);

            return go;
        }

        /// <summary>
        /// Decides what Enter does. With fewer than 3 points the loop ends without a face. With
        /// exactly 3 points in Chain mode it also ends. Otherwise the face is built and the loop
        /// goes on; for example, 3 points in Point mode give a triangle.
        /// </summary>
        private bool HandleValidation()
        {
            // Without a face to create, stop the operation
            if (_maskedCache.Count < 3)
            {
                return false;
            }
            if (_maskedCache.Count >= 3)
            {
                if (_maskedCache.Count == 3)
                {
                    if (_toolParameters.Mode == AddFaceMode.Chain)
                    {
                        return false;
                    }
                }
                CreateFace();
            }
            return true;
        }

        /// <summary>
        /// The clicked point becomes the base point of the next pick, which gives the rubber band
        /// from the last click.
        /// </summary>
        private void HandleGetPointDefault()
        {
            AddPickedPoint();

            _clickBackface = _getPoint.Point();

            InitializeGetPoint();
        }

        /// <summary>
        /// Adds the clicked point to the face and updates the prompt. From the second point on, a
        /// preview segment is drawn from the newest point back to the previous one. When the count
        /// reaches _mMaxQuadVertCount the face is built at once; with autoquad on, the fourth click
        /// makes a quad.
        /// </summary>
        private void AddPickedPoint()
        {
            var point = ClayMeshing.PointExtensions.ToPoint3f(_getPoint.Point());
            // Fails when the point maps to a vertex already in the face, and the click is then
            // ignored.
            if (!AddPointToCacheIfValid(point, Guid.Empty, -1))
            {
                return;
            }

            if (_maskedCache.Count == 1)
            {
                _getPoint.SetCommandPrompt(Localize.sSelect_a_point);
                return;
            }

            if (_maskedCache.Count > 1)
            {
                _mArrows.Add(new Line(_vertices[_maskedCache.Last()], _vertices[_maskedCache[_maskedCache.Count - 2]]));

                if (_maskedCache.Count == _mMaxQuadVertCount)
                {
                    CreateFace();
                    return;
                }

                if (_maskedCache.Count >= 3)
                {
                    _getPoint.SetCommandPrompt(Localize.sSelect_a_point_or_click__Enter__to_validate);
                }
            }
        }

        // Creates the face from the picked vertices, stores it for undo and prepares the next one
        private void CreateFace()
        {
            // Previews of the finished face are cleared before the new face is built.
            _mArrows.Clear();
            _arrowFrom = _arrowTo = Line.Unset;

            // Handle the actual face creation
            var faceRequest = BuildFace(_vertices, _maskedCache);

            var clayObject = ClayMeshBuilder.CreateClayObject(faceRequest.Geometry, SelectionCallback.Instance.DominantVisualization, faceRequest.Index, faceRequest.Symmetry);
            RhinoDoc.ActiveDoc.Objects.AddRhinoObject(clayObject);
            if (faceRequest.ObjectAttributes != null)
            {
                var success = RhinoDoc.ActiveDoc.Objects.ModifyAttributes(clayObject, faceRequest.ObjectAttributes, true);
            }

            // With welding on, the objects merged into the new face are deleted from the document
            // and kept here so that undo can swap them back.
            var elementsToMove = GetExistingObjectsFromCache();

            // A new action drops any undone actions after _index; for example, with 3 entries and
            // _index 0 after two undos, entries 2 and 1 are removed, the new entry becomes index
            // 1.
            while (_cache.Count - 1 > _index)
            {
                _cache.RemoveAt(_cache.Count - 1);
            }
            var tuple = new ObjectSwapAction(new List<ClayObjectBase> { clayObject }, 
                elementsToMove, 
                _toolParameters.Mode,
                _maskedCache,
                _lastGeneratedFace);

            _cache.Add(tuple);
            _index++;

            // The new object changes vertex locations in the document, so the location table is
            // rebuilt.
            ConvertSelectionToVertices();

            InitializeGetPoint();

            //immediatly select the appended face
            var newMask = new List<int>(_maskedCache);
            _maskedCache = new List<int>(_mMaxQuadVertCount);
            InitializeCommandPrompt();
            // In Chain mode the next face starts as a triangle taken from the loop; in the other
            // modes it starts empty.
            var res = IsLastFaceCreatedMergeableWithSelection(newMask);
            ResetMask(res);
            // Associations are rebuilt for any seeded vertices, and the snap points then include
            // the new boundary.
            UpdatedCachedVertices();
            UpdateSnapPoints();
        }

        /// <summary>
        /// With welding on, each touched object still in the document is removed quietly and
        /// returned; ids that no longer resolve are skipped. With welding off the list is empty.
        /// </summary>
        private List<ClayObjectBase> GetExistingObjectsFromCache()
        {
            // Select the base object for changes
            var res = new List<ClayObjectBase>(_associatedIndices.Count);
            if (_toolParameters.snapEnabled)
            {
                foreach (var index in _associatedIndices)
                {
                    var objNoInvisible = RhinoDoc.ActiveDoc.Objects.Find(index.Key) as ClayObjectBase;
                    if (objNoInvisible != null)
                    {
                        res.Add(objNoInvisible);
                        var deleted = RhinoDoc.ActiveDoc.Objects.Delete(index.Key, true);
                        
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Rebuilds the object associations from scratch for the points in the current face; points
        /// that lie on no clay vertex add nothing.
        /// </summary>
        private void UpdatedCachedVertices()
        {
            _associatedIndices.Clear();
            foreach (var selectedIndice in _maskedCache)
            {
                var vertexLookup = _vertices[selectedIndice];
                if (!_vertexDictionary.ContainsKey(vertexLookup))
                {
                    continue;
                }
                foreach (var associatedVertex in _vertexDictionary[vertexLookup])
                {
                    AddIndicesToList(associatedVertex.Item1, associatedVertex.Item2);
                }
            }
        }


        /// <summary>
        /// Indexes every clay vertex by its exact location; the recorded index is the position in
        /// the object's primitive clay vertex array.
        /// </summary>
        private void ConvertSelectionToVertices()
        {
            _vertexDictionary.Clear();
            var allClayObjects = DocumentTools.GetObjects<ClayObjectBase>(true, true);

            foreach (var clay in allClayObjects)
            {
                var index = 0;
                foreach (var vertex in clay.PrimitiveClay.Vertices)
                {
                    if (!_vertexDictionary.ContainsKey(vertex.Location))
                    {
                        _vertexDictionary.Add(vertex.Location, new List<Tuple<Guid, int>>());
                    }
                    _vertexDictionary[vertex.Location].Add(new Tuple<Guid, int>(clay.Id, index));
                    ++index;
                }
            }
        }

        /// <summary>
        /// Seeds the next Chain face from the stored loop and the face just made, consuming one
        /// loop vertex. For example, with loop [5,6,7,8] and face [5,6,9], the loop becomes [8,7,6]
        /// and the result is [7,8,9]. With face [5,8,9] the loop becomes [6,7,8] and the result is
        /// [7,6,9]. Outside Chain mode, or with under two loop vertices left, the result is empty.
        /// </summary>
        private List<int> IsLastFaceCreatedMergeableWithSelection(List<int> newMask)
        {
            // Optimize condition running by blocking off previous quad operations
            if (_toolParameters.Mode == AddFaceMode.Chain)
            {
                // Verify if the face completes the selection
                if (_lastGeneratedFace.Count >= 2)
                {
                    var output = new List<int>(_mMaxQuadVertCount);

                    if (_lastGeneratedFace[0] == newMask[0])
                    {
                        if (_lastGeneratedFace[1] == newMask[1])
                        {
                            // The face runs along the loop in its stored direction, so the loop is
                            // reversed and its old first vertex is dropped to walk the other way.
                            _lastGeneratedFace.Reverse();
                            _lastGeneratedFace.RemoveAt(_lastGeneratedFace.Count - 1);
                        }
                        else
                        {
                            _lastGeneratedFace.RemoveAt(0);
                        }
                    }

                    else
                    {
                        _lastGeneratedFace.RemoveAt(0);
                    }

                    if (_lastGeneratedFace.Count >= 2)
                    {
                        output.Add(_lastGeneratedFace[1]);
                        output.Add(_lastGeneratedFace[0]);

                        //We bridge to triangle
                        var bridge = newMask[newMask.Count - 1];


                        // The last point of the face just made becomes the third corner, bridging
                        // the next loop edge to it.
                        output.Add(bridge);

                        return output;
                    }
                }
            }

            return new List<int>();
        }

        /// <summary>
        /// Adds one point to the face. With retopology on, a point that is not already a snap point
        /// is replaced by its projected, offset position. The point is then tied to its owning
        /// objects: the given guid and index for an edge endpoint, or every object with a vertex at
        /// exactly that location for a free click. It returns false when its vertex index is
        /// already in the face.
        /// </summary>
        private bool AddPointToCacheIfValid(Point3f point, Guid guid, int index)
        {
            Point3f nrstPt = point;
            Point3f pt;
            if (_toolParameters.autoClose)
            {
                if (!_snaps.Contains(point))
                {
                    var res = GetTopoSnapPoint(point, out nrstPt, out pt);
                }
            }

            // An edge endpoint comes with its owner, so no location lookup is needed.
            if (guid != Guid.Empty)
            {
                AddIndicesToList(guid, index);
            }
            else if (_vertexDictionary.ContainsKey(nrstPt))
            {
                foreach (var existingPair in _vertexDictionary[nrstPt])
                {
                    AddIndicesToList(existingPair.Item1, existingPair.Item2);
                }
            }

            // Store vertex index
            var ptIndex = AddVertexForOrderedIndices(nrstPt);
            if (_maskedCache.Contains(ptIndex))
            {
                return false;
            }
            var pt3d = new Point3d(nrstPt);

            // Registering the point as a snap point lets later picks land on exactly the same
            // location and reuse its index.
            if (!_snaps.Contains(pt3d))
            {
                var res = _snaps.Add(pt3d);
                var snapIndex = _getPoint.AddSnapPoint(pt3d);
            }

            // Store vertex
            _maskedCache.Add(ptIndex);
            _boundingBox.Union(nrstPt);
            return true;
        }

        /// <summary>
        /// Returns the index of the point in _vertices, appending it if new; a new index equals the
        /// count before insertion, so keys and list positions stay in step. For example, the first
        /// point gets 0 and any exact repeat of it gets 0 again.
        /// </summary>
        private int AddVertexForOrderedIndices(Point3f point)
        {
            if (!_vertexIndices.ContainsKey(point))
            {
                _vertexIndices.Add(point, _vertexIndices.Count);
                _vertices.Add(point);
            }
            return _vertexIndices[point];
        }

        /// <summary>
        /// Appends without a duplicate check, so a vertex reached twice is listed twice.
        /// </summary>
        private void AddIndicesToList(Guid guid, int index)
        {
            if (!_associatedIndices.ContainsKey(guid))
                _associatedIndices.Add(guid, new List<int>());
            _associatedIndices[guid].Add(index);
        }

        /// <summary>
        /// Builds a clay from the masked points and, with welding on and touched objects present,
        /// merges it with them. A build error throws ArgumentException. The plain result uses the
        /// default smooth level, no symmetry and no attributes.
        /// </summary>
        private IsocurveRequest BuildFace(List<Point3f> vertices, List<int> mask)
        {
            var faceResult = ClayMeshing.ClayCutter.BuildFromPoints(vertices, mask);
            if (faceResult.HasError)
            {
                throw new ArgumentException();
            }

            var clay = faceResult.Clays[0];
            if (_toolParameters.snapEnabled)
            {
                if (_associatedIndices.Count > 0)
                {
                    return MergeWithAssociatedObjects(clay);
                }
            }

            return new IsocurveRequest(clay, ClaySettings.SmoothLevel, SymmetryInfoV2.Empty, null);
        }

        /// <summary>
        /// Joins the new face with every touched object. Symmetry is kept only when exactly one
        /// object is touched and its touched vertices stay within one symmetry set; the symmetric
        /// clay is then used, otherwise the primitive clay. Smooth level and attributes come from
        /// the last object found. The zero-offset result is used when it succeeds, and the plain
        /// join otherwise.
        /// </summary>
        private IsocurveRequest MergeWithAssociatedObjects(Clay newFace)
        {
            var clays = new List<Clay>(_associatedIndices.Count + 1);
            var smoothLevel = ClaySettings.SmoothLevel;
            SymmetryInfoV2 symmetry = null;
            var keepSymmetry = false;
            ObjectAttributes attributes = null;

            if (_associatedIndices.Count == 1)
            {
                var pair = _associatedIndices.ElementAt(0);
                var clayObject = RhinoDoc.ActiveDoc.Objects.Find(pair.Key) as ClayObjectBase;
                if (clayObject == null)
                {
                    // With a single touched object, that object must still exist in the document.
                    throw new ArgumentException();
                }

                symmetry = clayObject.GetSymmetryInfo();
                if (symmetry.HasSymmetry)
                {
                    if (ClayMeshing.SymmetrySelector.BuildSymmetryMap(pair.Value, SelectionMode.Component, symmetry, clayObject.GetClay()).GetSelectionType() != ClayKernel.Symmetry.Selection.SymmetrySelectionType.MultipleSet)
                    {
                        keepSymmetry = true;
                    }
                    else
                    {
                        SelectionCallback.Instance.SymmetryBroken = true;
                    }
                }
            }

            foreach (var associatedIndice in _associatedIndices)
            {
                var clayObject = RhinoDoc.ActiveDoc.Objects.Find(associatedIndice.Key) as ClayObjectBase;
                if (clayObject != null)
                {
                    smoothLevel = clayObject.SmoothLevel;
                    attributes = clayObject.Attributes.Duplicate();
                    clays.Add(keepSymmetry ? clayObject.GetClay() : clayObject.PrimitiveClay);
                }
            }

            clays.Add(newFace);

            var combined = ClayMeshing.ClayCutter.JoinClays(clays.ToArray(), _toolParameters.snapEnabled, true);
            if (combined.HasError)
            {
                throw new ArgumentException();
            }

            var merged = ClayMeshing.ClayCutter.OffsetClay(combined.Clays[0], 0);
            return new IsocurveRequest(merged.HasError ? combined.Clays[0] : merged.Clays[0],
                smoothLevel,
                keepSymmetry ? symmetry : SymmetryInfoV2.Empty,
                attributes);
        }

        /// <summary>
        /// Keeps only the first three indices of the seed and redraws the preview; a seed of fewer
        /// than three leaves the face empty.
        /// </summary>
        private void ResetMask(List<int> indices)
        {
            _maskedCache.Clear();
            if (indices.Count >= 3)
            {
                _maskedCache.Add(indices[0]);
                _maskedCache.Add(indices[1]);
                _maskedCache.Add(indices[2]);
            }
            GetPointsFromMask();
        }

        /// <summary>
        /// Sets the prompt for the current mode and point count. In Chain mode a missing or
        /// shorter-than-3 loop is reset, and an edge is asked for until two points are held.
        /// </summary>
        private void InitializeCommandPrompt()
        {
            switch (_toolParameters.Mode)
            {
                case AddFaceMode.Point:

                    _clickBackface = Point3d.Unset;
                    SelectionCallback.Instance.IsSelectionActive = false;
                    _getPoint.SetCommandPrompt(_maskedCache.Count >= 3
                        ? Localize.sSelect_a_point_or_click__Enter__to_validate
                        : Localize.sSelect_a_point);


                    break;
                case AddFaceMode.FromEdge:

                    _getPoint.SetCommandPrompt(_maskedCache.Count < 3 ? Localize.sSelect_an_edge : Localize.sSelect_a_point_or_click__Enter__to_validate);

                    break;
                case AddFaceMode.Chain:
                    if (_lastGeneratedFace == null || _lastGeneratedFace.Count < 3)
                    {
                        _lastGeneratedFace = new List<int>();
                        _getPoint.SetCommandPrompt(_maskedCache.Count < 2 ? Localize.sSelect_an_edge : Localize.sSelect_a_point_or_click__Enter__to_validate);
                    }
                    else
                    {
                        _getPoint.SetCommandPrompt(Localize.sSelect_a_point_or_click__Enter__to_validate);
                    }
                    break;
            }

            return;
        }

        /// <summary>
        /// Adds or removes the three display handlers together; calls must alternate on and off,
        /// since adding twice would subscribe twice.
        /// </summary>
        private void ExtensionClayDisplayConduit(bool isOn)
        {
            if (isOn)
            {
                DisplayPipeline.DrawOverlay += Clayoos_Draw_Overlay;
                DisplayPipeline.CalculateBoundingBox += Clayoos_Calculate_BoundingBox;
                DisplayPipeline.CalculateBoundingBoxZoomExtents += Clayoos_Calculate_BoundingBox;
            }
            else
            {
                DisplayPipeline.DrawOverlay -= Clayoos_Draw_Overlay;
                DisplayPipeline.CalculateBoundingBox -= Clayoos_Calculate_BoundingBox;
                DisplayPipeline.CalculateBoundingBoxZoomExtents -= Clayoos_Calculate_BoundingBox;
            }
        }

        /// <summary>
        /// Rebuilds the preview as an open polyline through the face points: n points give n-1
        /// segments, so 3 points give 2 lines.
        /// </summary>
        private void GetPointsFromMask()
        {
            _mArrows.Clear();
            int t = 0;
            while (t < _maskedCache.Count - 1)
            {
                var index = t + 1;

                var line = new Line(_vertices[_maskedCache[t]], _vertices[_maskedCache[index]]);
                _mArrows.Add(line);

                ++t;
            }
        }

        /// <summary>
        /// Widens the view bounding box to the picked points and every preview line so that zoom
        /// and clipping do not cut them off.
        /// </summary>
        private void Clayoos_Calculate_BoundingBox(object sender, CalculateBoundingBoxEventArgs e)
        {
            var bbx = new BoundingBox(_boundingBox.Min, _boundingBox.Max);

            foreach (var l in _mArrows)
            {
                if (l!=Line.Unset){
                    bbx.Union(l.BoundingBox);

                }
            }
            if (_arrowFrom != Line.Unset)
                bbx.Union(_arrowFrom.BoundingBox);
            if (_arrowTo != Line.Unset)
                bbx.Union(_arrowTo.BoundingBox);

            if (_arrowFocus != Line.Unset){
                bbx.Union(_arrowFocus.BoundingBox);
            }
            e.IncludeBoundingBox(bbx);
        }

        // Faces, edges and points display
        private void Clayoos_Draw_Overlay(object sender, DrawEventArgs e)
        {
            // Preview segments and rubber bands use the default color at width 2; the focus line
            // is thinner and has a control point at its offset end.
            e.Display.DrawLines(_mArrows, ClaySettings.ColorDefault, 2);

            if (_arrowFrom != Line.Unset)
                e.Display.DrawLine(_arrowFrom, ClaySettings.ColorDefault, 2);
            if (_arrowTo != Line.Unset)
                e.Display.DrawLine(_arrowTo, ClaySettings.ColorDefault, 2);

            if (_arrowFocus != Line.Unset)
            {
                e.Display.DrawLine(_arrowFocus, Color.BlueViolet, 1);
                e.Display.DrawPoint(_arrowFocus.From, PointStyle.ControlPoint, 6, ClaySettings.ColorDefault);
            }
        }

        /// <summary>
        /// Updates the rubber bands on every mouse move. With retopology active for the mode and
        /// point count, the cursor is projected onto geometry unless it is on a snap point. The
        /// bands then run from the first and the last picked vertex to the cursor. With three
        /// points held, the first two are swapped when the closing band would cross the middle
        /// edge.
        /// </summary>
        private void Clayoos_GetPoint_OnMouseMove(object sender, GetPointMouseEventArgs e)
        {
            _arrowFocus = Line.Unset;

            // Set currently hit point
            var vtx = ClayMeshing.PointExtensions.ToPoint3f(e.Point);
            if (_toolParameters.autoClose)
            {
                // In the edge modes, projection starts only once the edge has supplied points.
                if (_toolParameters.Mode == AddFaceMode.Point
                    || (_toolParameters.Mode == AddFaceMode.FromEdge && _maskedCache.Count > 0)
                    || (_toolParameters.Mode == AddFaceMode.Chain && _maskedCache.Count > 0))
                {
                    Point3f frustumIntersectionPoint;
                    Point3f nonOffSetFrustumIntersectionPoint;
                    var hasIntersectionWithExistingGeometry = GetTopoSnapPoint(vtx, out frustumIntersectionPoint, out nonOffSetFrustumIntersectionPoint);

                    // A hit constrains picking to the target plane; a miss lifts the constraints.
                    if (hasIntersectionWithExistingGeometry)
                    {

                        //so only retopo guideline is displayed
                        _getPoint.ConstrainToTargetPlane();
                    }
                    else
                    {
                        _getPoint.ClearConstraints();
                    }

                    if (!_snaps.Contains(vtx))
                    {
                        // The focus line is drawn only when the offset is larger than model
                        // tolerance.
                        if ((frustumIntersectionPoint - nonOffSetFrustumIntersectionPoint).Length > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                        {
                            _arrowFocus = new Line(frustumIntersectionPoint, nonOffSetFrustumIntersectionPoint);
                        }
                        vtx = frustumIntersectionPoint;
                    }
                }
            }
            //Update previous hit Vertex
            if (_maskedCache == null || _maskedCache.Count <= 0)
            {
                _arrowFrom = _arrowTo = Line.Unset;
                return;
            }

            var lt = new Line(_vertices[_maskedCache.First()], vtx);

            // Compute arrow if quad
            if (_maskedCache.Count == 3)
            {
                // Verify if it doesn't touch the edge (triangle case)

                var a = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraLocation - vtx;
                // Projects both lines onto a plane through the camera, facing the cursor, so that
                // the crossing test follows what the user sees rather than 3D positions.
                var eye = Transform.PlanarProjection(new Plane(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraLocation, a));

                var ln1 = new Line(_vertices[_maskedCache.First()], vtx);
                var ln2 = new Line(_vertices[_maskedCache[1]], _vertices[_maskedCache[_maskedCache.Count - 1]]);

                ln1.Transform(eye);
                ln2.Transform(eye);

                double t1, t2;
                // Finite segments only: a crossing of the extended lines does not count.
                var intersect = Intersection.LineLine(ln1, ln2, out t1, out t2, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, true);

                // For example, with picks A, B and C, if A to the cursor crosses B to C, the face
                // becomes B, A, C, and the closing band now starts at B.
                if (intersect)
                {
                    var swp = _maskedCache[0];
                    _maskedCache[0] = _maskedCache[1];
                    _maskedCache[1] = swp;

                    // We update selected from bounce direction
                    lt = new Line(_vertices[_maskedCache.First()], vtx);
                    GetPointsFromMask();
                }
            }

            var ln = new Line(_vertices[_maskedCache[_maskedCache.Count - 1]], vtx);

            _arrowFrom = lt;
            _arrowTo = ln;
        }

        /// <summary>
        /// Matches the chosen option against the indices from the last ConstructOptions call.
        /// Turning retopology on or off refreshes the snap points, the point getter and the
        /// intersection meshes. The offset value is read only when that option was offered.
        /// </summary>
        private void HandleOption(GetBaseClass getBaseClass)
        {
            int indexForOption = getBaseClass.OptionIndex();
            if (indexForOption == _quadConstraintIndex)
            {
                _toolParameters.previewEnabled = _autoQuadOption.CurrentValue;
                _mMaxQuadVertCount = (_toolParameters.previewEnabled ? AutoQuadVertexCount : MaxQuadVertexCount);
            }
            else if (indexForOption == _modeOptionIndex)
            {
                var optionValue = getBaseClass.GetSelectedEnumValue<AddFaceMode>();
                SetToolMode(optionValue);
            }
            else if (indexForOption == _undoOptionIndex)
            {
                UndoLastAction();

            }
            else if (indexForOption == _weldCheckIndex)
            {
                _toolParameters.snapEnabled = _weldOption.CurrentValue;
            }
            else if (indexForOption == _retopoCheckIndex)
            {
                _toolParameters.autoClose = _retopoOption.CurrentValue;
                UpdateSnapPoints();

                if (getBaseClass is GetPoint)
                {
                    InitializeGetPoint();
                }

                ManageWorkingMeshes(false);
            }
            else if (indexForOption == _offsetOptionIndex)
            {
                _toolParameters.Tolerance = _offsetOption.CurrentValue;
            }
        }

        /// <summary>
        /// Changing mode drops the face in progress. Point mode disables document selection, while
        /// the edge modes turn on edge selection. A mode outside the three throws.
        /// </summary>
        private void SetToolMode(AddFaceMode newMode)
        {
            if (_toolParameters.Mode == newMode)
            {
                return;
            }
            _toolParameters.Mode = newMode;
            _maskedCache.Clear();
            switch (newMode)
            {
                case AddFaceMode.Point:
                    SelectionCallback.Instance.IsSelectionActive = false;
                    UpdateSnapPoints();
                    _getPoint.SetCommandPrompt(Localize.sSelect_a_point_or_click__Enter__to_validate);
                    break;
                case AddFaceMode.Chain:
                case AddFaceMode.FromEdge:
                    _getPoint.SetCommandPrompt(Localize.sSelect_an_edge);
                    SelectionCallback.Instance.SelectionMode = SelectionMode.Edge;
                    SelectionCallback.Instance.IsSelectionActive = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(newMode), newMode, null);
            }
        }

        // Boundary vertices of the existing clay objects are offered as snap points
        private void UpdateSnapPoints()
        {
            // Snap points are rebuilt from scratch, so points added only by earlier picks are
            // dropped here.
            _getPoint.ClearSnapPoints();
            _snaps.Clear();

            foreach (var rhinoObject in RhinoDoc.ActiveDoc.Objects.GetObjectList(ObjectType.Mesh))
            {
                var clayObject = rhinoObject as ClayObjectBase;
                if (clayObject == null)
                {
                    continue;
                }

                var clay = clayObject.PrimitiveClay;
                // Only boundary edges contribute; the set keeps an endpoint shared by two edges
                // once.
                foreach (var edgeIndex in ClayMeshing.BitArrayHelpers.SelectWhere(clay, ClayMeshing.BitArrayHelpers.IsBoundaryEdge).Indices)
                {
                    var edge = clay.Edges[edgeIndex];
                    var addedI = _snaps.Add(clay.Vertices[edge.I].Location);
                    var addedJ = _snaps.Add(clay.Vertices[edge.J].Location);
                }
            }

            var snapCount = _getPoint.AddSnapPoints(_snaps.ToArray());
        }

        /// <summary>
        /// Creates the point getter once and afterwards clears its options and constraints before
        /// rebuilding them. Retopology constrains picks to the target plane, and a valid last click
        /// becomes the base point.
        /// </summary>
        private void InitializeGetPoint()
        {
            if (_getPoint == null)
            {
                _getPoint = new GetPoint();
                _getPoint.AcceptNothing(true);
            }
            else
            {
                _getPoint.ClearCommandOptions();
                _getPoint.ClearConstraints();
            }

            _getPoint = (GetPoint)ConstructOptions(_getPoint);

            if (_toolParameters.autoClose)
            {
                _getPoint.ConstrainToTargetPlane();
            }

            if (_clickBackface.IsValid)
            {
                _getPoint.SetBasePoint(_clickBackface, true);
            }
        }

        /// <summary>
        /// Adds the options in a fixed order and stores each returned index for HandleOption.
        /// Toggles are recreated from the current settings so they show the latest values. Offset
        /// appears only with retopology on, and Undo only when there is an action to revert or at
        /// least two points are held.
        /// </summary>
        private GetBaseClass ConstructOptions(GetBaseClass go)
        {
            _autoQuadOption = new OptionToggle(_toolParameters.previewEnabled, Localize.sNo, Localize.sYes);
            _quadConstraintIndex = go.AddOptionToggle(new LocalizeStringPair(StringTable.GetString(13657), Localize.sAutoquad), ref _autoQuadOption);
            _modeOptionIndex = go.AddOptionEnumList(Localize.sMode, _toolParameters.Mode);
            _weldOption = new OptionToggle(_toolParameters.snapEnabled, Localize.sNo, Localize.sYes);
            _weldCheckIndex = go.AddOptionToggle(new LocalizeStringPair(StringTable.GetString(12585), Localize.sWeld), ref _weldOption);
            _retopoOption = new OptionToggle(_toolParameters.autoClose, Localize.sNo, Localize.sYes);
            _retopoCheckIndex = go.AddOptionToggle(new LocalizeStringPair(StringTable.GetString(13674), Localize.sRetopology), ref _retopoOption);
            if (_toolParameters.autoClose)
            {
                _offsetOption = new OptionDouble(_toolParameters.Tolerance);
                _offsetOptionIndex = go.AddOptionDouble(new LocalizeStringPair(StringTable.GetString(13695), Localize.sOffset), ref _offsetOption);
            }
            if (_index >= 0 || (_maskedCache.Count > 1))
            {
                _undoOptionIndex = go.AddOption(new LocalizeStringPair(StringTable.GetString(13726), Localize.sUndo));
            }
            return go;
        }

        #region Undo

        /// <summary>
        /// Does nothing with no recorded action and no points. When the last action was made in the
        /// current mode, that mode's undo runs, which first removes points; otherwise the action is
        /// reverted outright. Afterwards the preview, getter, prompt and vertex tables are
        /// refreshed and views redrawn.
        /// </summary>
        private void UndoLastAction()
        {
            if (_index < 0 && _maskedCache.Count == 0)
            {
                return;
            }

            var lastAction = _index >= 0 ? _cache[_index] : null;

            switch (_toolParameters.Mode)
            {
                case AddFaceMode.Point:
                    if (lastAction == null)
                    {
                        UndoPoint(null);
                    }
                    else if (lastAction.Mode == AddFaceMode.Point)
                    {
                        UndoPoint(lastAction);
                    }
                    else
                    {
                        RevertAction(lastAction);
                    }
                    break;
                case AddFaceMode.FromEdge:
                    if (lastAction == null)
                    {
                        UndoFromEdge(null);
                    }
                    else if (lastAction.Mode == AddFaceMode.FromEdge)
                    {
                        UndoFromEdge(lastAction);
                    }
                    else
                    {
                        RevertAction(lastAction);
                    }
                    break;
                case AddFaceMode.Chain:
                    // && binds tighter, so this branch runs with no action at all, or with an
                    // action from another mode while at least two points are held.
                    if (lastAction == null || lastAction.Mode != AddFaceMode.Chain && _maskedCache.Count >= 2)
                    {
                        UndoChain(null);
                        break;
                    }
                    if (lastAction.Mode == AddFaceMode.Chain)
                    {
                        UndoChain(lastAction);
                    }
                    else
                    {
                        RevertAction(lastAction);
                    }
                    break;
            }

            GetPointsFromMask();
            InitializeGetPoint();
            InitializeCommandPrompt();
            ConvertSelectionToVertices();
            UpdatedCachedVertices();
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Undo inside Chain mode. Without an action, points past the picked edge go one at a time,
        /// and at two points the edge and the loop are dropped. With an action, points past the
        /// seeded triangle go first; then the action is reverted and its seed and loop are
        /// restored.
        /// </summary>
        private void UndoChain(ObjectSwapAction action)
        {
            if (action == null)
            {
                if (_maskedCache.Count > 2)
                {
                    _maskedCache.RemoveAt(_maskedCache.Count - 1);
                    return;
                }
                if (_maskedCache.Count == 2)
                {
                    _maskedCache.Clear();
                    _lastGeneratedFace.Clear();
                }
                return;
            }

            if (_maskedCache.Count > 3)
            {
                _maskedCache.RemoveAt(_maskedCache.Count - 1);
                return;
            }

            RevertAction(action);
            if (action.Mode == AddFaceMode.Chain)
            {
                ResetMask(action.firstIndices);
                _lastGeneratedFace = new List<int>(action.secondIndices);
                return;
            }
            _lastGeneratedFace.Clear();
        }

        /// <summary>
        /// The two endpoints of a picked edge go together, extra points one at a time; with at most
        /// one point left, the last action is reverted.
        /// </summary>
        private void UndoFromEdge(ObjectSwapAction action)
        {
            if (_maskedCache.Count == 2)
            {
                _maskedCache.Clear();
                return;
            }
            if (_maskedCache.Count > 2)
            {
                _maskedCache.RemoveAt(_maskedCache.Count - 1);
                return;
            }
            if (action != null)
            {
                RevertAction(action);
            }
        }

        /// <summary>
        /// Points are removed one at a time, and only an empty face reverts the last action.
        /// </summary>
        private void UndoPoint(ObjectSwapAction action)
        {
            if (_maskedCache.Count > 0)
            {
                _maskedCache.RemoveAt(_maskedCache.Count - 1);
                return;
            }
            if (action != null)
            {
                RevertAction(action);
            }
        }

        /// <summary>
        /// Applies the stored swap and clears the face, preview and loop. _index moves back while
        /// the entry stays in _cache until the next face drops it. Only the clay working mesh is
        /// rebuilt.
        /// </summary>
        private void RevertAction(ObjectSwapAction action)
        {
            action?.Apply();
            _maskedCache.Clear();
            _mArrows.Clear();
            _lastGeneratedFace.Clear();
            _index--;
            UpdateSnapPoints();
            ManageWorkingMeshes(true);
        }

        #endregion Undo

        #endregion

     
    }
}
