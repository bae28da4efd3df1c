using System.Configuration;

namespace System
{
  /// <summary>
  /// Fixed names and addresses the emboss tools share: brush files, messages and the knowledge base.
  /// </summary>
  internal static class Definitions
  {
    /// <summary>Name given to a brush made without one.</summary>
    internal const string BrushTemplateName = "Brush";

    /// <summary>Extension of the brush template files.</summary>
    internal const string GH_Extension = ".gh";

    internal const string CurveNotNull = "The brush curve cannot be null.";

    /// <summary>
    /// Address of the knowledge base, from the EmbossManualUrl application setting; without it, a
    /// page on this machine.
    /// </summary>
    internal static string URL_MANUAL => ConfigurationManager.AppSettings["EmbossManualUrl"] ?? "http://localhost/RhinoEmboss/manual/";

    /// <summary>Appended after a topic of the knowledge base.</summary>
    internal const string URL_ENDING = ".html";
  }
}
