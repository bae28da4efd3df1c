// Stand-in for RhinoCommon (Rhino's SDK, not served): the arguments of a custom undo event.
using System;

namespace Rhino.Commands
{
  public class CustomUndoEventArgs : EventArgs
  {
    public CustomUndoEventArgs(bool createdByRedo) { CreatedByRedo = createdByRedo; }
    /// <summary>True when the host runs the event for a redo, false for an undo.</summary>
    public bool CreatedByRedo { get; }
  }
}
