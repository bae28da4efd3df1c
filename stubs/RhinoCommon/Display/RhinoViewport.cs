// Stand-in for RhinoCommon (Rhino's SDK, not served): a viewport's projection between client pixels and
// world lines. It opens as Rhino's Top view: a parallel projection looking down -Z with +Y up,
// 1000 x 1000 pixels over 100 x 100 units centred on the origin, clipped 0.1 to 200 units from the camera.
// The view has no window of its own, so its client pixels are screen pixels.
using System;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
  public class RhinoViewport
  {
    /// <summary>Half the side of the square that a point pick looks in, in pixels.</summary>
    internal const int PickRadius = 3;

    private Point3d m_location = new Point3d(0, 0, 100);
    private Vector3d m_direction = -Vector3d.ZAxis, m_up = Vector3d.YAxis;
    private double m_left = -50, m_right = 50, m_bottom = -50, m_top = 50, m_near = 0.1, m_far = 200;
    private Size m_size = new Size(1000, 1000);
    private ConstructionPlane m_cplane = new ConstructionPlane();

    private Vector3d CameraX => Vector3d.CrossProduct(m_direction, m_up);

    public Guid Id { get; } = Guid.NewGuid();
    public Point3d CameraLocation => m_location;
    public Vector3d CameraDirection => m_direction;
    public Point3d CameraTarget => m_location + m_location.Z * m_direction;
    public DisplayModeDescription DisplayMode { get; set; } = DisplayModeDescription.Wireframe;

    /// <summary>The construction plane, world XY until one is set.</summary>
    public Plane ConstructionPlane() => m_cplane.Plane;
    public ConstructionPlane GetConstructionPlane() => m_cplane.Duplicate();
    public void SetConstructionPlane(Plane plane) => m_cplane = new ConstructionPlane { Plane = plane };
    public void SetConstructionPlane(ConstructionPlane cplane) { if (cplane != null) m_cplane = cplane.Duplicate(); }

    /// <summary>The world line that projects to the client point, from the far clipping plane to the near one.</summary>
    public Line ClientToWorld(Point2d clientPoint)
    {
      double s = m_left + (m_right - m_left) * clientPoint.X / m_size.Width;
      double t = m_top - (m_top - m_bottom) * clientPoint.Y / m_size.Height;
      var onCamera = m_location + s * CameraX + t * m_up;
      return new Line(onCamera + m_far * m_direction, onCamera + m_near * m_direction);
    }
    public Line ClientToWorld(System.Drawing.Point clientPoint) => ClientToWorld(new Point2d(clientPoint.X, clientPoint.Y));
    public bool GetFrustumLine(double screenX, double screenY, out Line worldLine)
    {
      worldLine = ClientToWorld(new Point2d(screenX, screenY));
      return true;
    }

    /// <summary>The client point that the world point projects to.</summary>
    public Point2d WorldToClient(Point3d worldPoint)
    {
      var v = worldPoint - m_location;
      return new Point2d((v * CameraX - m_left) / (m_right - m_left) * m_size.Width, (m_top - v * m_up) / (m_top - m_bottom) * m_size.Height);
    }
    public System.Drawing.Point ScreenToClient(System.Drawing.Point screenPoint) => screenPoint;

    /// <summary>Pixels per world unit at the point; the projection is parallel, so the same everywhere.</summary>
    public bool GetWorldToScreenScale(Point3d pointInFrustum, out double pixelsPerUnit)
    {
      pixelsPerUnit = m_size.Width / (m_right - m_left);
      return true;
    }

    /// <summary>The near clipping plane, centred in the frustum, its normal pointing toward the camera.</summary>
    public bool GetFrustumNearPlane(out Plane plane)
    {
      var centre = m_location + 0.5 * (m_left + m_right) * CameraX + 0.5 * (m_bottom + m_top) * m_up + m_near * m_direction;
      plane = new Plane(centre, CameraX, m_up);
      return true;
    }

    /// <summary>The world box of the viewing frustum.</summary>
    public BoundingBox GetFrustumBoundingBox()
    {
      var box = BoundingBox.Empty;
      foreach (var d in new[] { m_near, m_far })
        foreach (var s in new[] { m_left, m_right })
          foreach (var t in new[] { m_bottom, m_top })
            box.Union(m_location + s * CameraX + t * m_up + d * m_direction);
      return box;
    }

    /// <summary>
    /// The map from world to pick coordinates, where the pick region (the client rectangle) spans -1..1 in x and y
    /// (y up) and the frustum spans from -1 at the far plane to 1 at the near plane in z.
    /// </summary>
    public Transform GetPickTransform(Rectangle clientPickRectangle)
    {
      double x0 = Math.Min(clientPickRectangle.Left, clientPickRectangle.Right), x1 = Math.Max(clientPickRectangle.Left, clientPickRectangle.Right);
      double y0 = Math.Min(clientPickRectangle.Top, clientPickRectangle.Bottom), y1 = Math.Max(clientPickRectangle.Top, clientPickRectangle.Bottom);
      if (x1 == x0) x1 = x0 + 1;
      if (y1 == y0) y1 = y0 + 1;
      // client pixels as affine functions of camera coordinates s (right), t (up), d (depth)
      double ax = m_size.Width / (m_right - m_left), bx = -m_left * ax;
      double ay = -m_size.Height / (m_top - m_bottom), by = m_top * -ay;
      // pick coordinates from pixels and depth
      double px = 2 / (x1 - x0), qx = -(x0 + x1) / (x1 - x0);
      double py = -2 / (y1 - y0), qy = (y0 + y1) / (y1 - y0);
      double pz = -2 / (m_far - m_near), qz = (m_far + m_near) / (m_far - m_near);
      Vector3d cx = CameraX, up = m_up, dir = m_direction;
      var o = new Vector3d(m_location);
      var xform = Transform.Identity;
      SetRow(ref xform, 0, px * ax * cx, px * (bx - ax * (o * cx)) + qx);
      SetRow(ref xform, 1, py * ay * up, py * (by - ay * (o * up)) + qy);
      SetRow(ref xform, 2, pz * dir, -pz * (o * dir) + qz);
      return xform;
    }
    /// <summary>
    /// The map between world and clip coordinates (the whole client rectangle spanning -1..1), as the
    /// pick transform of the client rectangle; the same system both ways is the identity.
    /// </summary>
    public Transform GetTransform(CoordinateSystem sourceSystem, CoordinateSystem destinationSystem)
    {
      if (sourceSystem == destinationSystem) return Transform.Identity;
      var worldToClip = GetPickTransform(new Rectangle(System.Drawing.Point.Empty, m_size));
      if (sourceSystem == CoordinateSystem.World && destinationSystem == CoordinateSystem.Clip) return worldToClip;
      if (sourceSystem == CoordinateSystem.Clip && destinationSystem == CoordinateSystem.World && worldToClip.TryGetInverse(out var clipToWorld)) return clipToWorld;
      return Transform.Unset;
    }
    public Transform GetPickTransform(System.Drawing.Point clientPoint) =>
      GetPickTransform(Rectangle.FromLTRB(clientPoint.X - PickRadius, clientPoint.Y - PickRadius, clientPoint.X + PickRadius, clientPoint.Y + PickRadius));

    private static void SetRow(ref Transform xform, int row, Vector3d v, double w)
    {
      xform[row, 0] = v.X; xform[row, 1] = v.Y; xform[row, 2] = v.Z; xform[row, 3] = w;
    }
  }
}
