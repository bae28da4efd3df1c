// Stand-in for RhinoCommon (Rhino's SDK, not served): the display pipeline and its drawing events.
// The host draws nothing here: every Draw call is plain, and the events are raised only by a host
// that draws. The bounding boxes that handlers add are unioned for real.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
  public enum PointStyle { Simple = 0, ControlPoint = 1, ActivePoint = 2, RoundSimple = 3, RoundControlPoint = 4, RoundActivePoint = 5, X = 6, VariableDot = 7 }
  public enum DepthMode { Neutral = 0, AlwaysInFront = 1, AlwaysInBack = 2 }
  public enum ZBiasMode { Neutral = 0, TowardsCamera = 1, AwayFromCamera = 2 }

  public sealed class DisplayPipeline
  {
    internal DisplayPipeline(RhinoViewport viewport) { Viewport = viewport; }

    public RhinoViewport Viewport { get; }
    public DisplayPipelineAttributes DisplayPipelineAttributes => Viewport?.DisplayMode?.DisplayAttributes ?? new DisplayPipelineAttributes();
    public DepthMode DepthMode { get; set; }
    public ZBiasMode ZBiasMode { get; set; }
    /// <summary>
    /// This is always false here, but true in Rhino's OpenGL pipeline, so code that branches on it
    /// takes the other path.
    /// </summary>
    public bool IsOpenGL => false;
    public bool SupportsShading => false;

    private readonly Stack<bool> m_depthTesting = new Stack<bool>(), m_depthWriting = new Stack<bool>();
    public void PushDepthTesting(bool enable) => m_depthTesting.Push(enable);
    public void PopDepthTesting() { if (m_depthTesting.Count > 0) m_depthTesting.Pop(); }
    public void PushDepthWriting(bool enable) => m_depthWriting.Push(enable);
    public void PopDepthWriting() { if (m_depthWriting.Count > 0) m_depthWriting.Pop(); }

    public void DrawPoint(Point3d point) { }
    public void DrawPoint(Point3d point, Color color) { }
    public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) { }
    public void DrawPoints(IEnumerable<Point3d> points, PointStyle style, int radius, Color color) { }
    public void DrawLine(Line line, Color color) { }
    public void DrawLine(Line line, Color color, int thickness) { }
    public void DrawLine(Point3d from, Point3d to, Color color) { }
    public void DrawLine(Point3d from, Point3d to, Color color, int thickness) { }
    public void DrawLines(IEnumerable<Line> lines, Color color) { }
    public void DrawLines(IEnumerable<Line> lines, Color color, int thickness) { }
    public void DrawDottedLine(Line line, Color color) { }
    public void DrawDottedLine(Point3d from, Point3d to, Color color) { }
    public void DrawCurve(Curve curve, Color color) { }
    public void DrawCurve(Curve curve, Color color, int thickness) { }
    public void DrawArrow(Line line, Color color) { }
    public void DrawArrow(Line line, Color color, double screenSize, double relativeSize) { }
    public void DrawDirectionArrow(Point3d location, Vector3d direction, Color color) { }
    public void DrawCircle(Circle circle, Color color) { }
    public void DrawCircle(Circle circle, Color color, int thickness) { }
    public void DrawArc(Arc arc, Color color) { }
    public void DrawArc(Arc arc, Color color, int thickness) { }
    public void DrawBox(BoundingBox box, Color color) { }
    public void DrawBox(BoundingBox box, Color color, int thickness) { }
    public void DrawBox(Box box, Color color) { }
    public void DrawBox(Box box, Color color, int thickness) { }
    public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
    public void DrawMeshShaded(Mesh mesh, DisplayMaterial material, int[] faceIndices) { }
    public void DrawBrepShaded(Brep brep, DisplayMaterial material) { }
    public void DrawBrepWires(Brep brep, Color color) { }
    public void DrawBrepWires(Brep brep, Color color, int wireDensity) { }
    public void DrawSprite(DisplayBitmap bitmap, Point2d screenLocation, float size) { }
    public void Draw2dRectangle(Rectangle rectangle, Color strokeColor, int thickness, Color fillColor) { }
    public void DrawSprite(DisplayBitmap bitmap, Point3d worldLocation, float size) { }
    public void DrawSprite(DisplayBitmap bitmap, Point3d worldLocation, float size, Color blendColor) { }
    public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified) { }
    public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height) { }
    public void Draw2dText(string text, Color color, Point3d worldCoordinate, bool middleJustified) { }
    public void Draw2dText(string text, Color color, Point3d worldCoordinate, bool middleJustified, int height) { }
    public void Draw2dText(string text, Color color, Point3d worldCoordinate, bool middleJustified, int height, string fontface) { }

    /// <summary>Raised by a host that frames a view: each handler adds the box of what it draws.</summary>
    public static event EventHandler<CalculateBoundingBoxEventArgs> CalculateBoundingBox;
    public static event EventHandler<CalculateBoundingBoxEventArgs> CalculateBoundingBoxZoomExtents;
    public static event EventHandler<DrawEventArgs> PreDrawObjects;
    public static event EventHandler<DrawEventArgs> PostDrawObjects;
    public static event EventHandler<DrawEventArgs> DrawForeground;
    public static event EventHandler<DrawEventArgs> DrawOverlay;
  }

  public class DrawEventArgs : EventArgs
  {
    internal DrawEventArgs(RhinoViewport viewport) { Viewport = viewport; Display = new DisplayPipeline(viewport); }
    public RhinoViewport Viewport { get; }
    public DisplayPipeline Display { get; }
    public RhinoDoc RhinoDoc => RhinoDoc.ActiveDoc;
  }

  public class CalculateBoundingBoxEventArgs : DrawEventArgs
  {
    internal CalculateBoundingBoxEventArgs(RhinoViewport viewport) : base(viewport) { }
    public BoundingBox BoundingBox { get; private set; } = BoundingBox.Empty;
    /// <summary>Grows the box of what is drawn to hold the given box.</summary>
    public void IncludeBoundingBox(BoundingBox box)
    {
      if (!box.IsValid) return;
      var b = BoundingBox;
      if (b.IsValid) b.Union(box); else b = box;
      BoundingBox = b;
    }
  }

  /// <summary>A material for shaded drawing: colours and transparency.</summary>
  public class DisplayMaterial : IDisposable
  {
    public DisplayMaterial() { }
    public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
    public DisplayMaterial(Color diffuse, double transparency) { Diffuse = diffuse; Transparency = transparency; }
    public Color Diffuse { get; set; } = Color.White;
    public Color Specular { get; set; } = Color.White;
    public double Shine { get; set; }
    public double Transparency { get; set; }
    public bool IsTwoSided { get; set; }

    /// <summary>Only the host draws the texture; false when the file does not exist.</summary>
    public bool SetBitmapTexture(string filename, bool front) => System.IO.File.Exists(filename);

    public void Dispose() { }
  }

  /// <summary>A bitmap handed to the display (sprites, viewport toolbars).</summary>
  public class DisplayBitmap : IDisposable
  {
    public DisplayBitmap(Bitmap bitmap) { }
    public void Dispose() { }
  }
}
