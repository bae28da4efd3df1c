/*
 * Orders boxed PointF values by one coordinate, X or Y as chosen in the constructor, for
 * non-generic sorts.
 */
namespace RhinoEmboss.Kernel
{
  using System.Diagnostics.CodeAnalysis;
  using System.Drawing;

  /// <summary>Compare two PointF objects and determine which is larger.</summary>
  public class PointSort : System.Collections.IComparer
  {
    private readonly Mode mode;

    public enum Mode
    {
      X = 0,
      Y = 1
    }

    public PointSort(Mode mode)
    {
      this.mode = mode;
    }

    /// <summary>
    /// The unboxing casts throw for anything but PointF. Equal coordinates return 0 whatever the
    /// other axis holds, and any Mode other than X compares by Y.
    /// </summary>
    int System.Collections.IComparer.Compare(object x, object y)
    {
      PointF pointX = (PointF)x;
      PointF pointY = (PointF)y;

      if (this.mode == Mode.X)
      {
        if (pointX.X > pointY.X)
          return (1);
        else if (pointX.X < pointY.X)
          return (-1);
        else
          return (0);
      }

      if (pointX.Y > pointY.Y)
        return (1);
      else if (pointX.Y < pointY.Y)
        return (-1);
      else
        return (0);
    }
  }
}
