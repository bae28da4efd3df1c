namespace EmbossOptions
{
  internal enum OptionKind
  {
    Slot0,

    Slot1,

    Slot2,

    Slot3,

    Slot4,

    Slot5
  }

  /// <summary>
  /// Represents an object that has a height.
  /// </summary>
  internal interface IHeightBased
  {
    /// <summary>
    /// Gets or sets the height.
    /// </summary>
    double Height { get; set; }
  }
}

/// <summary>
/// The values are explicit, so stored or cast integers keep their meaning if members are reordered.
/// </summary>
public enum ProjectCapType
{
  None = 0,
  Thickness = 1,
  Core = 2,
  Mirror = 3
}
