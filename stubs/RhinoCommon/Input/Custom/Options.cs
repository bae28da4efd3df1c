// Stand-in for RhinoCommon (Rhino's SDK, not served): command line option values.
namespace Rhino.Input.Custom
{
  public class OptionToggle
  {
    public OptionToggle(bool initialValue, string offValue, string onValue) { InitialValue = CurrentValue = initialValue; OffValue = offValue; OnValue = onValue; }
    public bool InitialValue { get; }
    public OptionToggle(bool initialValue, UI.LocalizeStringPair offValue, UI.LocalizeStringPair onValue) : this(initialValue, offValue.English, onValue.English) { }
    public bool CurrentValue { get; set; }
    internal string OffValue { get; }
    internal string OnValue { get; }
  }

  public class OptionDouble
  {
    public OptionDouble(double initialValue) { InitialValue = CurrentValue = initialValue; }
    public double InitialValue { get; }
    public OptionDouble(double initialValue, double lowerLimit, double upperLimit) : this(initialValue) { LowerLimit = lowerLimit; UpperLimit = upperLimit; }
    public OptionDouble(double initialValue, bool setLowerLimit, double limit) : this(initialValue) { if (setLowerLimit) LowerLimit = limit; else UpperLimit = limit; }
    public double CurrentValue { get; set; }
    internal double LowerLimit { get; } = double.MinValue;
    internal double UpperLimit { get; } = double.MaxValue;
  }

  public class OptionInteger
  {
    public OptionInteger(int initialValue) { InitialValue = CurrentValue = initialValue; }
    public int InitialValue { get; }
    public OptionInteger(int initialValue, int lowerLimit, int upperLimit) : this(initialValue) { LowerLimit = lowerLimit; UpperLimit = upperLimit; }
    public OptionInteger(int initialValue, bool setLowerLimit, int limit) : this(initialValue) { if (setLowerLimit) LowerLimit = limit; else UpperLimit = limit; }
    public int CurrentValue { get; set; }
    internal int LowerLimit { get; } = int.MinValue;
    internal int UpperLimit { get; } = int.MaxValue;
  }
}
