// Stand-in for the maker's IXVANOR library (not in the first commit): its registry helper. Rhino
// runs on Windows, where the values live in the registry; here each hive is a JSON file of keys and
// their named values: the current user's under the user's config folder (written), the machine's
// under the common application data folder (read only, as an installer leaves it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IXVANOR
{
  public static class Register
  {
    private static readonly object s_lock = new object();

    private static string CurrentUserFile => Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IXVANOR", "Registry", "CurrentUser.json");

    private static string LocalMachineFile => Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVANOR", "Registry", "LocalMachine.json");

    /// <summary>The value stored under the user's key, or null when the key or value is missing.</summary>
    public static string LoadOnCu(string key, string name) => Load(CurrentUserFile, key, name);

    /// <summary>The value stored under the machine's key, or null when the key or value is missing.</summary>
    public static string LoadOnLm(string key, string name) => Load(LocalMachineFile, key, name);

    /// <summary>True when the user's key exists.</summary>
    public static bool ExistsOnCu(string key)
    {
      lock (s_lock)
        return Read(CurrentUserFile).ContainsKey(key);
    }

    /// <summary>Stores the value under the user's key, creating the key when missing.</summary>
    public static void SaveOnCu(string key, string name, string value)
    {
      lock (s_lock)
      {
        var file = CurrentUserFile;
        var hive = Read(file);
        if (!hive.TryGetValue(key, out var values))
          hive[key] = values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        values[name] = value;
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, Json.Parser.Parse(hive, true));
      }
    }

    private static string Load(string file, string key, string name)
    {
      lock (s_lock)
        return Read(file).TryGetValue(key, out var values) && values.TryGetValue(name, out var value) ? value : null;
    }

    /// <summary>Key and value names compare without case, as in the registry.</summary>
    private static Dictionary<string, Dictionary<string, string>> Read(string file)
    {
      var hive = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
      if (!File.Exists(file))
        return hive;
      var stored = Json.Parser.Parse<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file), Encoding.UTF8, true);
      foreach (var pair in stored)
        hive[pair.Key] = new Dictionary<string, string>(pair.Value, StringComparer.OrdinalIgnoreCase);
      return hive;
    }
  }
}
