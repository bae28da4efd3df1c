// Stand-in for RhinoCommon (Rhino's SDK, not served): the model document.
using System;
using System.Collections.Generic;
using Rhino.DocObjects.Tables;

namespace Rhino
{
  public sealed partial class RhinoDoc
  {
    private RhinoDoc() { Objects = new ObjectTable(this); Views = new ViewTable(); }

    /// <summary>The document that commands work on; the host (or a test) creates it with Create.</summary>
    public static RhinoDoc ActiveDoc { get; set; }

    /// <summary>Creates a new document and makes it the active one when none is.</summary>
    public static RhinoDoc Create(string modelTemplateFileName)
    {
      var doc = new RhinoDoc();
      if (ActiveDoc == null) ActiveDoc = doc;
      NewDocument?.Invoke(null, new DocumentEventArgs(doc));
      return doc;
    }

    public ObjectTable Objects { get; }
    public ViewTable Views { get; }

    private readonly Stack<List<Tuple<Action, Action>>> m_undo = new Stack<List<Tuple<Action, Action>>>();
    private List<Tuple<Action, Action>> m_record;
    private uint m_serial;

    /// <summary>Starts a record that groups the changes until EndUndoRecord into one undo step.</summary>
    public uint BeginUndoRecord(string description)
    {
      if (m_record != null) return 0;
      m_record = new List<Tuple<Action, Action>>();
      return ++m_serial;
    }
    public bool EndUndoRecord(uint undoRecordSerialNumber)
    {
      if (m_record == null) return false;
      if (m_record.Count > 0) m_undo.Push(m_record);
      m_record = null;
      return true;
    }
    internal void RecordUndo(Action undo, Action redo)
    {
      if (m_record != null) m_record.Add(Tuple.Create(undo, redo));
      else m_undo.Push(new List<Tuple<Action, Action>> { Tuple.Create(undo, redo) });
    }
    /// <summary>Reverts the last undo record; false when there is none.</summary>
    public bool Undo()
    {
      if (m_record != null || m_undo.Count == 0) return false;
      var record = m_undo.Pop();
      Commands.Command.RaiseUndoRedo(new Commands.UndoRedoEventArgs(true, true));
      for (int i = record.Count - 1; i >= 0; i--) record[i].Item1();
      Commands.Command.RaiseUndoRedo(new Commands.UndoRedoEventArgs(true, false));
      return true;
    }

    public double ModelAbsoluteTolerance { get; set; } = 0.001;
    public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;

  }
}
