// Stand-in for RhinoCommon (Rhino's SDK, not served): plug-ins, loaded the way Rhino loads them
// (construct, CreateCommands, OnLoad), their commands and settings. Licences are always refused.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.UI;

namespace Rhino.PlugIns
{
  public enum LoadReturnCode { Success = 1, ErrorShowDialog = 0, ErrorNoDialog = -1 }
  public enum PlugInLoadTime { Disabled = 0, AtStartup = 1, WhenNeeded = 2, WhenNeededIgnoreDockingBars = 6 }
  public enum LoadPlugInResult { Success, SuccessAlreadyLoaded, ErrorUnknown }

  public abstract class PlugIn
  {
    private static readonly List<PlugIn> s_loaded = new List<PlugIn>();
    private PersistentSettings m_settings;

    protected PlugIn() { }

    private Assembly Assembly => GetType().Assembly;
    /// <summary>The assembly's title, else its name.</summary>
    public string Name => Assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? Assembly.GetName().Name;
    public string Version => Assembly.GetName().Version.ToString();
    /// <summary>The assembly's GuidAttribute.</summary>
    public Guid Id => Guid.TryParse(Assembly.GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>()?.Value, out var id) ? id : Command.TypeId(GetType());
    public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;
    public PersistentSettings Settings => m_settings ?? (m_settings = new PersistentSettings());

    /// <summary>Constructs and registers every public command class of the plug-in's assembly.</summary>
    protected virtual void CreateCommands()
    {
      foreach (var type in Assembly.GetTypes())
      {
        if (!type.IsPublic || type.IsAbstract || type.ContainsGenericParameters || !type.IsSubclassOf(typeof(Command))) continue;
        if (type.GetConstructor(Type.EmptyTypes) == null) continue;
        RegisterCommand((Command)Activator.CreateInstance(type));
      }
    }
    /// <summary>Adds the command to Rhino's registry, in place of one with the same id or name.</summary>
    protected bool RegisterCommand(Command command) => Command.Register(command, this);
    public Command[] GetCommands() => Command.Registered.Where(c => c.PlugIn == this).ToArray();

    protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
    protected virtual void OnShutdown() { }
    protected virtual void OptionsDialogPages(List<OptionsDialogPage> pages) { }

    /// <summary>Asks Rhino's licence manager for a licence: refused.</summary>
    protected bool GetLicense(LicenseCapabilities licenseCapabilities, string textMask, ValidateProductKeyDelegate validateProductKeyDelegate, OnLeaseChangedDelegate leaseChangedDelegate) => false;

    /// <summary>The loaded plug-ins: id and name.</summary>
    public static Dictionary<Guid, string> GetInstalledPlugIns() => s_loaded.ToDictionary(p => p.Id, p => p.Name);
    public static bool PlugInExists(Guid id, out bool loaded, out bool loadProtected)
    {
      loaded = s_loaded.Any(p => p.Id == id);
      loadProtected = false;
      return loaded;
    }
    public static string PathFromId(Guid pluginId) => s_loaded.FirstOrDefault(p => p.Id == pluginId)?.Assembly.Location;

    /// <summary>
    /// Loads the plug-in assembly at the path as Rhino does: constructs its PlugIn class, then
    /// CreateCommands, then OnLoad. A refusal from OnLoad is written to the command line and the
    /// plug-in's commands are removed.
    /// </summary>
    public static LoadPlugInResult LoadPlugIn(string path, out Guid plugInId)
    {
      plugInId = Guid.Empty;
      var folder = Path.GetDirectoryName(Path.GetFullPath(path));
      if (!s_folders.Contains(folder)) s_folders.Add(folder);
      if (s_folders.Count == 1) AppDomain.CurrentDomain.AssemblyResolve += ResolveFromPlugInFolders;
      var assembly = Assembly.LoadFrom(path);
      var type = assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && t.IsSubclassOf(typeof(PlugIn)));
      if (type == null)
      {
        RhinoApp.WriteLine($"{path} holds no plug-in class.");
        return LoadPlugInResult.ErrorUnknown;
      }
      var existing = s_loaded.FirstOrDefault(p => p.GetType() == type);
      if (existing != null) { plugInId = existing.Id; return LoadPlugInResult.SuccessAlreadyLoaded; }

      var plugIn = (PlugIn)Activator.CreateInstance(type);
      plugInId = plugIn.Id;
      s_loaded.Add(plugIn);
      string message = string.Empty;
      var code = LoadReturnCode.ErrorNoDialog;
      try
      {
        plugIn.CreateCommands();
        code = plugIn.OnLoad(ref message);
      }
      catch (Exception ex) { message = ex.ToString(); }
      if (code == LoadReturnCode.Success) return LoadPlugInResult.Success;
      RhinoApp.WriteLine($"Unable to load {plugIn.Name} plug-in: {message}");
      s_loaded.Remove(plugIn);
      Command.Unregister(plugIn);
      return LoadPlugInResult.ErrorUnknown;
    }

    /// <summary>Unloads the loaded plug-ins: OnShutdown of each.</summary>
    public static void ShutdownAll()
    {
      foreach (var plugIn in s_loaded.ToArray()) plugIn.OnShutdown();
      s_loaded.Clear();
    }

    private static readonly List<string> s_folders = new List<string>();
    private static Assembly ResolveFromPlugInFolders(object sender, ResolveEventArgs args)
    {
      var name = new AssemblyName(args.Name).Name;
      var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
      if (loaded != null) return loaded;
      var file = s_folders.Select(f => Path.Combine(f, name + ".dll")).FirstOrDefault(File.Exists);
      return file == null ? null : Assembly.LoadFrom(file);
    }
  }

  // Licences: Rhino's licence manager is not served; GetLicense always refuses.
  [Flags]
  public enum LicenseCapabilities { NoCapabilities = 0, CanBeSpecified = 2 }
  public enum ValidateResult { Success = 1, ErrorShowMessage = 0 }
  public enum LicenseBuildType { Unspecified = 0, Release = 100, Evaluation = 200, Beta = 300 }

  public class LicenseData
  {
    public string ProductLicense { get; set; }
    public string SerialNumber { get; set; }
    public string LicenseTitle { get; set; }
    public LicenseBuildType BuildType { get; set; }
    public int LicenseCount { get; set; } = 1;
    public DateTime? DateToExpire { get; set; }
    public Icon ProductIcon { get; set; }
  }

  public class LicenseLeaseChangedEventArgs : EventArgs
  {
    internal LicenseLeaseChangedEventArgs() { }
  }

  public delegate ValidateResult ValidateProductKeyDelegate(string productKey, out LicenseData licenseData);
  public delegate void OnLeaseChangedDelegate(LicenseLeaseChangedEventArgs args, out Icon icon);
}

namespace Rhino
{
  /// <summary>Settings of a plug-in or command, kept for the session.</summary>
  public class PersistentSettings
  {
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    private T Get<T>(string key, T defaultValue) => m_values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

    /// <summary>The stored string, null when none is stored.</summary>
    public string GetString(string key) => Get<string>(key, null);
    public string GetString(string key, string defaultValue) => Get(key, defaultValue);
    public void SetString(string key, string value) => m_values[key] = value;
    public void SetInteger(string key, int value) => m_values[key] = value;
  }
}
