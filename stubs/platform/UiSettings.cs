// Stand-in for the maker's platform library (not in the first commit): the user-interface
// settings of the running platform. WPF panels are hosted only where WPF runs, which Mono does not.
using System;

namespace platform
{
  public class UiSettings
  {
    public static UiSettings Current { get; } = new UiSettings();

    /// <summary>True when the panels are hosted as WPF, false on Mono, where WPF does not run.</summary>
    public bool IsWpf() => Type.GetType("Mono.Runtime") == null;
  }
}
