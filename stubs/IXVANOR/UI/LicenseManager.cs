// Stand-in for the maker's IXVANOR library (not in the first commit): the licence and account
// client. The licence always refuses: no licence is valid, no key or account data is accepted, and
// no user signs in (the account and sign-in services are plain).
using System;
using IXVANOR.Product;

namespace IXVANOR.UI
{
  public enum AccountColor
  {
    AccountDefault
  }

  /// <summary>The signed-in user; here nobody, with an empty e-mail.</summary>
  public class AccountUser
  {
    public string Email { get; } = string.Empty;

    public bool IsSignedIn() => false;
  }

  public class AccountUserInfo
  {
    public string Id { get; } = string.Empty;
  }

  public class LicenseChecker
  {
    public AccountUser User { get; } = new AccountUser();

    public bool IsLicensed() => false;
  }

  public class LicenseManager : LicenseChecker
  {
    public LicenseManager(AccountColor color, IxvanorProduct product)
    {
    }

    /// <summary>Raised when another user signs in; never, here.</summary>
    public event EventHandler UserChanged;

    public AccountUserInfo UserInfo { get; } = new AccountUserInfo();

    /// <summary>Whether the licence was processed in the background; it never is.</summary>
    public bool ProcessedInBack => false;

    public bool IsLicenseValid() => false;

    public bool IsWizardFinished() => false;

    /// <summary>Plain: would open the sign-in wizard.</summary>
    public void StartAccountWizard() { }

    /// <summary>No packages are offered for sale.</summary>
    public bool CanOfferPackages() => false;

    public string GetAccountId() => string.Empty;

    public string GetAccessToken() => string.Empty;

    /// <summary>Account data from a licence key is not accepted.</summary>
    public void SetAccountData(string userId, string account, string licenseCode) { }
  }

  public static class LicenseChecks
  {
    /// <summary>The subdivision tools' licence checks, all answering "not licensed".</summary>
    public static class SubdivisionChecks
    {
      public static bool IsRestricted() => true;

      public static bool IsPreview() => true;

      public static bool IsAssured() => false;

      /// <summary>Plain: the message is not shown on the host's status bar, so false.</summary>
      public static bool UpdateStatusBar(string message) => false;
    }
  }

  public static class SerialNumberParser
  {
    /// <summary>No serial number is read from a licence key.</summary>
    public static string Parse(string licenseKey) => string.Empty;
  }
}
