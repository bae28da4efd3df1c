namespace RhinoEmboss.Kernel.OpenGL
{
  using System.Collections.Generic;

  /// <summary>
  /// A material of the relief preview: the classic OpenGL material table's diffuse and specular
  /// colours, each component from 0 to 1.
  /// </summary>
  public class OpenGLMaterial
  {
    /// <summary>The materials, in the order the settings dialog lists them.</summary>
    public enum MaterialName
    {
      /// <summary>
      /// Settings stores the chosen material as this enum's integer value, so inserting or
      /// reordering names changes which material a stored value loads as.
      /// </summary>
      Brass, Bronze, Chrome, Copper, Emerald, Gold, Jade, Obsidian, Pearl,
      Plastic_Black, Plastic_Cyan, Plastic_Green, Plastic_Red, Plastic_White, Plastic_Yellow,
      Rubber_Black, Rubber_Cyan, Rubber_Green, Rubber_Red, Rubber_White, Rubber_Yellow,
      Ruby, Silver, Turquoise
    }

    /// <summary>
    /// Every name needs an entry, because the constructor's lookup throws KeyNotFoundException for
    /// a missing one. Each array needs six values, indices 0 to 2 diffuse and 3 to 5 specular. A
    /// shorter array throws IndexOutOfRangeException.
    /// </summary>
    private static readonly Dictionary<MaterialName, float[]> Table = new Dictionary<MaterialName, float[]>
    {
      // diffuse R, G, B, specular R, G, B
      { MaterialName.Brass, new[] { 0.780392f, 0.568627f, 0.113725f, 0.992157f, 0.941176f, 0.807843f } },
      { MaterialName.Bronze, new[] { 0.714f, 0.4284f, 0.18144f, 0.393548f, 0.271906f, 0.166721f } },
      { MaterialName.Chrome, new[] { 0.4f, 0.4f, 0.4f, 0.774597f, 0.774597f, 0.774597f } },
      { MaterialName.Copper, new[] { 0.7038f, 0.27048f, 0.0828f, 0.256777f, 0.137622f, 0.086014f } },
      { MaterialName.Emerald, new[] { 0.07568f, 0.61424f, 0.07568f, 0.633f, 0.727811f, 0.633f } },
      { MaterialName.Gold, new[] { 0.75164f, 0.60648f, 0.22648f, 0.628281f, 0.555802f, 0.366065f } },
      { MaterialName.Jade, new[] { 0.54f, 0.89f, 0.63f, 0.316228f, 0.316228f, 0.316228f } },
      { MaterialName.Obsidian, new[] { 0.18275f, 0.17f, 0.22525f, 0.332741f, 0.328634f, 0.346435f } },
      { MaterialName.Pearl, new[] { 1f, 0.829f, 0.829f, 0.296648f, 0.296648f, 0.296648f } },
      { MaterialName.Plastic_Black, new[] { 0.01f, 0.01f, 0.01f, 0.5f, 0.5f, 0.5f } },
      { MaterialName.Plastic_Cyan, new[] { 0f, 0.509804f, 0.509804f, 0.501961f, 0.501961f, 0.501961f } },
      { MaterialName.Plastic_Green, new[] { 0.1f, 0.35f, 0.1f, 0.45f, 0.55f, 0.45f } },
      { MaterialName.Plastic_Red, new[] { 0.5f, 0f, 0f, 0.7f, 0.6f, 0.6f } },
      { MaterialName.Plastic_White, new[] { 0.55f, 0.55f, 0.55f, 0.7f, 0.7f, 0.7f } },
      { MaterialName.Plastic_Yellow, new[] { 0.5f, 0.5f, 0f, 0.6f, 0.6f, 0.5f } },
      { MaterialName.Rubber_Black, new[] { 0.01f, 0.01f, 0.01f, 0.4f, 0.4f, 0.4f } },
      { MaterialName.Rubber_Cyan, new[] { 0.4f, 0.5f, 0.5f, 0.04f, 0.7f, 0.7f } },
      { MaterialName.Rubber_Green, new[] { 0.4f, 0.5f, 0.4f, 0.04f, 0.7f, 0.04f } },
      { MaterialName.Rubber_Red, new[] { 0.5f, 0.4f, 0.4f, 0.7f, 0.04f, 0.04f } },
      { MaterialName.Rubber_White, new[] { 0.5f, 0.5f, 0.5f, 0.7f, 0.7f, 0.7f } },
      { MaterialName.Rubber_Yellow, new[] { 0.5f, 0.5f, 0.4f, 0.7f, 0.7f, 0.04f } },
      { MaterialName.Ruby, new[] { 0.61424f, 0.04136f, 0.04136f, 0.727811f, 0.626959f, 0.626959f } },
      { MaterialName.Silver, new[] { 0.50754f, 0.50754f, 0.50754f, 0.508273f, 0.508273f, 0.508273f } },
      { MaterialName.Turquoise, new[] { 0.396f, 0.74151f, 0.69102f, 0.297254f, 0.30829f, 0.306678f } },
    };

    /// <summary>Gold, the default material.</summary>
    public OpenGLMaterial() : this(MaterialName.Gold)
    {
    }

    /// <summary>
    /// Instances come only from the default constructor (Gold) or GetOpenGLMaterial. The six values
    /// are copied out into properties, so the table's arrays are never handed to callers.
    /// </summary>
    private OpenGLMaterial(MaterialName name)
    {
      Name = name;
      float[] values = Table[name];
      DiffuseR = values[0];
      DiffuseG = values[1];
      DiffuseB = values[2];
      SpecularR = values[3];
      SpecularG = values[4];
      SpecularB = values[5];
    }

    /// <summary>
    /// The private setters are only used by the constructor, so a material's values are fixed once
    /// it is built.
    /// </summary>
    public MaterialName Name { get; private set; }
    public float DiffuseR { get; private set; }
    public float DiffuseG { get; private set; }
    public float DiffuseB { get; private set; }
    public float SpecularR { get; private set; }
    public float SpecularG { get; private set; }
    public float SpecularB { get; private set; }

    public static OpenGLMaterial GetOpenGLMaterial(MaterialName name)
    {
      // Each call builds a new instance. Two calls with the same name give equal values but
      // distinct objects.
      return new OpenGLMaterial(name);
    }
  }
}
