// Stand-in for RhinoCommon (Rhino's SDK, not served): a viewport's projection between client pixels and
// world lines. It opens as Rhino's Top view: a parallel projection looking down -Z with +Y up,
// 1000 x 1000 pixels over 100 x 100 units centred on the origin, clipped 0.1 to 200 units from the camera.
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
  public class RhinoViewport
  {
    private Point3d m_location = new Point3d(0, 0, 100);
    private Vector3d m_direction = -Vector3d.ZAxis, m_up = Vector3d.YAxis;
    private double m_left = -50, m_right = 50, m_bottom = -50, m_top = 50, m_near = 0.1, m_far = 200;
    private Size m_size = new Size(1000, 1000);

    private Vector3d CameraX => Vector3d.CrossProduct(m_direction, m_up);

    /// <summary>The Top view's construction plane, world XY.</summary>
    public Plane ConstructionPlane() => Plane.WorldXY;

    /// <summary>The world line that projects to the client point, from the far clipping plane to the near one.</summary>
    public Line ClientToWorld(Point2d clientPoint)
    {
      double s = m_left + (m_right - m_left) * clientPoint.X / m_size.Width;
      double t = m_top - (m_top - m_bottom) * clientPoint.Y / m_size.Height;
      var onCamera = m_location + s * CameraX + t * m_up;
      return new Line(onCamera + m_far * m_direction, onCamera + m_near * m_direction);
    }
    public Line ClientToWorld(System.Drawing.Point clientPoint) => ClientToWorld(new Point2d(clientPoint.X, clientPoint.Y));

    /// <summary>The near clipping plane, centred in the frustum, its normal pointing toward the camera.</summary>
    public bool GetFrustumNearPlane(out Plane plane)
    {
      var centre = m_location + 0.5 * (m_left + m_right) * CameraX + 0.5 * (m_bottom + m_top) * m_up + m_near * m_direction;
      plane = new Plane(centre, CameraX, m_up);
      return true;
    }
  }
}
