// Stand-in for RhinoCommon (Rhino's SDK, not served): the host's application settings, at the values
// a new Rhino starts with (English, US).
using System;
using System.Drawing;

namespace Rhino.ApplicationSettings
{
  [Flags]
  public enum OsnapModes
  {
    None = 0, Near = 2, Focus = 8, Center = 32, Vertex = 64, Knot = 128, Quadrant = 512, Midpoint = 2048,
    Intersection = 8192, End = 131072, Perpendicular = 524288, Tangent = 2097152, Point = 134217728
  }

  public enum PaintColor { NormalStart = 0, NormalEnd = 1, HotStart = 2, HotEnd = 3, PressedStart = 4, PressedEnd = 5 }

  public static class AppearanceSettings
  {
    /// <summary>The Windows language id of the interface: 1033, English (United States).</summary>
    public static int LanguageIdentifier { get; set; } = 1033;
    public static Color FeedbackColor { get; set; } = Color.Black;
    public static Color SelectedObjectColor { get; set; } = Color.Yellow;
    public static Color TrackingColor { get; set; } = Color.White;
    public static Color GetPaintColor(PaintColor whichColor) => whichColor == PaintColor.NormalStart || whichColor == PaintColor.NormalEnd ? SystemColors.Control : SystemColors.ControlLight;
  }

  public static class ModelAidSettings
  {
    public static bool Osnap { get; set; }
    public static OsnapModes OsnapModes { get; set; } = OsnapModes.End | OsnapModes.Near | OsnapModes.Point | OsnapModes.Midpoint | OsnapModes.Center;
    /// <summary>The angle ortho snaps to, in radians: 90 degrees.</summary>
    public static double OrthoAngle { get; set; } = Math.PI / 2;
    public static bool AutoGumballEnabled { get; set; }
  }

  public static class HistorySettings
  {
    public static bool RecordingEnabled { get; set; }
    public static bool ObjectLockingEnabled { get; set; }
  }
}
