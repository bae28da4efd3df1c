namespace EmbossOptions
{
  using IXVANOR.UI;

  /// <summary>
  /// What the emboss tools ask before they run: whether the host's licence lets them. The host sets
  /// the one in use as EmbossContext.Instance.Manager.
  /// </summary>
  internal abstract class LibraryManager
  {
    internal abstract bool IsLicenseValid();
  }

  /// <summary>
  /// The host plug-in's licence, as the emboss commands ask it. Every answer comes from the host's
  /// licence manager; none is kept here.
  /// </summary>
  internal class HostManager : LibraryManager
  {
    private readonly LicenseManager licensing;

    internal HostManager(LicenseManager licensing)
    {
      this.licensing = licensing;
    }

    /// <summary>True when the host holds a valid licence.</summary>
    internal override bool IsLicenseValid()
    {
      return licensing != null && licensing.IsLicenseValid();
    }

    /// <summary>The emboss panel may be used: the licence is valid.</summary>
    internal bool GetValidToUse()
    {
      return IsLicenseValid();
    }

    /// <summary>A user is signed in and holds a valid licence.</summary>
    internal bool CheckLog()
    {
      return licensing != null && licensing.User.IsSignedIn() && IsLicenseValid();
    }
  }
}
