namespace RhinoEmboss.Kernel.Operations
{
  using System;
  using System.Windows.Forms;
  using Rhino.Geometry;
  using Rhino.Geometry.Intersect;
  using Rhino.UI;

  /// <summary>
  /// The mouse on the relief while a mouse step is on: pressing records an undo snapshot, dragging
  /// moves the stroke's final point over the relief and asks the step to apply it, releasing ends
  /// the stroke. The right button switches the mouse step off.
  /// </summary>
  public class ViewState : MouseCallback
  {
    private bool stroking;

    public ViewState(Mesh intersectionMesh)
    {
      IntersectionMesh = intersectionMesh;
      InitialPoint = Point3d.Unset;
      FinalPoint = Point3d.Unset;
    }

    public event EventHandler UndoSnapshotRequested;
    public event EventHandler TransformationChanged;
    public event EventHandler OutlineCurvesCleared;
    public event EventHandler MouseOperationReset;

    /// <summary>The coarse relief the mouse is picked on.</summary>
    public Mesh IntersectionMesh { get; set; }

    /// <summary>The mouse step the strokes paint.</summary>
    public EmbossOperationMouse Operation { get; set; }

    /// <summary>Where the stroke started.</summary>
    public Point3d InitialPoint { get; private set; }

    /// <summary>Where the stroke is now.</summary>
    public Point3d FinalPoint { get; private set; }

    /// <summary>The relief point under the view line, or Unset when the line misses it.</summary>
    internal Point3d Pick(Line line)
    {
      if (IntersectionMesh == null)
        return Point3d.Unset;
      Ray3d ray = new Ray3d(line.From, line.To - line.From);
      double t = Intersection.MeshRay(IntersectionMesh, ray);
      return t < 0 ? Point3d.Unset : ray.PointAt(t);
    }

    /// <summary>Starts a stroke at the point.</summary>
    internal void Begin(Point3d point)
    {
      if (!point.IsValid)
        return;
      stroking = true;
      InitialPoint = point;
      FinalPoint = point;
      UndoSnapshotRequested?.Invoke(this, EventArgs.Empty);
      TransformationChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Moves the stroke to the point.</summary>
    internal void Move(Point3d point)
    {
      if (!stroking || !point.IsValid)
        return;
      FinalPoint = point;
      TransformationChanged?.Invoke(this, EventArgs.Empty);
    }

    internal void End()
    {
      if (!stroking)
        return;
      stroking = false;
      OutlineCurvesCleared?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnMouseDown(MouseCallbackEventArgs e)
    {
      if (Operation == null || e.View == null)
        return;
      if (e.Button == MouseButtons.Right)
      {
        MouseOperationReset?.Invoke(this, EventArgs.Empty);
        return;
      }
      Begin(Pick(e.View.ActiveViewport.ClientToWorld(e.ViewportPoint)));
      e.Cancel = stroking;
    }

    protected override void OnMouseMove(MouseCallbackEventArgs e)
    {
      if (stroking && e.View != null)
        Move(Pick(e.View.ActiveViewport.ClientToWorld(e.ViewportPoint)));
    }

    protected override void OnMouseUp(MouseCallbackEventArgs e)
    {
      End();
    }
  }
}
