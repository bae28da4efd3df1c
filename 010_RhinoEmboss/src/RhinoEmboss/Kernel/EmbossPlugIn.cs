namespace RhinoEmboss.Kernel
{
  /// <summary>
  /// The emboss tool as part of its host plug-in: the texts it writes on its own behalf.
  /// </summary>
  internal static class EmbossPlugIn
  {
    internal static class Localization
    {
      /// <summary>
      /// Format of one line of the emboss log: {0} the time, {1} the plug-in version, {2} the message.
      /// </summary>
      internal static string HeaderLogText()
      {
        return "{0:yyyy-MM-dd HH:mm:ss} RhinoEmboss {1}: {2}";
      }
    }
  }
}
