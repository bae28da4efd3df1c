// Stand-in for the maker's IXVANOR library (not in the first commit): the identity of this machine.
using System;

namespace IXVANOR
{
  public static class MachineIdentity
  {
    /// <summary>The machine's name.</summary>
    public static string GetMachineId() => Environment.MachineName;
  }
}
