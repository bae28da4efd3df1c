/*
 * Lets the user sculpt a copy of a Rhino mesh inside the viewport. SetRhinoMesh copies the mesh
 * into a MeshSculpt, stores the first undo state, builds the renderer and, through LoadChanges,
 * the picking objects and the tool pair. Each mouse move casts a ray through the cursor to find
 * the brush point and converts the pixel radius into world units. While the left button is held,
 * the current tool strokes the vertices inside that sphere, and a mirrored stroke across the world
 * YZ plane runs when symmetry is on. The state list, its index and the `_undoRedo` counter are
 * shared by strokes, Subdivide, Remesh and the handler of the custom Rhino undo events. Enabled
 * hooks and unhooks the display pipeline and a redraw timer, and FinishSculpt writes the result
 * back to the document.
 */
using Clay4Rhino;
using Clayoo.Commandos.Options;
using Clayoo.Commandos.Sculpt;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.UI;
using SculptKernel.editor;
using SculptKernel.Geometry;
using SculptKernel.Math3d;
using SculptKernel.States;
using SculptKernel.tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Clayoo.Kernel.Sculpt
{
    /// <summary>
    /// Scene for rendering the current scultped mesh. All geometry and capture logic for sculpting is managed via associated helper classes.
    /// </summary>
    public class Scene : MouseCallback
    {
        /// <summary>
        /// Initializes the sculpt toolbar and the render parameters of the scene.
        /// </summary>
        public Scene()
        {
            _ToolBar = new SculptToolbar();
            _viewport = new RenderParameters();
        }

        private const double _pi = Math.PI;

        /// <summary>
        /// Interval of the timer to update the parametres of sculpting
        /// </summary>
        private const int _timeUpdateMesh = 20;

        /// <summary>
        /// Interval of the timer to update the drawing of the sculpt
        /// </summary>
        private const int _timeUpdateDraw = 20;

        /// <summary>
        /// Its IsOverToolbar value keeps strokes from starting over the toolbar, and
        /// EnableFunctionality switches it on and off together with the scene.
        /// </summary>
        private readonly SculptToolbar        _ToolBar;
        /// <summary>
        /// Welded duplicate of the input mesh, with mixed meshes triangulated. SetRhinoMesh and
        /// Subdivide read the type of its first face to choose quad or triangle mode.
        /// </summary>
        private Mesh _meshRhino;

        /// <summary>
        /// The number of times recorded certain action, 
        /// this is used to return or reapply an action previously recorded
        /// </summary>
        private int _undoRedo;
        /// <summary>
        /// Holds `_undoRedo` while sculpting is disabled, because disabling sets the counter to
        /// zero. Enabling copies it back.
        /// </summary>
        private int _tempStateUndoRedo;

        /// <summary>
        /// List of identifier mesh objects Rhino
        /// </summary>
        private List<Guid> _idGeoRhino;

        /// <summary>
        /// Picking used in the rotation of the object to sculpt
        /// </summary>
        private Picking          _rotatePick;
        /// <summary>
        /// Picks on the same mesh as `_rotatePick`, but its intersection point has X negated, so it
        /// drives the mirrored stroke.
        /// </summary>
        private Picking          _rotatePickSimetric;

        /// <summary>
        /// true if the symmetry is active; false otherwise
        /// </summary>
        private bool _simetry;

        /// <summary>
        /// 1 if the symmetry is active; 0 otherwise
        /// </summary>
        private int _modelSimetry;

        /// <summary>
        /// World-space brush radius used for picking. It is set together with `_sphereRadius` each
        /// time the screen scale is recomputed.
        /// </summary>
        private float _oldSphereRadius;

        /// <summary>
        /// World-space radius passed to the renderer. It equals the pixel radius `_geoSize` divided
        /// by the world-to-screen scale, so 50 pixels at 10 pixels per unit gives 5 units.
        /// </summary>
        private float _sphereRadius;

        /// <summary>
        /// true while the left button is pressed for a stroke
        /// </summary>
        private bool _click;
        /// <summary>
        /// Set when a stroke picked at least one vertex. On mouse up this makes the scene save a
        /// state step and record one undo event.
        /// </summary>
        private bool _repeatHandleStrokes;
        private bool _openGLMessageShown;

        /// <summary>
        /// true if the geometry to render has changed
        /// </summary>
        private bool _changeGeoRender;



        /// <summary>
        /// min - 0 Max - 1
        /// </summary>
        private float[] _minBoundRender;	    // 4 floats
        private float[] _maxBoundRender;		// 4 floats


        /// <summary>
        /// sculpt object
        /// </summary>
        private MeshSculpt _meshSculpt;

        /// <summary>
        /// Current tool
        /// </summary>
        private SculptOperation _sculptTool;
        /// <summary>
        /// A second instance of the same operation type, run on the mirrored pick. Drag and Twist
        /// are built with a true flag for this instance only.
        /// </summary>
        private SculptOperation _sculptToolSimetric;

        /// <summary>
        /// actual operation
        /// </summary>
        private OperationTypes _operatorType;

        /// <summary>
        /// To check if the program is making a rotation
        /// </summary>
        private bool _isRotating;

        /// <summary>
        /// Point of origin of the click
        /// </summary>
        private System.Drawing.Point _pointOrigin;

        /// <summary>
        /// End of click point
        /// </summary>
        private System.Drawing.Point _lastPoint;

        /// <summary>
        /// Parameters passed to the renderer
        /// </summary>
        private readonly RenderParameters _viewport;

        /// <summary>
        /// Set by every mouse move and cleared by TimerCallback after it requests a redraw, so
        /// hovering causes at most one redraw per timer tick.
        /// </summary>
        private bool _isCameraMove = false;
        /// <summary>
        /// Negative mode. SetOperation copies it into each new tool pair, so it survives a change
        /// of operation.
        /// </summary>
        private bool _control;
        /// <summary>
        /// Set after Remesh so that the next Subdivide forces quad type instead of reading the face
        /// type of `_meshRhino`.
        /// </summary>
        private bool _changeResolution;

        /// <summary>
        /// Draws the current sculpt. It is bound to one MeshSculpt, so it is recreated every time
        /// `_meshSculpt` is replaced.
        /// </summary>
        private SculptRenderer _vbrManager;
        private System.Threading.Timer _timer;

        /// <summary>
        /// Raised by SetOperation with the OperationTypes value as sender, not the scene.
        /// </summary>
        public event EventHandler OnChangeOperation;
        public event EventHandler OnDrawing;
        /// <summary>
        /// Raised after Subdivide, after a successful Remesh and after every undo or redo handled
        /// by ManageUndoRedoEventHandler.
        /// </summary>
        public event EventHandler OnEndRemesh;

        /// <summary>
        /// Length of the diagonal of the sculpt bounding box, recomputed on load and on each hover
        /// that yields a screen scale.
        /// </summary>
        private float _Dist;
        /// <summary>
        /// Pixels per world unit at the last brush intersection. It stays 0 until the first such
        /// hover.
        /// </summary>
        private double _oldScale;
        /// <summary>
        /// Intensity and radius at the moment Alt plus the left button was pressed. The drag
        /// offsets are added to these values.
        /// </summary>
        private double _oldIntensity;
        private double _oldGeoSize;

        /// <summary>
        /// true while the radius and intensity are changed with Alt
        /// </summary>
        private bool _adjustingBrush;
        /// <summary>
        /// True when the previous Alt-drag move was mostly vertical. A change of the dominant axis
        /// resets `_dragSteps`.
        /// </summary>
        private bool _verticalDrag;
        /// <summary>
        /// Number of consecutive Alt-drag moves along the same dominant axis. Values change only
        /// from the fourth move on.
        /// </summary>
        private int _dragSteps;

        /// <summary>
        /// Display mode the active viewport had before sculpting, restored when sculpting is
        /// disabled.
        /// </summary>
        private DisplayModeDescription OldDisplayMode;

        private List<MeshSculpt> _ListMeshSculpt = new List<MeshSculpt>(0);
        /// <summary>
        /// Target resolution handed to Remesh. It only takes effect on the next Remesh call.
        /// </summary>
        private int _resolution = 50;

        /// <summary>
        /// clay radius
        /// </summary>
        private int _geoSize = 50;
        /// <summary>
        /// Intensity value. SetIntensity derives the next two fields from it, for example 60 gives
        /// a strength of 0.6 and a cursor blend of 0.2.
        /// </summary>
        private float _fIntensity = 50f;
        private float _strengthFactor = 0.5f;
        private float _cursorBlend = 0.1f;
        /// <summary>
        /// Shared Utils instance passed to every MeshSculpt, to vertex picking and to face lookups.
        /// </summary>
        private SculptKernel.Math3d.Utils _flags = new SculptKernel.Math3d.Utils();
        /// <summary>
        /// Undo history of geometry states. `_numStateUndoRedo` indexes the current one and is -1
        /// until SetRhinoMesh adds the first, so SetOperation needs a loaded mesh.
        /// </summary>
        private List<StateGeometry> _ListStateGeometry = new List<StateGeometry>(0);
        private int _numStateUndoRedo = -1;
        /// <summary>
        /// Brush point in x, y, z. The fourth slot is 1 on a hit and -1 on a miss.
        /// </summary>
        private float[] _viewportpoint = new float[4];
        /// <summary>
        /// Mirrored brush point with X negated. The fourth slot holds `_modelSimetry` (1 or 0) on a
        /// hit and -1 on a miss.
        /// </summary>
        private float[] _viewportpointReflec = new float[4];
        /// <summary>
        /// Cursor position where the Alt drag started. Distances for intensity and radius are
        /// measured from it.
        /// </summary>
        private Point2d _initialPos2D = Point2d.Unset;

        public float Dist
        {
            get { return _Dist; }
            private set { _Dist = value; }
        }

        /// <summary>
        /// Switches sculpt mode on or off inside one Rhino undo record. Enabling rebuilds the
        /// tools, restores the undo counter, hooks drawing and bounding-box events, starts the
        /// timer and records a custom undo event for this scene. Disabling saves and zeroes the
        /// counter, unhooks the events, disposes the renderer and timer, and records an undo event
        /// that calls ClaySculpt.ToggleSculptMode.
        /// </summary>
        public bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                // Setting the same value again returns here, so the pipeline handlers are never
                // subscribed twice.
                if (value == base.Enabled) return;
                base.Enabled = value;
                if (ClayooPlugIn.ThePlugIn.HotKeys != null)
                {
                    ClayooPlugIn.ThePlugIn.HotKeys.CurrentType = value ? HotKeysDefinition.DefaultModes.Sculpt : HotKeysDefinition.DefaultModes.Default;
                }
                EnableFunctionality(value);
                uint sn = RhinoDoc.ActiveDoc.BeginUndoRecord(Localize.sSculpting_command);

                if (value)
                {
                    // SetOperation returns early while the scene is disabled, so this call has to
                    // come after `base.Enabled` is set to true.
                    SetOperation(_operatorType);
                    _undoRedo = _tempStateUndoRedo;
                    DisplayPipeline.PostDrawObjects += DoDrawingCallback;
                    DisplayPipeline.CalculateBoundingBox += DisplayPipelineOnCalculateBoundingBox;
                    DisplayPipeline.CalculateBoundingBoxZoomExtents += DisplayPipelineOnCalculateBoundingBoxZoomExtents;
                    // Due time and period are both 20 ms, so TimerCallback checks for a pending
                    // redraw about fifty times a second.
                    _timer = new System.Threading.Timer(TimerCallback, null, _timeUpdateMesh, _timeUpdateDraw);
                    RhinoDoc.ActiveDoc.AddCustomUndoEvent(StringLookup.GetString(16359), ManageUndoRedoEventHandler);
                }
                else
                {
                    _tempStateUndoRedo = _undoRedo;
                    // A zero counter sends later undo and redo events down the else branch of
                    // ManageUndoRedoEventHandler.
                    _undoRedo = 0;
                    DisplayPipeline.PostDrawObjects -= DoDrawingCallback;
                    DisplayPipeline.CalculateBoundingBox -= DisplayPipelineOnCalculateBoundingBox;
                    DisplayPipeline.CalculateBoundingBoxZoomExtents -= DisplayPipelineOnCalculateBoundingBoxZoomExtents;
                    // This needs a renderer to exist, which SetRhinoMesh creates.
                    _vbrManager.Dispose();
                    _timer.Dispose();
                    RhinoDoc.ActiveDoc.AddCustomUndoEvent(StringLookup.GetString(16382), ClaySculpt.ToggleSculptMode);
                }

                ManageFunctionality(value);
                RhinoDoc.ActiveDoc.EndUndoRecord(sn);
            }
        }

        //Switches the display mode of the active viewport while sculpting and restores it afterwards
        private void ManageFunctionality(bool value)
        {
            if (value)
            {
                // The current mode is stored before the lookup, so disabling restores it even when
                // the sculpt mode is missing.
                OldDisplayMode = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode;

                var displayMode = Rhino.Display.DisplayModeDescription.GetDisplayMode(new Guid(ClayooPlugIn.DisplayModeSculptId));

                // If the sculpt display mode is not registered, the viewport keeps its current
                // mode.
                if (displayMode == null)
                {
                    return;
                }

                RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode = displayMode;
            }
            else
            {
                RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode = OldDisplayMode;
            }
        }

        /// <summary>
        /// The setter swaps the mesh without rebuilding the renderer, the picking objects or the
        /// tools. LoadChanges and CreateBufferRender handle those.
        /// </summary>
        internal MeshSculpt CurrentSculpt
        {
            get { return _meshSculpt; }
            set { _meshSculpt = value; }
        }
        internal OperationTypes CurrentOperation
        {
            get { return _operatorType; }
        }

        //This test true if the pointers are on the tool bar
        private bool Overlay
        {
            get { return _ToolBar.IsOverToolbar; }
        }

        /// <summary>
        /// Builds a fresh tool pair bound to the current mesh and the current geometry state. It
        /// therefore has to run again whenever either one changes, which LoadChanges does. It
        /// returns false and leaves `_operatorType` unchanged when the scene is disabled.
        /// </summary>
        public bool SetOperation(OperationTypes operation)
        {
            if (!Enabled) return false;

            _operatorType = operation;
            switch (operation)
            {
                case OperationTypes.Brush:
                    _sculptTool = new BrushOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    _sculptToolSimetric = new BrushOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    break;
                case OperationTypes.Crease:
                    _sculptTool = new CreaseOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    _sculptToolSimetric = new CreaseOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    break;
                case OperationTypes.Drag:
                    // Drag and Twist take a flag that is false for the main tool and true for the
                    // mirrored one. The other operations build two identical instances.
                    _sculptTool = new DragOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo], false);
                    _sculptToolSimetric = new DragOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo], true);
                    break;
                case OperationTypes.Flatten:
                    _sculptTool = new FlattenOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    _sculptToolSimetric = new FlattenOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    break;
                case OperationTypes.Pinch:
                    _sculptTool = new PinchOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    _sculptToolSimetric = new PinchOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    break;
                case OperationTypes.Smooth:
                    _sculptTool = new SmoothOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    _sculptToolSimetric = new SmoothOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    break;
                case OperationTypes.Twist:
                    _sculptTool = new TwistOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo], false);
                    _sculptToolSimetric = new TwistOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo], true);
                    break;
                // Inflate, and any unlisted operation value, ends up here.
                default:
                    _sculptTool = new InflateOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    _sculptToolSimetric = new InflateOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
                    break;
            }
            _sculptTool.Negative = _control;
            _sculptToolSimetric.Negative = _control;
            OnChangeOperation?.Invoke(operation, new EventArgs());
            return true;
        }

        /// <summary>
        /// This expects a tool pair to exist already, so SetOperation must have run at least once.
        /// </summary>
        public void SetNegative(bool negative)
        {
            _control = negative;
            _sculptTool.Negative = _control;
            _sculptToolSimetric.Negative = _control;
        }

        /// <summary>
        /// Stores the pixel radius and converts it to world units with the last screen scale. For
        /// example, 40 pixels at 8 pixels per unit gives 5. Before any hover, `_oldScale` is 0 and
        /// the float division gives infinity, until the next intersecting move recomputes both
        /// radii.
        /// </summary>
        public void SetRadius(float radius)
        {
            // The cast drops the fraction, so 37.9 becomes 37.
            _geoSize = (int)radius;
            _sphereRadius = _geoSize / (float)_oldScale;
            _oldSphereRadius = _sphereRadius;
        }

        public void SetIntensity(float intensity)
        {
            _fIntensity = intensity;
            _strengthFactor = _fIntensity / 100.0f;
            _cursorBlend = _strengthFactor / 3.0f;
        }

        public int GetRadius()
        {
            return _geoSize;
        }

        public float GetIntensity()
        {
            return _fIntensity;
        }

        /// <summary>
        /// `_modelSimetry` is passed to the renderer and written into the fourth slot of the
        /// mirrored brush point.
        /// </summary>
        public void SetSymmetry(bool symmetry)
        {
            _simetry = symmetry;
            _modelSimetry = _simetry ? 1 : 0;
        }

        public bool GetSymmetry()
        {
            return _simetry;
        }



        /// <summary>
        /// Loads a Rhino mesh as the sculpt. It rejects invalid or faceless meshes by returning
        /// false before any scene state changes. Otherwise it packs vertices and faces into a new
        /// MeshSculpt, appends an undo state, builds the renderer, adds the mesh to the history,
        /// rebuilds picking and tools, and measures the diagonal.
        /// </summary>
        public bool SetRhinoMesh(Mesh meshRhinoP, List<Guid> id)
        {
            _meshRhino = meshRhinoP.DuplicateMesh();
            _meshRhino.Compact();
            if (_meshRhino == null) return false;
            // An invalid or faceless mesh is rejected here, before any scene state changes.
            if (!_meshRhino.IsValid || _meshRhino.Faces.Count == 0)
                return false;

            _idGeoRhino = id;

            _meshSculpt = new MeshSculpt(_flags);
            // Only meshes that mix triangles and quads are converted. A pure quad mesh keeps its
            // quads.
            if (_meshRhino.Faces.TriangleCount != 0 && _meshRhino.Faces.QuadCount != 0)
            {
                _meshRhino.Faces.ConvertQuadsToTriangles(); ;
            }

            // A tolerance of pi radians welds every coincident vertex regardless of the crease
            // angle, so neighbouring faces share vertices.
            _meshRhino.Weld(Math.PI);
            // The mesh type comes from the first face. After the conversion above, a mixed mesh is
            // all triangles.
            if (_meshRhino.Faces[0].IsQuad)
            {
                _meshSculpt.SetQuadsType();
            }
            if (_meshRhino.Faces[0].IsTriangle)
            {
                _meshSculpt.SetTrianglesType();
            }

            MeshVertexList verticesData = _meshRhino.Vertices;
            MeshFaceList facesData = _meshRhino.Faces;

            // Packs vertex coordinates as x, y, z triples.
            _meshSculpt.MeshData.VertexData.VerticesXYZ = verticesData.ToFloatArray();

            // Each face takes four slots whatever its type, so face 3 starts at index 12.
            int[] faces = new int[(facesData.Count) * 4];

            if (_meshSculpt.GetQuadsType())
            {
                for (int i = 0; i < facesData.Count; ++i)
                {
                    int faceStart = i * 4;
                    faces[faceStart] = facesData[i].A;
                    faces[faceStart + 1] = facesData[i].B;
                    faces[faceStart + 2] = facesData[i].C;
                    faces[faceStart + 3] = facesData[i].D;
                }
            }
            else
            {
                for (int i = 0; i < facesData.Count; ++i)
                {
                    int faceStart = i * 4;
                    faces[faceStart] = facesData[i].A;
                    faces[faceStart + 1] = facesData[i].B;
                    faces[faceStart + 2] = facesData[i].C;
                    // -1 marks the unused fourth corner of a triangle.
                    faces[faceStart + 3] = -1;
                }
            }
            _meshSculpt.MeshData.IndexData.SetFaces(faces);
            _meshSculpt.Init();
            // The first call moves the state index from -1 to 0. Later calls append a new state.
            _ListStateGeometry.Add(new StateGeometry(_meshSculpt));
            _numStateUndoRedo++;
            CreateBufferRender();
            _ListMeshSculpt.Add(_meshSculpt);
            LoadChanges();
            // The box is read from the mesh built by the plug-in's SculptScene instance, and its
            // corner distance becomes Dist.
            Point3d max = ((GeometryBase)ClayooPlugIn.ThePlugIn.SculptScene.BuildRhinoMesh()).GetBoundingBox(true).Max;
            Point3d min = ((GeometryBase)ClayooPlugIn.ThePlugIn.SculptScene.BuildRhinoMesh()).GetBoundingBox(true).Min;
            Dist = (float)max.DistanceTo(min);
            return true;
        }

        /// <summary>
        /// Subdivides the sculpt and makes the result the new current state, with an undo event and
        /// a counter step. It does nothing when no Rhino mesh was loaded. The subdivided data is
        /// copied into a fresh MeshSculpt and initialised, so topology is rebuilt from faces and
        /// vertices alone.
        /// </summary>
        public void Subdivide()
        {
            MeshSculpt subdivided = new MeshSculpt(_flags);
            if (_meshRhino == null || _meshRhino.Faces.Count == 0) return;
            if (_meshRhino.Faces[0].IsQuad)
            {
                subdivided.SetQuadsType();
            }
            if (_meshRhino.Faces[0].IsTriangle)
            {
                subdivided.SetTrianglesType();
            }
            // The returned mesh replaces the pre-typed object above.
            subdivided = new SubdivisionSc().fullSubdivision(_meshSculpt, subdivided);
            MeshSculpt copy = new MeshSculpt(_flags);
            copy.MeshData.IndexData.SetFaces(subdivided.MeshData.IndexData.GetFaces());
            copy.MeshData.VertexData.VerticesXYZ = subdivided.MeshData.VertexData.VerticesXYZ;
            copy.Init();
            // Drops states after the current one before appending. With 5 states and index 2, this
            // removes the 2 states at indices 3 and 4.
            if (_numStateUndoRedo != _ListStateGeometry.Count - 1 && _ListStateGeometry.Count > 1)
            { _ListStateGeometry.RemoveRange(_numStateUndoRedo + 1, _ListStateGeometry.Count - (_numStateUndoRedo + 1)); }
            _ListStateGeometry.Add(new StateGeometry(copy));
            _numStateUndoRedo++;
            _meshSculpt = copy;
            // Face bounds and normals are refreshed on the new mesh before it is typed and drawn.
            _meshSculpt.MeshData.IndexData.UpdateFacesAabbAndNormal(null);
            _meshSculpt.MeshData.VertexData.UpdateVerticesNormal(null);
            // Right after a Remesh the mesh is quads, so quad type is forced and the flag is
            // consumed.
            if (_changeResolution)
            {
                _meshSculpt.SetQuadsType();
                _changeResolution = false;
            }
            else
            {
                if (_meshRhino.Faces[0].IsQuad)
                {
                    _meshSculpt.SetQuadsType();
                }
                if (_meshRhino.Faces[0].IsTriangle)
                {
                    _meshSculpt.SetTrianglesType();
                }
            }
            // Records an undo event for this scene, so one Rhino undo steps back across the
            // subdivision.
            uint sn = RhinoDoc.ActiveDoc.BeginUndoRecord(Localize.sSculpting_command);
            RhinoDoc.ActiveDoc.AddCustomUndoEvent(StringLookup.GetString(16359), ManageUndoRedoEventHandler);
            RhinoDoc.ActiveDoc.EndUndoRecord(sn);
            _undoRedo++;
            CreateBufferRender();
            LoadChanges();
            OnEndRemesh?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Replaces the sculpt with a quad remesh at `_resolution`. If the result has an invalid
        /// bounding box, the previous mesh is restored, an error is shown and no state or undo
        /// event is added. Otherwise it follows the same steps as Subdivide and sets
        /// `_changeResolution` for the next Subdivide.
        /// </summary>
        public void Remesh()
        {
            MeshSculpt previous = _meshSculpt;
            List<MeshSculpt> meshes = new List<MeshSculpt>() { _meshSculpt };
            MeshSculpt remeshed = new Remesh(_resolution).RemeshBaseMesh(_meshSculpt, meshes);
            _meshSculpt = remeshed;
            _meshSculpt.UpdateBoundingBox();

            if (!remeshed.BoundingBox.IsValid)
            {
                _meshSculpt = previous;
                MessageBox.Show(Localize.sError_remeshing);
                return;
            }

            if (_numStateUndoRedo != _ListStateGeometry.Count - 1 && _ListStateGeometry.Count > 1)
            { _ListStateGeometry.RemoveRange(_numStateUndoRedo + 1, _ListStateGeometry.Count - (_numStateUndoRedo + 1)); }
            _ListStateGeometry.Add(new StateGeometry(remeshed));
            _numStateUndoRedo++;
            _meshSculpt = remeshed;
            _meshSculpt.SetQuadsType();
            uint sn = RhinoDoc.ActiveDoc.BeginUndoRecord(Localize.sSculpting_command);
            RhinoDoc.ActiveDoc.AddCustomUndoEvent(StringLookup.GetString(16359), ManageUndoRedoEventHandler);
            RhinoDoc.ActiveDoc.EndUndoRecord(sn);
            _undoRedo++;
            CreateBufferRender();
            LoadChanges();
            _changeResolution = true;
            RhinoDoc.ActiveDoc.Views.Redraw();
            OnEndRemesh?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Refreshes everything bound to `_meshSculpt`: both picking objects, the tool pair (a
        /// no-op while disabled), the bounding box and the views. It has to follow any replacement
        /// of the mesh.
        /// </summary>
        public void LoadChanges()
        {
            _rotatePick = new Picking(_meshSculpt);
            _rotatePickSimetric = new Picking(_meshSculpt);
            SetOperation(_operatorType);
            _meshSculpt.UpdateBoundingBox();
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Asks the current state to redo one step. When it reports false, the index moves to the
        /// next state instead. Then the current mesh, renderer, picking and tools are reloaded.
        /// </summary>
        public void RedoState()
        {
            if (!_ListStateGeometry[_numStateUndoRedo].Redo())
            {
                _numStateUndoRedo++;
            }
            _undoRedo++;
            _meshSculpt = _ListStateGeometry[_numStateUndoRedo].getMesh();
            CreateBufferRender();
            LoadChanges();
        }
        public bool GetNegative() { return _control; }

        /// <summary>
        /// Stops the timer and renderer and shows the original objects again. If addResult is set
        /// and object ids are known, it asks whether to keep them. Yes adds the sculpt as a new
        /// mesh. No replaces the first id with the sculpt, adding it if the replace fails, and
        /// deletes the other ids. It then disables the scene and hides the panel.
        /// </summary>
        public void FinishSculpt(bool addResult)
        {
            _timer?.Dispose();
            _vbrManager?.Dispose();
            ClaySculpt.SetSculptObjectsVisible(true);
            if (addResult)
            {
                Mesh meshRhino = BuildRhinoMesh();
                List<Guid> idGeoRhino = GetSelectedObjectIds();

                if (idGeoRhino != null)
                {
                    DialogResult answer;

                    // A null mesh shows a message and sets Abort, which matches no case below, so
                    // the document is left unchanged.
                    if (meshRhino == null)
                    {
                        MessageBox.Show(StringLookup.GetString(16411));
                        answer = DialogResult.Abort;
                    }
                    else
                    {
                        answer = MessageBox.Show(StringLookup.GetString(16442)
                       , StringLookup.GetString(16523), MessageBoxButtons.YesNo);
                    }

                    switch (answer)
                    {
                        case DialogResult.Yes:
                            {
                                RhinoDoc.ActiveDoc.Objects.AddMesh(meshRhino);
                            }
                            break;
                        case DialogResult.No:
                            {
                                for (int i = 0; i < idGeoRhino.Count; ++i)
                                {
                                    if (i == 0)
                                    {
                                        bool isReplaced = RhinoDoc.ActiveDoc.Objects.Replace(idGeoRhino[i], meshRhino);
                                        if (!isReplaced)
                                        {
                                            RhinoDoc.ActiveDoc.Objects.AddMesh(meshRhino);
                                        }
                                    }
                                    else
                                    {
                                        // The second argument is Rhino's quiet flag for the
                                        // delete.
                                        RhinoDoc.ActiveDoc.Objects.Delete(idGeoRhino[i], true);
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            // Goes through the plug-in's SculptScene, whose setter unhooks the pipeline and
            // records its own undo event.
            ClayooPlugIn.ThePlugIn.SculptScene.Enabled = false;
            ClaySculpt.ShowPanel(false);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        public int GetResolution()
        {
            return _resolution;
        }
        public void SetResolution(int newResolution)
        {
            _resolution = newResolution;
        }

        // Internal use only
        /**
         * Return the geometry capture by this scene.
         */
        internal List<MeshSculpt> GetSculptHistory()
        {
            return _ListMeshSculpt;
        }

        internal bool HasSculpt()
        {
            return _meshSculpt != null;
        }

        /// <summary>
        /// Marks the geometry as changed so the next draw sends it to the renderer again.
        /// </summary>
        internal void AddSculpt(MeshSculpt newMS)
        {
            _ListMeshSculpt.Add(newMS);
            _changeGeoRender = true;
        }

        /// <summary>
        /// Compares by reference. When the same object appears more than once, the last index wins.
        /// </summary>
        internal int IndexOfSculpt(MeshSculpt newMS)
        {
            int index = 0;
            for (int i = 0; i < _ListMeshSculpt.Count; i++)
            {
                if (_ListMeshSculpt[i] == newMS)
                {
                    index = i;
                }

            }
            return index;
        }

        /// <summary>
        /// Converts the sculpt back into a Rhino mesh, returning an empty mesh when there is none.
        /// Vertices come from xyz triples and faces from 4-int blocks. GetDim selects 3 or 4
        /// corners, and any other value adds no faces. A face array of length 8 gives 2 faces.
        /// </summary>
        internal Mesh BuildRhinoMesh()
        {
            Mesh newMesh = new Mesh();
            if (_meshSculpt == null) return newMesh;

            int[] facesMS = _meshSculpt.MeshData.IndexData.GetFaces();
            // This is the length of the flat array, four entries per face, not the face count.
            int facesCountMS = _meshSculpt.MeshData.IndexData.GetFaces().Length;
            float[] vertMS = _meshSculpt.MeshData.VertexData.VerticesXYZ;

            int vertexCountMS = _meshSculpt.MeshData.VertexData.VerticesXYZ.Length;

            for (int i = 0; i < vertexCountMS / 3; ++i)
            {
                newMesh.Vertices.Add(vertMS[i * 3], vertMS[i * 3 + 1], vertMS[i * 3 + 2]);
            }
            int cornerCount = _meshSculpt.GetDim();
            for (int i = 0; i < facesCountMS / 4; ++i)
            {
                if (cornerCount == 3)
                {
                    newMesh.Faces.AddFace(facesMS[i * 4], facesMS[i * 4 + 1], facesMS[i * 4 + 2]);
                }
                if (cornerCount == 4)
                {
                    newMesh.Faces.AddFace(facesMS[i * cornerCount], facesMS[i * cornerCount + 1], facesMS[i * cornerCount + 2], facesMS[i * cornerCount + 3]);
                }
            }

            newMesh.Normals.ComputeNormals();
            newMesh.Compact();

            return newMesh;
        }


        internal List<Guid> GetSelectedObjectIds()
        {
            return _idGeoRhino;
        }

        /// <summary>
        /// Disposes the old renderer before binding a new one to the current mesh, and flags the
        /// geometry for upload.
        /// </summary>
        private void CreateBufferRender()
        {
            _changeGeoRender = true;
            if (_vbrManager != null)
                _vbrManager.Dispose();
            _vbrManager = new SculptRenderer(_meshSculpt);
        }

        private void EnableFunctionality(bool isEnabled)
        {
            if (_ToolBar != null)
            {
                _ToolBar.Enabled = isEnabled;
            }
        }

        /// <summary>
        /// Every move is handled and then flagged, so TimerCallback redraws once on its next tick.
        /// </summary>
        protected override void OnMouseMove(MouseCallbackEventArgs e)
        {
            DispatchMouseMove(e);
            _isCameraMove = true;
        }

        /// <summary>
        /// Ignores presses over the toolbar. A left press with exactly Alt starts brush adjustment:
        /// it stores the start values, applies the move handler at once with zero offset and
        /// cancels Rhino's handling. Any other left press begins a stroke. Other buttons pass
        /// through.
        /// </summary>
        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            if (!Overlay)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // This is an exact comparison, so Alt together with another modifier starts a
                    // stroke instead.
                    if (Control.ModifierKeys == Keys.Alt)
                    {
                        _adjustingBrush = true;
                        _initialPos2D = new Point2d(e.ViewportPoint.X, e.ViewportPoint.Y);
                        _oldIntensity = _fIntensity;
                        _oldGeoSize = _geoSize;
                        _pointOrigin = e.ViewportPoint;
                        _viewport.IntensityBlend = _cursorBlend;
                        OnMouseMove(e);
                        // Cancelling keeps Rhino from also handling the press as a selection or
                        // view action.
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        _lastPoint = e.ViewportPoint;
                        HandleStrokes(e);
                        _click = true;
                        e.Cancel = true;
                    }
                }
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Ends brush adjustment and resets the blend. If the stroke touched any vertex, it saves
        /// one step on the current state and records an undo event, so each stroke can be undone on
        /// its own.
        /// </summary>
        protected override void OnMouseUp(MouseCallbackEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (_adjustingBrush)
                {
                    _adjustingBrush = false;
                    _viewport.IntensityBlend = 0.1f;
                }
                if (_repeatHandleStrokes)
                {
                    _ListStateGeometry[_numStateUndoRedo].SaveStep();
                    uint sn = RhinoDoc.ActiveDoc.BeginUndoRecord(Localize.sSculpting_command);
                    RhinoDoc.ActiveDoc.AddCustomUndoEvent(StringLookup.GetString(16359), ManageUndoRedoEventHandler);
                    RhinoDoc.ActiveDoc.EndUndoRecord(sn);
                    _undoRedo++;
                    _repeatHandleStrokes = false;
                }
                _click = false;
                e.Cancel = false;
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// While Alt-adjusting, `_pointOrigin` is not updated, so the drag offsets are measured
        /// from the press point.
        /// </summary>
        private void DispatchMouseMove(MouseCallbackEventArgs e)
        {
            _lastPoint = e.ViewportPoint;
            if (_adjustingBrush)
            {
                IntensityAndRadius(e);
            }
            else
            {
                ManageMouseMove(e);
            }
        }

        /// <summary>
        /// Casts the frustum line through the cursor at the sculpt. On a hit it refreshes the
        /// screen scale, radii, brush points and both pick centres, and strokes while the button is
        /// down: Shift smooths, otherwise the current tool runs. On a miss both pick points are
        /// unset and both fourth slots are set to -1. It always returns true.
        /// </summary>
        private bool ManageMouseMove(MouseCallbackEventArgs e)
        {
            Line line;
            e.View.ActiveViewport.GetFrustumLine(e.ViewportPoint.X, e.ViewportPoint.Y, out line);
            Point3d intersection;
            if (_rotatePick.Intersection(line, out intersection))
            {
                Point3d mirroredIntersection;
                // The radius is recomputed on every hover, so the brush keeps the same pixel size
                // at any zoom. For example, 50 pixels at 25 pixels per unit is 2 units.
                if (e.View.ActiveViewport.GetWorldToScreenScale(intersection, out _oldScale))
                {
                    Point3d max = _meshSculpt.BoundingBox.Max;
                    Point3d min = _meshSculpt.BoundingBox.Min;
                    Dist = (float)max.DistanceTo(min);
                    _sphereRadius = _geoSize / (float)_oldScale;
                    _oldSphereRadius = _sphereRadius;
                }

                _viewportpoint[0] = (float)intersection.X;
                _viewportpoint[1] = (float)intersection.Y;
                _viewportpoint[2] = (float)intersection.Z;
                _viewportpoint[3] = 1.0f;

                _viewportpointReflec[0] = -(float)intersection.X;
                _viewportpointReflec[1] = (float)intersection.Y;
                _viewportpointReflec[2] = (float)intersection.Z;
                _viewportpointReflec[3] = _modelSimetry;

                // The picking object takes the squared radius.
                _rotatePick.SetLocalRadius2(_oldSphereRadius * _oldSphereRadius);
                _rotatePick.SetIntersectionPoint(intersection);

                _rotatePickSimetric.SetLocalRadius2(_oldSphereRadius * _oldSphereRadius);
                mirroredIntersection = new Point3d(-intersection.X, intersection.Y, intersection.Z);
                _rotatePickSimetric.SetIntersectionPoint(new Point3d(mirroredIntersection));

                if (_click)
                {
                    // Exact Shift only. Shift with another key runs the normal tool.
                    if (Control.ModifierKeys == Keys.Shift)
                    {
                        Smooth(e);
                    }
                    else
                    {
                        PickVertices(e);
                    }
                    _changeGeoRender = true;
                }
            }
            else
            {
                _rotatePick.SetIntersectionPoint(Point3d.Unset);
                _rotatePickSimetric.SetIntersectionPoint(Point3d.Unset);
                _viewportpoint[3] = -1.0f;
                _viewportpointReflec[3] = -1.0f;
            }
            // `_lastPoint` already holds this move's point, so during the next stroke
            // `_pointOrigin` is the previous move's position.
            _pointOrigin = _lastPoint;

            return true;
        }

        /// <summary>
        /// Swaps in a fresh smoothing pair for one stroke, then restores the selected tools, so
        /// Shift never changes the chosen operation.
        /// </summary>
        private void Smooth(MouseCallbackEventArgs e)
        {
            SculptOperation selectedTool = _sculptTool;
            SculptOperation selectedSymmetricTool = _sculptToolSimetric;
            _sculptTool = new SmoothOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
            _sculptToolSimetric = new SmoothOperation(_meshSculpt, _ListStateGeometry[_numStateUndoRedo]);
            PickVertices(e);
            _sculptTool = selectedTool;
            _sculptToolSimetric = selectedSymmetricTool;
        }

        // Alt + vertical drag changes the intensity, Alt + horizontal drag changes the radius
        private void IntensityAndRadius(MouseCallbackEventArgs e)
        {
            // Offsets are measured from the press point. A value changes only after more than 3
            // consecutive moves dominated by the same axis, and a change of axis resets the count.
            // Moving up raises intensity and moving right raises radius, by the distance along
            // that axis. For example, intensity 50 dragged up 20 pixels gives 70. Negative results
            // become 0, and Convert.ToInt32 rounds to the nearest integer.
            Point2d initialPos = new Point2d(_initialPos2D);
            Point2d currentPos = new Point2d(_lastPoint.X, _lastPoint.Y);
            int deltaY = Math.Abs(_pointOrigin.Y - _lastPoint.Y);
            int deltaX = Math.Abs(_pointOrigin.X - _lastPoint.X);
            double newValue = 1.0;
            if (deltaY > deltaX && _verticalDrag)
            {
                _dragSteps++;
                if (_dragSteps > 3)
                {
                    if (initialPos.Y < currentPos.Y)
                    {
                        newValue = -1.0;
                    }
                    // Copying X makes the distance purely vertical.
                    initialPos.X = currentPos.X;
                    newValue *= initialPos.DistanceTo(currentPos);
                    newValue += _oldIntensity;
                    ClaySculpt.Instance.ViewModel.Intensity = newValue > 0.0 ? Convert.ToInt32(newValue) : 0;
                }
            }
            else if (deltaY < deltaX && !_verticalDrag)
            {
                _dragSteps++;
                if (_dragSteps > 3)
                {
                    if (initialPos.X > currentPos.X)
                    {
                        newValue = -1.0;
                    }
                    // Copying Y makes the distance purely horizontal.
                    initialPos.Y = currentPos.Y;
                    newValue *= initialPos.DistanceTo(currentPos);
                    newValue += _oldGeoSize;
                    ClaySculpt.Instance.ViewModel.Radius = newValue > 0.0 ? Convert.ToInt32(newValue) : 0;
                }
            }
            else
            {
                _dragSteps = 0;
            }
            _viewport.IntensityBlend = _cursorBlend;
            _verticalDrag = deltaY > deltaX;
        }

        /// <summary>
        /// Drag and Twist need setup at the press point, and the mirrored tool is prepared only
        /// with symmetry on. The other operations need no setup.
        /// </summary>
        private void HandleStrokes(MouseCallbackEventArgs e)
        {
            if (_operatorType == OperationTypes.Drag || _operatorType == OperationTypes.Twist)
            {
                _sculptTool.Init(_rotatePick, e);
                if (_simetry)
                {
                    _sculptToolSimetric.Init(_rotatePickSimetric, e);
                }
            }
        }

        /// <summary>
        /// Picks the vertices inside the brush sphere, applies the tool with the current strength
        /// and the last two cursor points, and does the same on the mirrored side when symmetry is
        /// on. It then updates only the faces around the picked vertices and drops any redo states,
        /// since editing makes them stale.
        /// </summary>
        void PickVertices(MouseCallbackEventArgs mouseCallBack)
        {
            // We start the picking for a valid point with a valid normal
            List<uint> actualPick = _rotatePick.PickVerticesInSphere(_oldSphereRadius, _flags);
            _rotatePick.SetEyeDirection(mouseCallBack.View.ActiveViewport.CameraDirection);

            // This only sets the flag. OnMouseUp clears it.
            if (_rotatePick.GetPickedVertices().Count > 0)
            {
                _repeatHandleStrokes = (true);
            }

            _sculptTool.Stroke(_rotatePick, _strengthFactor, _lastPoint, _pointOrigin);
            // We repeat process with simetry
            List<uint> simetricPick = new List<uint>();
            if (_simetry)
            {
                simetricPick = _rotatePickSimetric.PickVerticesInSphere(_oldSphereRadius, _flags);
                Vector3d vsimInverse = new Vector3d(mouseCallBack.View.ActiveViewport.CameraDirection);
                // Mirroring across YZ negates X, which matches the mirrored intersection point.
                vsimInverse.Transform(Transform.Mirror(Plane.WorldYZ));
                _rotatePickSimetric.SetEyeDirection(vsimInverse);
                _sculptToolSimetric.Stroke(_rotatePickSimetric, _strengthFactor, _lastPoint, _pointOrigin);
            }

            // Only faces touching the picked vertices are rebuilt.
            _meshSculpt.UpdateGeometry(_meshSculpt.MeshData.IndexData.GetFacesFromVertices(actualPick, _flags), actualPick);

            if (_simetry)
            {
                _meshSculpt.UpdateGeometry(_meshSculpt.MeshData.IndexData.GetFacesFromVertices(simetricPick, _flags), simetricPick);
            }
            _meshSculpt.UpdateBoundingBox();
            if (_numStateUndoRedo < _ListStateGeometry.Count - 1)
            {
                _ListStateGeometry.RemoveRange(_numStateUndoRedo + 1, _ListStateGeometry.Count - (_numStateUndoRedo + 1));
            }
        }

        //Ctrl+Z
        private void UndoState()
        {
            if (!_ListStateGeometry[_numStateUndoRedo].Undo())
            {
                _numStateUndoRedo--;
            }
            _undoRedo--;
            _changeGeoRender = true;
            _meshSculpt = _ListStateGeometry[_numStateUndoRedo].getMesh();
            _vbrManager?.Dispose();
            _vbrManager = new SculptRenderer(_meshSculpt);
            LoadChanges();
        }

        /// <summary>
        /// Ctrl+Z / Ctrl+Y
        /// </summary>
        private void ManageUndoRedoEventHandler(object sender, CustomUndoEventArgs e)
        {
            if (_undoRedo > 0)
            {
                RhinoApp.WriteLine(e.CreatedByRedo ? Localize.sRedo : Localize.sUndo);
                // Reaching the saved count on redo means the steps are used up, so the mode is
                // toggled instead.
                if (e.CreatedByRedo && _undoRedo == _tempStateUndoRedo)
                {
                    ManageUndoRedo();
                    return;
                }

                if (!ClayooPlugIn.ThePlugIn.SculptScene.Enabled)
                {
                    ManageUndoRedo();
                }
                if (!e.CreatedByRedo)
                {
                    UndoState();
                }
                else
                {
                    RedoState();
                }
                uint sn = RhinoDoc.ActiveDoc.BeginUndoRecord(Localize.sSculpting_command);
                RhinoDoc.ActiveDoc.AddCustomUndoEvent(StringLookup.GetString(16359), ManageUndoRedoEventHandler);
                RhinoDoc.ActiveDoc.EndUndoRecord(sn);
            }
            else
            {
                RhinoApp.WriteLine(e.CreatedByRedo ? Localize.sRedo : Localize.sUndo);
                if (e.CreatedByRedo)
                {
                    if (ClayooPlugIn.ThePlugIn.SculptScene.Enabled)
                    {
                        RedoState();
                    }
                    else
                    { _undoRedo = _tempStateUndoRedo; }
                    uint sn = RhinoDoc.ActiveDoc.BeginUndoRecord(Localize.sSculpting_command);
                    RhinoDoc.ActiveDoc.AddCustomUndoEvent(StringLookup.GetString(16359), ManageUndoRedoEventHandler);
                    RhinoDoc.ActiveDoc.EndUndoRecord(sn);
                }
                else
                {
                    ManageUndoRedo();
                }
            }
            OnEndRemesh?.Invoke(this, new EventArgs());
        }

        private void ManageUndoRedo()
        {
            ClayooPlugIn.ThePlugIn.SculptScene.Enabled = !ClayooPlugIn.ThePlugIn.SculptScene.Enabled;
            ClaySculpt.ShowPanel(ClayooPlugIn.ThePlugIn.SculptScene.Enabled);
            ClaySculpt.SetSculptObjectsVisible(!ClayooPlugIn.ThePlugIn.SculptScene.Enabled);
        }

        /// <summary>
        /// Draws the sculpt after Rhino's objects, using the OpenGL renderer. It copies the wire,
        /// shading and ghosted settings, the camera and the view matrix into the render parameters.
        /// The change flag is cleared only after a successful draw, so geometry is resent once per
        /// change.
        /// </summary>
        private void DoDrawingCallback(object sender, DrawEventArgs e)
        {
            // The renderer needs OpenGL, and this message appears once when it is missing.
            if (!e.Display.IsOpenGL)
            {
                if (!_openGLMessageShown)
                {
                    _openGLMessageShown = true;
                    MessageBox.Show(Localize.sOpenGL_not_available, Localize.sError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                return;
            }
            if (_meshSculpt == null) return;
            OnDrawing?.Invoke(this, new EventArgs());
            try
            {
                _viewport.dspShowMeshWires = e.Display.Viewport.DisplayMode.DisplayAttributes.MeshSpecificAttributes.ShowMeshWires;
                _viewport.dspMaterial = e.Display.Viewport.DisplayMode.SupportsShading;
                // Flat shading is used only in the Ghosted display mode.
                _viewport.dspFlat = e.Display.Viewport.DisplayMode.DisplayAttributes.Id == DisplayModeDescription.GhostedId;
                _viewport.camLocation[0] = Convert.ToSingle(e.Viewport.CameraLocation.X);
                _viewport.camLocation[1] = Convert.ToSingle(e.Viewport.CameraLocation.Y);
                _viewport.camLocation[2] = Convert.ToSingle(e.Viewport.CameraLocation.Z);
                _viewport.modelViewMatrix = DisplayHelper.GetViewMatrix(e.Display);
                _vbrManager.Draw(_changeGeoRender, _viewportpoint, _viewportpointReflec, _sphereRadius, _modelSimetry, _viewport);
                _changeGeoRender = false;
            }
            catch (AccessViolationException) { }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error in do drawing callback:" + ex.Message);
            }
        }



        /// <summary>
        /// Adds the sculpt box to zoom extents, because the sculpt is drawn by the renderer rather
        /// than as a document object.
        /// </summary>
        private void DisplayPipelineOnCalculateBoundingBoxZoomExtents(object sender, CalculateBoundingBoxEventArgs e)
        {
            if (_meshSculpt != null)
            {
                e.IncludeBoundingBox(_meshSculpt.BoundingBox);
            }
        }


        /// <summary>
        /// Adds the sculpt box to the viewport's bounding-box calculation so the drawn sculpt is
        /// included.
        /// </summary>
        private void DisplayPipelineOnCalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e)
        {
            if (_meshSculpt != null)
            {
                e.IncludeBoundingBox(_meshSculpt.BoundingBox);
            }
        }

        /// <summary>
        /// Runs on a timer thread, so the redraw is passed to the UI thread. The flag is cleared
        /// after the request.
        /// </summary>
        private void TimerCallback(object state)
        {
            if (_isCameraMove)
            {
                RhinoApp.InvokeOnUiThread(new Action(() => { RhinoDoc.ActiveDoc.Views.Redraw(); }));
                _isCameraMove = false;
            }
        }
    }
}
