namespace RhinoEmboss.Kernel
{
  using System;
  using System.Globalization;
  using IXVANOR;
  using RhinoEmboss.Kernel.OpenGL;

  /// <summary>
  /// The user's emboss settings: the last project values and the display options. LoadValues reads
  /// them from the user's registry key; each change is written back there at once.
  /// </summary>
  internal static class Settings
  {
    private const string RegFolder = @"SOFTWARE\RhinoEmboss\Settings";

    private static bool visualAssistant = true;
    private static bool showBoundingBox = true;
    private static ProjectCapType lastCapType = ProjectCapType.None;
    private static OpenGLMaterial.MaterialName lastMaterialName = OpenGLMaterial.MaterialName.Gold;
    private static bool lastDeleteBase;
    private static int lastFactorResolution = 10;
    private static double lastX = 100.0;
    private static double lastY = 100.0;
    private static double lastMeshThickness = 1.0;
    private static double lastZDistance = 1.0;

    /// <summary>Flashes the buttons the next step needs.</summary>
    internal static bool VisualAssistant { get => visualAssistant; set { visualAssistant = value; Save(nameof(VisualAssistant), value); } }

    internal static bool ShowBoundingBox { get => showBoundingBox; set { showBoundingBox = value; Save(nameof(ShowBoundingBox), value); } }

    /// <summary>
    /// Stored as the enum's integer, so the stored number depends on the order of ProjectCapType's
    /// members.
    /// </summary>
    internal static ProjectCapType LastCapType { get => lastCapType; set { lastCapType = value; Save(nameof(LastCapType), (int)value); } }

    /// <summary>
    /// Stored as the enum's integer, which OpenGLMaterial's enum order determines.
    /// </summary>
    internal static OpenGLMaterial.MaterialName LastMaterialName { get => lastMaterialName; set { lastMaterialName = value; Save(nameof(LastMaterialName), (int)value); } }

    internal static bool LastDeleteBase { get => lastDeleteBase; set { lastDeleteBase = value; Save(nameof(LastDeleteBase), value); } }

    /// <summary>Bitmap points per unit of the project size.</summary>
    internal static int LastFactorResolution { get => lastFactorResolution; set { lastFactorResolution = value; Save(nameof(LastFactorResolution), value); } }

    internal static double LastX { get => lastX; set { lastX = value; Save(nameof(LastX), value); } }

    internal static double LastY { get => lastY; set { lastY = value; Save(nameof(LastY), value); } }

    /// <summary>Thickness of a Thickness cap.</summary>
    internal static double LastMeshThickness { get => lastMeshThickness; set { lastMeshThickness = value; Save(nameof(LastMeshThickness), value); } }

    /// <summary>Distance of the other caps below the relief.</summary>
    internal static double LastZDistance { get => lastZDistance; set { lastZDistance = value; Save(nameof(LastZDistance), value); } }

    /// <summary>Reads every stored value; a missing or unreadable one keeps its default.</summary>
    internal static void LoadValues()
    {
      // Fields are assigned directly, not through the properties, so loading never writes the
      // values straight back to the registry.
      visualAssistant = Load(nameof(VisualAssistant), visualAssistant);
      showBoundingBox = Load(nameof(ShowBoundingBox), showBoundingBox);
      lastCapType = (ProjectCapType)Load(nameof(LastCapType), (int)lastCapType);
      lastMaterialName = (OpenGLMaterial.MaterialName)Load(nameof(LastMaterialName), (int)lastMaterialName);
      lastDeleteBase = Load(nameof(LastDeleteBase), lastDeleteBase);
      lastFactorResolution = Load(nameof(LastFactorResolution), lastFactorResolution);
      lastX = Load(nameof(LastX), lastX);
      lastY = Load(nameof(LastY), lastY);
      lastMeshThickness = Load(nameof(LastMeshThickness), lastMeshThickness);
      lastZDistance = Load(nameof(LastZDistance), lastZDistance);
    }

    /// <summary>
    /// Text is parsed with the invariant culture, so "1.5" reads the same under every locale. A
    /// bool is read from the "True" or "False" that Save writes. Only a FormatException falls back
    /// to the default; an OverflowException, such as an integer beyond the int range, leaves
    /// LoadValues.
    /// </summary>
    private static T Load<T>(string name, T fallback) where T : IConvertible
    {
      string text = Register.LoadOnCu(RegFolder, name);
      if (string.IsNullOrEmpty(text))
        return fallback;
      try
      {
        return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
      }
      catch (FormatException)
      {
        return fallback;
      }
    }

    private static void Save(string name, IConvertible value)
    {
      // Written with the invariant culture, so a double is stored as "1.5" and not "1,5", matching
      // the invariant parse in Load.
      Register.SaveOnCu(RegFolder, name, value.ToString(CultureInfo.InvariantCulture));
    }
  }
}
