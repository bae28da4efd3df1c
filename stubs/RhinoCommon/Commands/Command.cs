// Stand-in for RhinoCommon (Rhino's SDK, not served): commands, their registry and the command events.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.PlugIns;

namespace Rhino.Commands
{
  public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3 }

  public enum RunMode { Interactive = 0, Scripted = 1 }

  [Flags]
  public enum Style { Hidden = 1, ScriptRunner = 2, Transparent = 4, DoNotRepeat = 8, NotUndoable = 16 }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CommandStyleAttribute : Attribute
  {
    public CommandStyleAttribute(Style styles) { Styles = styles; }
    public Style Styles { get; }
  }

  public abstract class Command
  {
    private static readonly List<Command> s_registry = new List<Command>();
    private static readonly List<Command> s_running = new List<Command>();

    protected Command() { }

    /// <summary>The command's id: the class's GuidAttribute.</summary>
    public virtual Guid Id => TypeId(GetType());
    /// <summary>The type's GUID: Mono gives none to a type without a Guid attribute, where .NET derives one from its name.</summary>
    internal static Guid TypeId(Type type) =>
      type.GUID != Guid.Empty ? type.GUID : new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(type.AssemblyQualifiedName)));
    public abstract string EnglishName { get; }
    public virtual string LocalName => EnglishName;
    public PlugIn PlugIn { get; internal set; }

    protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    protected virtual void OnHelp() { }
    protected virtual bool ReplayHistory(DocObjects.ReplayHistoryData replayData) => false;

    public static event EventHandler<CommandEventArgs> BeginCommand;
    public static event EventHandler<CommandEventArgs> EndCommand;
    public static event EventHandler<UndoRedoEventArgs> UndoRedo;

    /// <summary>True while a command runs.</summary>
    public static bool InCommand() => s_running.Count > 0;
    /// <summary>The command that ran last, and how it ended.</summary>
    public static Guid LastCommandId { get; private set; }
    public static Result LastCommandResult { get; private set; }
    /// <summary>The ids of the running commands, the outermost first.</summary>
    public static Guid[] GetCommandStack() => s_running.Select(c => c.Id).ToArray();

    /// <summary>Adds the command to the registry, in place of a command with the same id or name.</summary>
    internal static bool Register(Command command, PlugIn plugIn)
    {
      if (command == null) return false;
      command.PlugIn = plugIn;
      s_registry.RemoveAll(c => c.Id == command.Id || string.Equals(c.EnglishName, command.EnglishName, StringComparison.OrdinalIgnoreCase));
      s_registry.Add(command);
      return true;
    }
    internal static IEnumerable<Command> Registered => s_registry;
    internal static void Unregister(PlugIn plugIn) => s_registry.RemoveAll(c => c.PlugIn == plugIn);

    /// <summary>The registered command whose English or local name is the given one (case-insensitive).</summary>
    internal static Command Find(string name) =>
      s_registry.FirstOrDefault(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase))
      ?? s_registry.FirstOrDefault(c => string.Equals(c.LocalName, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Runs the command as Rhino does: BeginCommand, RunCommand, EndCommand, with the command on the stack.
    /// An exception from the command is written to the command line and the command fails.</summary>
    internal Result Execute(RhinoDoc doc, RunMode mode)
    {
      s_running.Add(this);
      var result = Result.Failure;
      try
      {
        BeginCommand?.Invoke(this, new CommandEventArgs(this, Result.Nothing));
        result = RunCommand(doc, mode);
      }
      catch (Exception ex)
      {
        // Rhino reports an exception thrown by a command and the command fails.
        RhinoApp.WriteLine($"{EnglishName}: {ex}");
      }
      finally
      {
        EndCommand?.Invoke(this, new CommandEventArgs(this, result));
        s_running.Remove(this);
        LastCommandId = Id;
        LastCommandResult = result;
        if (s_running.Count == 0) Input.Custom.GetBaseClass.ClearCustomMessages();
      }
      return result;
    }

    internal static void RaiseUndoRedo(UndoRedoEventArgs e) => UndoRedo?.Invoke(null, e);
  }

  public class CommandEventArgs : EventArgs
  {
    private readonly Command m_command;
    internal CommandEventArgs(Command command, Result result) { m_command = command; CommandResult = result; }
    public Guid CommandId => m_command.Id;
    public string CommandEnglishName => m_command.EnglishName;
    public string CommandPluginName => m_command.PlugIn?.Name ?? string.Empty;
    public Result CommandResult { get; }
  }

  public class UndoRedoEventArgs : EventArgs
  {
    internal UndoRedoEventArgs(bool isUndo, bool isBegin) { m_undo = isUndo; m_begin = isBegin; }
    private readonly bool m_undo, m_begin;
    public bool IsBeginUndo => m_undo && m_begin;
    public bool IsEndUndo => m_undo && !m_begin;
    public bool IsBeginRedo => !m_undo && m_begin;
    public bool IsEndRedo => !m_undo && !m_begin;
  }
}
