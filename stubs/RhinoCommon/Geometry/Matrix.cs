// Stand-in for RhinoCommon (Rhino's SDK, not served): dense matrices, held and inverted by the
// served Rhino3dm package.
extern alias R3;
using R3G = R3::Rhino.Geometry;

namespace Rhino.Geometry
{
  public class Matrix
  {
    private readonly R3G.Matrix m_native;
    private Matrix(R3G.Matrix native) { m_native = native; }
    public Matrix(int rowCount, int columnCount) : this(new R3G.Matrix(rowCount, columnCount)) { }

    public double this[int row, int column]
    {
      get => m_native[row, column];
      set => m_native[row, column] = value;
    }

    public Matrix Duplicate() => new Matrix(m_native.Duplicate());
    public bool Invert(double zeroTolerance) => m_native.Invert(zeroTolerance);
    public bool Transpose() => m_native.Transpose();
  }
}
