// Stand-in for RhinoCommon (Rhino's SDK, not served): display modes. The host's built-in modes are
// listed (wireframe, shaded, rendered, ghosted); modes from files are not imported here.
using System;
using System.Linq;

namespace Rhino.Display
{
  public class DisplayModeDescription
  {
    private DisplayModeDescription(string name, bool shaded)
    {
      // Ids are new each run here, but Rhino's built-in modes keep fixed ids, so an id saved in
      // Rhino matches none of these.
      DisplayAttributes = new DisplayPipelineAttributes { Id = Guid.NewGuid(), EnglishName = name, ShadingEnabled = shaded };
    }

    internal static readonly DisplayModeDescription Wireframe = new DisplayModeDescription("Wireframe", false);
    private static readonly DisplayModeDescription[] s_modes =
      { Wireframe, new DisplayModeDescription("Shaded", true), new DisplayModeDescription("Rendered", true), new DisplayModeDescription("Ghosted", true) };

    public static Guid GhostedId => s_modes[3].Id;

    public Guid Id => DisplayAttributes.Id;
    public DisplayPipelineAttributes DisplayAttributes { get; }
    public bool SupportsShading => DisplayAttributes.ShadingEnabled;

    public static DisplayModeDescription[] GetDisplayModes() => s_modes.ToArray();
    public static DisplayModeDescription GetDisplayMode(Guid id) => s_modes.FirstOrDefault(m => m.Id == id);
    public static DisplayModeDescription FindByName(string englishName) => s_modes.FirstOrDefault(m => string.Equals(m.DisplayAttributes.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));
    /// <summary>Display mode files are not read here: nothing is imported.</summary>
    public static Guid ImportFromFile(string filename) => Guid.Empty;
  }

  public class DisplayPipelineAttributes
  {
    public Guid Id { get; internal set; }
    public string EnglishName { get; internal set; }
    public bool ShadingEnabled { get; set; }
    public bool ShowCurves { get; set; } = true;
    public bool XrayAllObjects { get; set; }
    public MeshDisplayAttributes MeshSpecificAttributes { get; } = new MeshDisplayAttributes();

    public class MeshDisplayAttributes
    {
      public bool ShowMeshWires { get; set; } = true;
    }
  }
}
