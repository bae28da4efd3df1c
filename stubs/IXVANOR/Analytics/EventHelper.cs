// Stand-in for the maker's IXVANOR library (not in the first commit): the analytics client that
// records sessions and commands. Analytics are plain here: nothing is recorded or sent.
using System;

namespace IXVANOR.Analytics
{
  public class EventHelper
  {
    public enum EventTypes
    {
      OpenSession,
      UserChanged,
      CloseSession
    }

    public EventHelper(string sourceName, string userId, string version, string description, string[] eventTypeNames)
    {
    }

    public void RecordEvent(EventTypes eventType, string data = null) { }

    public void RecordImmediateEvent(EventTypes eventType) { }

    public void RecordCommand(CommandRecord record) { }
  }

  /// <summary>One run of a command: its name, start and end times and result.</summary>
  public class CommandRecord
  {
    public string CommandName { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string Result { get; set; }
  }
}
