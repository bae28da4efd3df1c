using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.DocObjects;
using Rhino.Display;
using System.Drawing.Drawing2D;
using Kitware.VTK;

namespace RhinoEmboss.Kernel.Interfaces
{
  /// <summary>
  /// enumeration for determininarion of an object side
  /// </summary>
  public enum Side
  {
    /// <summary>
    /// The only two sides an object can be on.
    /// </summary>
    Up,Down
  }

  /// <summary>
  /// Interface thaht specifies setters and getters methods for a geometry based object
  /// </summary>
  public interface IGeometricBased
  {
    #region Properties
    /// <summary>
    /// Which of the two sides this object is on.
    /// </summary>
    Side Side { get; set; }
    #endregion

    #region Methods
    /// <summary>
    /// Gets a list of breps
    /// </summary>
    /// <returns></returns>
    List<Rhino.Geometry.Brep> GetGeometry();
    /// <summary>
    /// Gets a list of meshes
    /// </summary>
    /// <returns></returns>
    List<Mesh> GetGeometryMesh();
    /// <summary>
    /// returns a list of polyline curves for this object
    /// </summary>
    /// <returns></returns>
    List<List<PolylineCurve>> GetOutLineCurves();
    /// <summary>
    /// Gets or sets the min current z.
    /// </summary>
    /// <value>The min current z.</value>
    double MinCurrentZ { get; set; }
    /// <summary>
    /// Gets or sets the max current z.
    /// </summary>
    /// <value>The max current z.</value>
    double MaxCurrentZ { get; set; }
    /// <summary>
    /// Update this geometry
    /// </summary>
    void UpdateGeometry();
    #endregion
  }
}
