// Stand-in for RhinoCommon (Rhino's SDK, not served): command line option values.
namespace Rhino.Input.Custom
{
  public class OptionToggle
  {
    public OptionToggle(bool initialValue, string offValue, string onValue) { CurrentValue = initialValue; OffValue = offValue; OnValue = onValue; }
    public bool CurrentValue { get; set; }
    internal string OffValue { get; }
    internal string OnValue { get; }
  }

  public class OptionDouble
  {
    public OptionDouble(double initialValue) { CurrentValue = initialValue; }
    public OptionDouble(double initialValue, double lowerLimit, double upperLimit) : this(initialValue) { LowerLimit = lowerLimit; UpperLimit = upperLimit; }
    public OptionDouble(double initialValue, bool setLowerLimit, double limit) : this(initialValue) { if (setLowerLimit) LowerLimit = limit; else UpperLimit = limit; }
    public double CurrentValue { get; set; }
    internal double LowerLimit { get; } = double.MinValue;
    internal double UpperLimit { get; } = double.MaxValue;
  }

  public class OptionInteger
  {
    public OptionInteger(int initialValue) { CurrentValue = initialValue; }
    public OptionInteger(int initialValue, int lowerLimit, int upperLimit) : this(initialValue) { LowerLimit = lowerLimit; UpperLimit = upperLimit; }
    public OptionInteger(int initialValue, bool setLowerLimit, int limit) : this(initialValue) { if (setLowerLimit) LowerLimit = limit; else UpperLimit = limit; }
    public int CurrentValue { get; set; }
    internal int LowerLimit { get; } = int.MinValue;
    internal int UpperLimit { get; } = int.MaxValue;
  }
}
