namespace EmbossOptions
{
  using System.Diagnostics;
  using System.Globalization;

  using Rhino;

  /// <summary>Open the knowledge base.</summary>
  internal class HelpLauncher
  {
    /// <summary>Open the knowledge base.</summary>
    /// <param name="webclip">forward to assistant dialog.</param>
    public static void OpenHelp(string webclip = null)
    {
      // The culture value is read here and not used further down.
      string culture = CultureInfo.GetCultureInfo(Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier).TwoLetterISOLanguageName;
      string url = System.Definitions.URL_MANUAL;
      if (!string.IsNullOrEmpty(webclip))
      {
        // The ending is appended only together with a webclip; with none, the bare manual address
        // is opened.
        url += webclip + System.Definitions.URL_ENDING;
      }

      Process.Start(url);
    }
  }
}
