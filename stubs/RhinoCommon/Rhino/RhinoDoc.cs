// Stand-in for RhinoCommon (Rhino's SDK, not served): the model document.
using System;

namespace Rhino
{
  public sealed class RhinoDoc
  {
    private RhinoDoc() { }

    /// <summary>The document that commands work on; the host (or a test) creates it with Create.</summary>
    public static RhinoDoc ActiveDoc { get; set; }

    /// <summary>Creates a new document and makes it the active one when none is.</summary>
    public static RhinoDoc Create(string modelTemplateFileName)
    {
      var doc = new RhinoDoc();
      if (ActiveDoc == null) ActiveDoc = doc;
      return doc;
    }

    public double ModelAbsoluteTolerance { get; set; } = 0.001;
    public double ModelRelativeTolerance { get; set; } = 0.0;
    public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;
    public double ModelAngleToleranceDegrees
    {
      get => RhinoMath.ToDegrees(ModelAngleToleranceRadians);
      set => ModelAngleToleranceRadians = RhinoMath.ToRadians(value);
    }

    public DocObjects.Tables.ViewTable Views { get; } = new DocObjects.Tables.ViewTable();
  }
}
