// Stand-in for RhinoCommon (Rhino's SDK, not served): the base of the command-line getters, with their
// options, read from the typed tokens (grammar in CommandLine.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.UI;

namespace Rhino.Input.Custom
{
  /// <summary>An option of a command-line get, as Option() gives it after GetResult.Option.</summary>
  public class CommandLineOption
  {
    internal CommandLineOption(int index, string englishName, string localName) { Index = index; EnglishName = englishName; LocalName = localName; }
    public int Index { get; }
    public string EnglishName { get; }
    public string LocalName { get; }
    /// <summary>For list options, the index of the chosen value.</summary>
    public int CurrentListOptionIndex { get; internal set; } = -1;

    internal OptionToggle Toggle;
    internal OptionDouble Double;
    internal OptionInteger Integer;
    internal string[] ListValues;
  }

  public class GetBaseClass : IDisposable
  {
    private static readonly Queue<object> s_customMessages = new Queue<object>();
    private readonly List<CommandLineOption> m_options = new List<CommandLineOption>();
    private bool m_acceptNothing, m_acceptCustomMessage;
    private CommandLineOption m_option;
    private object m_customMessage;
    internal double m_number = RhinoMath.UnsetValue;
    internal Point3d m_point = Point3d.Unset;
    internal string m_string;

    private string m_prompt = string.Empty;
    public void SetCommandPrompt(string prompt) { m_prompt = prompt ?? string.Empty; }
    public void AcceptNothing(bool enable) { m_acceptNothing = enable; }
    public void AcceptCustomMessage(bool enable) { m_acceptCustomMessage = enable; }
    /// <summary>
    /// Does nothing in this stub. In Rhino this switch decides whether transparent commands may run
    /// while the get waits for input.
    /// </summary>
    public void EnableTransparentCommands(bool enable) { }

    /// <summary>Posts a message that the next get accepting custom messages returns as GetResult.CustomMessage.</summary>
    public static void PostCustomMessage(object messageData) { s_customMessages.Enqueue(messageData); }
    /// <summary>Drops the messages that no get of the ended command read.</summary>
    internal static void ClearCustomMessages() => s_customMessages.Clear();
    public object CustomMessage() => m_customMessage;

    #region options
    private int Add(string englishName, string localName)
    {
      var option = new CommandLineOption(m_options.Count + 1, englishName ?? string.Empty, localName ?? englishName ?? string.Empty);
      m_options.Add(option);
      return option.Index;
    }
    private CommandLineOption Last => m_options[m_options.Count - 1];

    public int AddOption(string englishOption) => Add(englishOption, null);
    public int AddOption(LocalizeStringPair optionName) => Add(optionName.English, optionName.Local);

    public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) => AddOptionToggle(new LocalizeStringPair(englishName, englishName), ref toggleValue);
    public int AddOptionToggle(LocalizeStringPair optionName, ref OptionToggle toggleValue)
    {
      int index = Add(optionName.English, optionName.Local);
      Last.Toggle = toggleValue;
      return index;
    }
    public int AddOptionDouble(string englishName, ref OptionDouble numberValue) => AddOptionDouble(new LocalizeStringPair(englishName, englishName), ref numberValue);
    /// <summary>
    /// The prompt is dropped in this stub. Rhino shows it on the command line when it asks for the
    /// option's new number.
    /// </summary>
    public int AddOptionDouble(LocalizeStringPair optionName, ref OptionDouble numberValue, string prompt) => AddOptionDouble(optionName, ref numberValue);
    public int AddOptionDouble(LocalizeStringPair optionName, ref OptionDouble numberValue)
    {
      int index = Add(optionName.English, optionName.Local);
      Last.Double = numberValue;
      return index;
    }
    public int AddOptionInteger(string englishName, ref OptionInteger intValue) => AddOptionInteger(new LocalizeStringPair(englishName, englishName), ref intValue);
    public int AddOptionInteger(LocalizeStringPair optionName, ref OptionInteger intValue)
    {
      int index = Add(optionName.English, optionName.Local);
      Last.Integer = intValue;
      return index;
    }
    public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex)
    {
      int index = Add(englishOptionName, null);
      Last.ListValues = listValues.ToArray();
      Last.CurrentListOptionIndex = listCurrentIndex;
      return index;
    }
    public int AddOptionList(LocalizeStringPair optionName, IEnumerable<LocalizeStringPair> listValues, int listCurrentIndex)
    {
      int index = Add(optionName.English, optionName.Local);
      Last.ListValues = listValues.Select(v => v.English).ToArray();
      Last.CurrentListOptionIndex = listCurrentIndex;
      return index;
    }
    public int AddOptionEnumList<T>(string englishOptionName, T defaultValue) where T : struct, IConvertible
    {
      var names = Enum.GetNames(typeof(T));
      return AddOptionList(englishOptionName, names, Array.IndexOf(names, defaultValue.ToString()));
    }
    /// <summary>The enum value chosen in the list option that the last get returned.</summary>
    public T GetSelectedEnumValue<T>() where T : struct, IConvertible =>
      (T)Enum.Parse(typeof(T), Enum.GetNames(typeof(T))[m_option.CurrentListOptionIndex]);

    public void ClearCommandOptions() => m_options.Clear();
    public CommandLineOption Option() => m_option;
    public int OptionIndex() => m_option?.Index ?? -1;
    #endregion

    #region results
    public GetResult Result() { return m_result; }
    private GetResult m_result = GetResult.NoResult;
    public double Number() => m_number;
    public Point3d Point() => m_point;
    internal string StringResult() => m_string;
    /// <summary>Success for an answer, Cancel, Nothing, or Failure when the get gave no result.</summary>
    public Commands.Result CommandResult()
    {
      switch (m_result)
      {
        case GetResult.Cancel: return Commands.Result.Cancel;
        case GetResult.Nothing: return Commands.Result.Nothing;
        case GetResult.NoResult: return Commands.Result.Failure;
        default: return Commands.Result.Success;
      }
    }
    #endregion

    /// <summary>Reads typed tokens until one answers the get.</summary>
    internal GetResult Read()
    {
      m_option = null;
      m_customMessage = null;
      RhinoApp.CommandPrompt = m_prompt;
      return m_result = ReadToken();
    }

    private GetResult ReadToken()
    {
      while (true)
      {
        if (s_customMessages.Count > 0)
        {
          var message = s_customMessages.Dequeue();
          if (m_acceptCustomMessage) { m_customMessage = message; return GetResult.CustomMessage; }
          continue;
        }
        var token = CommandLine.Next();
        if (CommandLine.IsCancel(token)) return GetResult.Cancel;
        if (CommandLine.IsEnter(token)) return Enter();
        if (SelectOption(token)) return GetResult.Option;
        var answer = Answer(token);
        if (answer == GetResult.Miss) continue;
        if (answer != GetResult.NoResult) return answer;
        RhinoApp.WriteLine("Unknown option: " + token);
      }
    }

    /// <summary>The answer of the get to Enter: its default, else Nothing when accepted, else Cancel.</summary>
    internal virtual GetResult Enter() => m_acceptNothing ? GetResult.Nothing : GetResult.Cancel;
    /// <summary>The answer of the get to a token that is no option; NoResult when it does not fit, Miss when it was refused.</summary>
    internal virtual GetResult Answer(string token) => GetResult.NoResult;

    private CommandLineOption FindOption(string name)
    {
      Func<CommandLineOption, string, bool> exact = (o, n) => string.Equals(o.EnglishName, n, StringComparison.OrdinalIgnoreCase) || string.Equals(o.LocalName, n, StringComparison.OrdinalIgnoreCase);
      var found = m_options.FirstOrDefault(o => exact(o, name));
      if (found != null) return found;
      var prefixed = m_options.Where(o => (o.EnglishName.Length > 0 && o.EnglishName.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                                        || (o.LocalName.Length > 0 && o.LocalName.StartsWith(name, StringComparison.OrdinalIgnoreCase))).ToList();
      return prefixed.Count == 1 ? prefixed[0] : null;
    }

    private static int FindValue(string[] values, string name)
    {
      int exact = Array.FindIndex(values, v => string.Equals(v, name, StringComparison.OrdinalIgnoreCase));
      if (exact >= 0) return exact;
      var prefixed = Enumerable.Range(0, values.Length).Where(i => values[i].StartsWith(name, StringComparison.OrdinalIgnoreCase)).ToList();
      return prefixed.Count == 1 ? prefixed[0] : -1;
    }

    /// <summary>Selects the option the token names and sets its value; false when it names none.</summary>
    private bool SelectOption(string token)
    {
      string name = token, value = null;
      int eq = token.IndexOf('=');
      if (eq > 0) { name = token.Substring(0, eq); value = token.Substring(eq + 1).TrimStart('_'); }
      if (CommandLine.TryNumber(name, out _) || name.Length == 0) return false;
      var option = FindOption(name);
      if (option == null) return false;
      string next = value ?? CommandLine.Peek();
      bool fromNext = value == null;
      bool used = false;
      if (option.Toggle != null)
      {
        if (next != null && string.Equals(next, option.Toggle.OnValue, StringComparison.OrdinalIgnoreCase)) { option.Toggle.CurrentValue = true; used = true; }
        else if (next != null && string.Equals(next, option.Toggle.OffValue, StringComparison.OrdinalIgnoreCase)) { option.Toggle.CurrentValue = false; used = true; }
        else if (!fromNext && bool.TryParse(next, out bool b)) { option.Toggle.CurrentValue = b; used = true; }
        else option.Toggle.CurrentValue = !option.Toggle.CurrentValue;
      }
      else if (option.Double != null && CommandLine.TryNumber(next, out double d))
      {
        used = true;
        if (d < option.Double.LowerLimit || d > option.Double.UpperLimit) RhinoApp.WriteLine($"{option.EnglishName}: {next} is out of range.");
        else option.Double.CurrentValue = d;
      }
      else if (option.Integer != null && int.TryParse(next, out int n))
      {
        used = true;
        if (n < option.Integer.LowerLimit || n > option.Integer.UpperLimit) RhinoApp.WriteLine($"{option.EnglishName}: {next} is out of range.");
        else option.Integer.CurrentValue = n;
      }
      else if (option.ListValues != null && next != null)
      {
        int i = FindValue(option.ListValues, next.TrimStart('_'));
        if (i >= 0) { option.CurrentListOptionIndex = i; used = true; }
      }
      if (used && fromNext) CommandLine.Next();
      m_option = option;
      return true;
    }

    /// <summary>
    /// Releases nothing in this stub. In Rhino, Dispose frees the native getter behind the object.
    /// </summary>
    public void Dispose() { }
  }
}
