// Stand-in for the maker's IXVANORRhino library (its Rhino side, not in the first commit): the
// licence page of Rhino's Options dialog, showing the account and licence panel.
using AccountManager.UI;
using Rhino.UI;

namespace IXVANOR.UI
{
  public class LicenseOptionsPage : OptionsDialogPage
  {
    private readonly LicenseOptionsUC _control;

    public LicenseOptionsPage(string title, LicenseOptionsUC control, bool option) : base(title)
    {
      _control = control;
    }

    public override object PageControl => _control;
  }
}
