using System;

namespace Clay4Rhino.App
{
  /// <summary>
  /// Equivalent of a cap mode to the different provided enums.
  /// Those extensions act like the Rhino.Enum types in the python version.
  /// </summary>
  public static class CapModeConverter
  {
    /// <summary>
    /// Convert this cap mode in int according to the usage inside th exe. 
    /// The Ngon cap is at 0, the polygonal at 1 and no cap at -1.
    /// </summary>
    public static int GetIntegerValue(this CapMode cap)
    {
      // The integer encoding is -1 for no cap, 0 for Ngon and 1 for polygonal.
      switch (cap)
      {
        case CapMode.None:
          return -1;
        case CapMode.Ngon:
          return 0;
        case CapMode.Polygonal:
          return 1;
        default:
          throw new ArgumentOutOfRangeException("cap", cap, null);
      }
    }

    /// <summary>
    /// Convert an int to the appropriate cap mode. The Ngon cap is at 0, the polygonal 
    /// at 1 and no cap at -1. An exception is thrown when the int is less than -1.
    /// </summary>
    public static CapMode GetCapModeValue(this int intCap)
    {
      // Every value above 0 maps to Polygonal, so 1 and 5 both give Polygonal. Only values below
      // -1 throw. Polygonal round-trips through 1.
      switch (intCap)
      {
        case -1:
          return CapMode.None;
        case 0:
          return CapMode.Ngon;
        default:
          if (intCap < -1)
          {
            throw new ArgumentOutOfRangeException("intCap", intCap, null);
          }

          return CapMode.Polygonal;
      }
    }
  }
}
