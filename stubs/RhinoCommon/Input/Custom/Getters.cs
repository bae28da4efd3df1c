// Stand-in for RhinoCommon (Rhino's SDK, not served): the command-line getters (options, numbers,
// strings, points, objects), answered from the typed tokens (grammar in CommandLine.cs). Mouse and
// drawing events are never raised: there is no mouse and nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public class GetOption : GetBaseClass
  {
    public GetResult Get() => Read();
  }

  public class GetNumber : GetBaseClass
  {
    private double m_default = RhinoMath.UnsetValue;
    public void SetDefaultNumber(double defaultNumber) { m_default = defaultNumber; }
    public GetResult Get() => Read();

    internal override GetResult Enter()
    {
      if (m_default == RhinoMath.UnsetValue) return base.Enter();
      m_number = m_default;
      return GetResult.Number;
    }
    internal override GetResult Answer(string token)
    {
      if (!CommandLine.TryNumber(token, out double value)) return GetResult.NoResult;
      m_number = value;
      return GetResult.Number;
    }
  }

  public class GetString : GetBaseClass
  {
    public GetResult Get() => Read();

    internal override GetResult Answer(string token)
    {
      m_string = token;
      return GetResult.String;
    }
  }

  public class GetPoint : GetBaseClass
  {
    private Plane m_constraintPlane = Plane.Unset;
    private Mesh m_constraintMesh;
    private readonly List<Point3d> m_snapPoints = new List<Point3d>();

    /// <summary>Raised only where a typed point answers a get that ends on mouse up.</summary>
    public event EventHandler<GetPointMouseEventArgs> MouseMove;
    /// <summary>Never raised: nothing is drawn.</summary>
    public event EventHandler<GetPointDrawEventArgs> DynamicDraw;

    public bool FullFrameRedrawDuringGet { get; set; }
    public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar) { }
    public void PermitObjectSnap(bool permit) { }
    public void PermitOrthoSnap(bool permit) { }
    public void PermitElevatorMode(int permitMode) { }
    public int AddSnapPoint(Point3d point) { m_snapPoints.Add(point); return m_snapPoints.Count; }
    public int AddSnapPoints(Point3d[] points) { m_snapPoints.AddRange(points); return m_snapPoints.Count; }
    public void ClearSnapPoints() => m_snapPoints.Clear();

    /// <summary>Typed points are moved onto the plane.</summary>
    public bool Constrain(Plane plane, bool allowElevator) { m_constraintPlane = plane; m_constraintMesh = null; return plane.IsValid; }
    /// <summary>Typed points are moved onto the mesh.</summary>
    public bool Constrain(Mesh mesh, bool allowPickingPointOffObject) { m_constraintMesh = mesh; m_constraintPlane = Plane.Unset; return mesh != null; }
    /// <summary>Typed points are moved onto the construction plane of the active view.</summary>
    public bool ConstrainToTargetPlane() => Constrain(View()?.ActiveViewport.ConstructionPlane() ?? Plane.WorldXY, false);
    public void ClearConstraints() { m_constraintMesh = null; m_constraintPlane = Plane.Unset; }

    public GetResult Get() => Read();
    public GetResult Get(bool onMouseUp)
    {
      GetResult result = Read();
      // Ending on mouse up, a typed point is the left button dragged to it and let go there.
      if (onMouseUp && result == GetResult.Point)
        MouseMove?.Invoke(this, new GetPointMouseEventArgs(View().ActiveViewport, m_point, Point2d(), true));
      return result;
    }
    /// <summary>The active view of the document.</summary>
    public RhinoView View() => RhinoDoc.ActiveDoc?.Views.ActiveView;
    /// <summary>The window point of the pick: where the typed point shows in the active view.</summary>
    public System.Drawing.Point Point2d()
    {
      var p = View()?.ActiveViewport.WorldToClient(m_point) ?? default(Geometry.Point2d);
      return new System.Drawing.Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
    }

    internal override GetResult Answer(string token)
    {
      if (!CommandLine.TryPoint(token, out Point3d point)) return GetResult.NoResult;
      if (m_constraintPlane.IsValid) point = m_constraintPlane.ClosestPoint(point);
      else if (m_constraintMesh != null) point = m_constraintMesh.ClosestPoint(point);
      m_point = point;
      return GetResult.Point;
    }
  }

  public class GetPointDrawEventArgs : DrawEventArgs
  {
    internal GetPointDrawEventArgs(RhinoViewport viewport, Point3d currentPoint) : base(viewport) { CurrentPoint = currentPoint; }
    public Point3d CurrentPoint { get; }
  }

  public class GetPointMouseEventArgs : EventArgs
  {
    internal GetPointMouseEventArgs(RhinoViewport viewport, Point3d point, System.Drawing.Point windowPoint, bool leftButtonDown) { Viewport = viewport; Point = point; WindowPoint = windowPoint; LeftButtonDown = leftButtonDown; }
    public RhinoViewport Viewport { get; }
    public Point3d Point { get; }
    public System.Drawing.Point WindowPoint { get; }
    public bool LeftButtonDown { get; }
    public bool ControlKeyDown => false;
  }

  public delegate bool GetObjectGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex);

  public class GetObject : GetBaseClass
  {
    private readonly List<ObjRef> m_objects = new List<ObjRef>();
    private GetObjectGeometryFilter m_customFilter;
    private bool m_preSelect = true, m_unselectOnExit = true;
    private int m_maximum = 1;

    public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
    public bool SubObjectSelect { get; set; }
    public bool DeselectAllBeforePostSelect { get; set; } = true;
    public bool OneByOnePostSelect { get; set; }
    public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) { m_preSelect = enable; }
    public void EnableClearObjectsOnEntry(bool enable) { }
    public void EnableUnselectObjectsOnExit(bool enable) { m_unselectOnExit = enable; }
    public void EnableHighlight(bool enable) { }
    public void SetCustomGeometryFilter(GetObjectGeometryFilter filter) { m_customFilter = filter; }

    public int ObjectCount => m_objects.Count;
    public ObjRef Object(int index) => index >= 0 && index < m_objects.Count ? m_objects[index] : null;
    public ObjRef[] Objects() => m_objects.ToArray();

    public GetResult Get() => GetMultiple(1, 1);
    /// <summary>Reads objects: the selection when pre-selection is on, else the typed ids (maximumNumber 0: any number).</summary>
    public GetResult GetMultiple(int minimumNumber, int maximumNumber)
    {
      m_objects.Clear();
      m_maximum = maximumNumber <= 0 ? int.MaxValue : maximumNumber;
      var doc = RhinoDoc.ActiveDoc;
      if (m_preSelect && doc != null)
      {
        var selected = doc.Objects.GetSelectedObjects(false, false).Where(Accepts).Take(m_maximum).ToList();
        if (selected.Count >= Math.Max(1, minimumNumber))
        {
          m_objects.AddRange(selected.Select(o => new ObjRef(o)));
          return GetResult.Object;
        }
      }
      if (DeselectAllBeforePostSelect) doc?.Objects.UnselectAll();
      var result = Read();
      if (result == GetResult.Object && m_unselectOnExit)
        foreach (var o in m_objects) o.Object()?.Select(false);
      return result;
    }

    private bool Accepts(RhinoObject obj) =>
      obj != null && (GeometryFilter == ObjectType.None || (obj.ObjectType & GeometryFilter) != 0)
      && (m_customFilter == null || m_customFilter(obj, obj.Geometry, new ComponentIndex(ComponentIndexType.InvalidType, -1)));

    internal override GetResult Enter() => m_objects.Count > 0 ? GetResult.Object : base.Enter();
    internal override GetResult Answer(string token)
    {
      if (!Guid.TryParse(token, out Guid id)) return GetResult.NoResult;
      var obj = RhinoDoc.ActiveDoc?.Objects.Find(id);
      if (!Accepts(obj)) { RhinoApp.WriteLine($"{token} is no object that fits."); return GetResult.Miss; }
      m_objects.Add(new ObjRef(obj));
      obj.Select(true);
      while (m_objects.Count < m_maximum && Guid.TryParse(CommandLine.Peek(), out id) && Accepts(RhinoDoc.ActiveDoc.Objects.Find(id)))
      {
        CommandLine.Next();
        var next = RhinoDoc.ActiveDoc.Objects.Find(id);
        m_objects.Add(new ObjRef(next));
        next.Select(true);
      }
      return GetResult.Object;
    }
  }
}
