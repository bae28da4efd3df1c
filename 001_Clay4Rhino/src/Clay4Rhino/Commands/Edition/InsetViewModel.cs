/*
 * Backs an inset command with a live preview: for each clay object it runs the inset, stores the
 * faces to select and each moved vertex's offset direction, then shows the result with those
 * vertices slid along their directions by the chosen distance. ComputeResult runs at construction
 * and on every Mode change, rebuilding the inset objects and resetting the applied distance to
 * zero. ComputePreview runs after it and on every Distance change. It moves vertices only by the
 * gap between the requested distance and the last applied one, so offsets build up across calls.
 */
using System;
using System.Collections.Generic;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using ClayKernel.Geometry;
using ClayKernel.Operations;
using Gumballs;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using ClayKernel.Symmetry;
using InsetMode = Clay4Rhino.App.InsetMode;

namespace Clay4Rhino.Commands.Edition
{
  /// <summary>
  /// A class containing the command parameters and behaviour.
  /// </summary>
  public sealed class InsetViewModel : ClayBaseViewModel
  {
    #region UI Values

    double _distance;
    InsetMode _mode;

    #endregion

    #region Non UI Values

    /// <summary>
    /// These lists run parallel to _initialObjects: entry i belongs to object i, so each must have
    /// at least as many entries as there are objects.
    /// </summary>
    readonly List<ClayObjectBase> _initialObjects;
    readonly List<List<int>> _initialVerticesNeighbours;
    readonly List<List<int>> _initialFacesNeighbours;
    readonly List<List<int>> _initialVerticesAdjacentFaces;

    /// <summary>
    /// Holds one list of face indices per processed object and is replaced on every ComputeResult
    /// call.
    /// </summary>
    public List<List<int>> FacesToSelect;

    /// <summary>List of the initial direction of each vertex of each clay object.</summary>
    readonly List<Dictionary<int, Vector3d>> _initialDirections;

    /// <summary>The distance used to compute the inset of the solid preview.</summary>
    double _previewDistance;

    /// <summary>List of the inset clay objects the preview is built from.</summary>
    List<ClayObjectBase> _previewObjects;
    private readonly bool _enableInsetMode;

    #endregion

    internal InsetViewModel(List<ClayObjectBase> initialObjects, List<List<int>> initialVerticesNeighbours,
      List<List<int>> initialFacesNeighbours, List<List<int>> initialVerticesAdjacentFaces, bool enableInsetMode)
    {
      _initialObjects = initialObjects;
      _initialVerticesNeighbours = initialVerticesNeighbours;
      _initialFacesNeighbours = initialFacesNeighbours;
      _initialVerticesAdjacentFaces = initialVerticesAdjacentFaces;
      // With inset mode disabled, the mode is forced to Individual. Otherwise it keeps the enum's
      // default value.
      if (!enableInsetMode)
      {
        _mode = InsetMode.Individual;
      }
      _enableInsetMode = enableInsetMode;

      // Filled with null placeholders so that ComputeResult can assign each object's directions by
      // index.
      _initialDirections = new List<Dictionary<int, Vector3d>>();
      foreach (ClayObjectBase o in _initialObjects)
      {
        _initialDirections.Add(null);
      }

      _previewDistance = 0;
      // The first preview then moves vertices by 0.001 minus 0, but only if that exceeds the
      // model's absolute tolerance.
      _distance = 0.001;

      EnableDisplay(true);

      ComputeResult();
    }

    #region Properties Getters & Setters

    public double Distance
    {
      get { return _distance; }
      set
      {
        _distance = value;
        RaisePropertyChangedEvent("Distance");
        ComputePreview();
      }
    }

    public bool EnableInsetMode
    {
      get { return _enableInsetMode; }
    }

    public InsetMode Mode
    {
      get { return _mode; }
      set
      {
        _mode = value;
        RaisePropertyChangedEvent("Mode");
        ComputeResult();
      }
    }

    #endregion

    private void ComputeResult()
    {
      FacesToSelect = new List<List<int>>();

      _previewObjects = new List<ClayObjectBase>(_initialObjects.Count);

      // The cast maps by underlying integer value, so both InsetMode enums must keep matching
      // numbering.
      ClayKernel.Operations.InsetMode opsMode = (ClayKernel.Operations.InsetMode)this._mode;

      for (int i = 0; i < _initialObjects.Count; ++i)
      {
        SymmetryInfoV2 symData = _initialObjects[i].GetSymmetryInfo();

        Dictionary<int, Vector3d> vertexDirections;
        // Adjacent-face data is passed only when the mode is not Individual.
        var operationResult = ClayMeshing.ClayCutter.InsetWithOffsets(_initialObjects[i].GetClay(),
          _initialVerticesNeighbours[i], out vertexDirections, opsMode,
          opsMode == ClayKernel.Operations.InsetMode.Individual ? null : _initialVerticesAdjacentFaces[i]);

        if (operationResult.HasError)
        {
          Rhino.RhinoApp.WriteLine(operationResult.ErrorMessage);
          // Returning here leaves FacesToSelect and _previewObjects holding only the objects
          // before i. ComputePreview is not called, so the displayed objects stay as they were.
          return;
        }

        _initialDirections[i] = vertexDirections;

        Clay result = operationResult.Clays[0];

        ClayObjectBase resultObj = ClayMeshBuilder.CreateClayObject(result, SelectionCallback.Instance.DominantVisualization,
          _initialObjects[i].SmoothLevel, _initialObjects[i].GetSymmetryInfo());
        resultObj.Attributes = _initialObjects[i].Attributes.Duplicate();

        // Compute the new face to select depending on the symmetry.
        if (symData.HasSymmetry)
        {
          FacesToSelect.Add(new List<int>());
          foreach (int iFace in _initialFacesNeighbours[i])
          {
            FacesToSelect[i].AddRange(ClayMeshing.SymmetrySelector.GetPrimarySymmetricIndices(operationResult.Indices, iFace,
              resultObj.GetClay(), resultObj.GetSymmetryInfo(), ClayKernel.SelectionMode.Face));
          }
        }
        else
        {
          FacesToSelect.Add(operationResult.Indices);
        }

        _previewObjects.Add(resultObj);
      }

      // The inset objects are new and not yet offset, so the full distance must be applied next.
      _previewDistance = 0;
      ComputePreview();
    }

    /// <summary>
    /// Compute the solid preview from the inset objects moved by a distance.
    /// </summary>
    private void ComputePreview()
    {
      // If 2 was applied last and the distance is now 5, the delta is 3 and each vertex moves by 3
      // times its direction.
      double deltaDistance = _distance - _previewDistance;

      // Changes within tolerance move nothing and keep _previewDistance, so small steps add up
      // until their total exceeds tolerance.
      bool doAction = Math.Abs(deltaDistance) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

      // The display list is rebuilt from the preview objects on every call.
      ClayObjects.Clear();

      for (int i = 0; i < _previewObjects.Count; ++i)
      {
        Clay clay = _previewObjects[i].GetClay();

        if (doAction)
        {
          foreach (var kv in _initialDirections[i])
          {
            clay.Vertices[kv.Key].Location.Transform(Transform.Translation(kv.Value * deltaDistance));
          }
        }

        ClayObjectBase resultObj = ClayMeshBuilder.CreateClayObject(clay, SelectionCallback.Instance.DominantVisualization, _previewObjects[i].SmoothLevel, _previewObjects[i].GetSymmetryInfo());
        resultObj.Attributes = _previewObjects[i].Attributes.Duplicate();

        ClayObjects.Add(resultObj);
      }

      if (doAction)
      {
        // Records the distance now applied so that the next call's delta is measured from it.
        _previewDistance = _distance;
      }
    }
  }
}
