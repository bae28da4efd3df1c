// Stand-in for RhinoCommon (Rhino's SDK, not served): the arguments of a custom undo event.
using System;

namespace Rhino.Commands
{
  public class CustomUndoEventArgs : EventArgs
  {
    public CustomUndoEventArgs(bool createdByRedo) { CreatedByRedo = createdByRedo; }
    /// <summary>True when the host runs the event for a redo, false for an undo.</summary>
    public bool CreatedByRedo { get; }
    /// <summary>The document the undo step belongs to.</summary>
    public RhinoDoc Document { get; internal set; }
    /// <summary>The object given to RhinoDoc.AddCustomUndoEvent.</summary>
    public object Tag { get; internal set; }
    public string ActionDescription { get; internal set; }
  }
}
