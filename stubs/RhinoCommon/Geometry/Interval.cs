// Stand-in for RhinoCommon (Rhino's SDK, not served): a numeric interval.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Interval : IEquatable<Interval>, IComparable<Interval>
  {
    public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
    public Interval(Interval other) : this(other.T0, other.T1) { }
    public double T0 { get; set; }
    public double T1 { get; set; }
    public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public double Min => Math.Min(T0, T1);
    public double Max => Math.Max(T0, T1);
    public double Mid => 0.5 * (T0 + T1);
    public double Length => T1 - T0;
    public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);
    public bool IsDecreasing => T0 > T1;
    public double this[int index]
    {
      get { return index == 0 ? T0 : index == 1 ? T1 : throw new IndexOutOfRangeException(); }
      set { if (index == 0) T0 = value; else if (index == 1) T1 = value; else throw new IndexOutOfRangeException(); }
    }
    public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);
    public double NormalizedParameterAt(double intervalParameter) => T1 != T0 ? (intervalParameter - T0) / (T1 - T0) : (intervalParameter == T0 ? 0.0 : RhinoMath.UnsetValue);
    public void MakeIncreasing() { if (T0 > T1) Swap(); }
    public void Swap() { double t = T0; T0 = T1; T1 = t; }
    public void Reverse() { double t = T0; T0 = -T1; T1 = -t; }
    public static Interval operator +(Interval interval, double number) => new Interval(interval.T0 + number, interval.T1 + number);
    public static Interval operator -(Interval interval, double number) => new Interval(interval.T0 - number, interval.T1 - number);
    public static Interval operator *(Interval interval, double number) => new Interval(interval.T0 * number, interval.T1 * number);
    public static bool operator ==(Interval a, Interval b) => a.T0 == b.T0 && a.T1 == b.T1;
    public static bool operator !=(Interval a, Interval b) => !(a == b);
    public int CompareTo(Interval other) => T0 < other.T0 ? -1 : T0 > other.T0 ? 1 : T1.CompareTo(other.T1);
    public bool Equals(Interval other) => this == other;
    public override bool Equals(object obj) => obj is Interval i && this == i;
    public override int GetHashCode() => T0.GetHashCode() ^ (T1.GetHashCode() * 397);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", T0, T1);
  }
}
