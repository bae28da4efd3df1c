// Stand-in for RhinoCommon (Rhino's SDK, not served): numeric constants and helpers.
using System;

namespace Rhino
{
  public static class RhinoMath
  {
    public const double UnsetValue = -1.23432101234321E+308;
    public const float UnsetSingle = -1.234321E+38f;
    public const double ZeroTolerance = 2.3283064365386963E-10;
    public const double SqrtEpsilon = 1.490116119385000000e-8;
    public const double DefaultAngleTolerance = Math.PI / 180.0;
    public const double Epsilon = 2.2204460492503131e-16;

    public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
    public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    public static bool IsValidSingle(float x) => x != UnsetSingle && !float.IsNaN(x) && !float.IsInfinity(x);
    public static double Clamp(double value, double bound1, double bound2)
    {
      double min = Math.Min(bound1, bound2), max = Math.Max(bound1, bound2);
      return value < min ? min : value > max ? max : value;
    }
    public static int Clamp(int value, int bound1, int bound2)
    {
      int min = Math.Min(bound1, bound2), max = Math.Max(bound1, bound2);
      return value < min ? min : value > max ? max : value;
    }
    public static bool EpsilonEquals(double x, double y, double epsilon) => Math.Abs(x - y) <= epsilon;
    public static bool EpsilonEquals(float x, float y, float epsilon) => Math.Abs(x - y) <= epsilon;
  }
}
