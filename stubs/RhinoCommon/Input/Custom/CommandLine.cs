// Stand-in for RhinoCommon (Rhino's SDK, not served): the scripted command line behind RhinoApp.RunScript
// and the Get* classes.
//
// Grammar of a typed line (RhinoApp.RunScript):
//   line    := { command { token } }
//   token   := words split at blanks; "double quoted text" is one token. Leading '_', '!', '\'' are
//              dropped (English name, cancel, transparent).
//   command := a registered command's English or local name (case-insensitive); "-Name" runs it with
//              RunMode.Scripted, "Name" with RunMode.Interactive. Enter or Escape between commands is
//              skipped.
// While a command runs, each Get() reads the next tokens in order:
//   Escape | Cancel | Esc     -> GetResult.Cancel
//   Enter | (no token left)   -> the default (GetNumber with a default, GetObject with objects already
//                                picked), else GetResult.Nothing when the get accepts nothing, else
//                                GetResult.Cancel
//   Option[=value]            -> an option of the get whose English or local name matches (exactly,
//                                else by a unique prefix; case-insensitive): GetResult.Option. A
//                                toggle takes its on/off word as value (else flips), a number or
//                                integer option takes a number, a list option one of its values
//                                (by name or unique prefix); without '=' the value is the next token
//                                when it fits.
//   number                    -> GetNumber: GetResult.Number
//   x,y[,z]                   -> GetPoint: GetResult.Point
//   object id (Guid)          -> GetObject: the object when it passes the get's filter; GetMultiple
//                                reads the ids that follow, up to its maximum. The document's
//                                selection answers GetObject first (pre-selection).
//   anything else             -> GetString: the string; other gets write "Unknown option" and read on.
// A custom message posted with GetBaseClass.PostCustomMessage answers the next Get() that accepts them;
// the messages left when the outermost command ends are dropped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Rhino.Commands;

namespace Rhino.Input.Custom
{
  internal static class CommandLine
  {
    private static readonly Stack<Queue<string>> s_scripts = new Stack<Queue<string>>();

    /// <summary>The next token of the running script, removed; null when none is left.</summary>
    internal static string Next() => Peek() == null ? null : s_scripts.Peek().Dequeue();
    internal static string Peek() => s_scripts.Count == 0 || s_scripts.Peek().Count == 0 ? null : s_scripts.Peek().Peek();

    internal static bool IsEnter(string token) => token == null || token.Length == 0 || token.Equals("Enter", StringComparison.OrdinalIgnoreCase);
    internal static bool IsCancel(string token) =>
      token != null && (token.Equals("Escape", StringComparison.OrdinalIgnoreCase) || token.Equals("Esc", StringComparison.OrdinalIgnoreCase) || token.Equals("Cancel", StringComparison.OrdinalIgnoreCase));

    internal static bool TryNumber(string token, out double value) =>
      double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    internal static bool TryPoint(string token, out Geometry.Point3d point)
    {
      point = Geometry.Point3d.Unset;
      var parts = token?.Split(',');
      if (parts == null || parts.Length < 2 || parts.Length > 3) return false;
      var v = new double[3];
      for (int i = 0; i < parts.Length; i++) if (!TryNumber(parts[i], out v[i])) return false;
      point = new Geometry.Point3d(v[0], v[1], v[2]);
      return true;
    }

    /// <summary>Splits a line into tokens, dropping the '_', '!' and '\'' prefixes of words.</summary>
    internal static List<string> Tokenize(string script)
    {
      var tokens = new List<string>();
      var current = new StringBuilder();
      bool quoted = false, any = false;
      foreach (char c in script ?? string.Empty)
      {
        if (c == '"') { quoted = !quoted; any = true; continue; }
        if (!quoted && char.IsWhiteSpace(c))
        {
          if (any) tokens.Add(current.ToString());
          current.Clear(); any = false;
          continue;
        }
        current.Append(c); any = true;
      }
      if (any) tokens.Add(current.ToString());
      return tokens.Select(t => t.TrimStart('_', '!', '\'')).ToList();
    }

    /// <summary>Runs the commands of the line one after the other; false when a name is no command.</summary>
    internal static bool Run(string script, bool echo)
    {
      if (echo) RhinoApp.WriteLine("Command: " + script);
      s_scripts.Push(new Queue<string>(Tokenize(script)));
      bool ok = true;
      try
      {
        string token;
        while ((token = Next()) != null)
        {
          if (IsEnter(token) || IsCancel(token)) continue;
          var mode = RunMode.Interactive;
          if (token.Length > 1 && token[0] == '-') { mode = RunMode.Scripted; token = token.TrimStart('-', '_'); }
          var command = Command.Find(token);
          if (command == null)
          {
            RhinoApp.WriteLine("Unknown command: " + token);
            ok = false;
            continue;
          }
          command.Execute(RhinoDoc.ActiveDoc, mode);
        }
      }
      finally { s_scripts.Pop(); }
      return ok;
    }
  }
}
