// Stand-in for the maker's AccountManager library (not in the first commit): the account and
// licence panel of Rhino's Options dialog. The panel is host user interface: plain, it shows
// nothing and runs none of its callbacks.
using System;
using System.Drawing;
using System.Windows.Forms;
using IXVANOR.UI;

namespace AccountManager.UI
{
  public class LicenseOptionsUC : UserControl
  {
    public LicenseOptionsUC(LicenseManager licensing, Image logo, string title, Action checkLicense, Action reloadLicense, Action other)
    {
    }
  }
}
