// Stand-in for the maker's IXVANOR library (not in the first commit): its licence, download and
// alert dialogs. Dialogs are the host's user interface: they are not shown here, and a dialog run
// through DialogHelper or LicenseProblemControl.ShowDialog ends with no result.
using System;
using System.Drawing;
using System.Windows.Forms;
using IXVANOR.Product;

namespace IXVANOR.UI
{
  public static class DialogHelper
  {
    public static DialogResult ShowDialog(Form dialog) => DialogResult.None;

    public static void ShowAlert(Control alert) { }
  }

  /// <summary>A message that the licence has a problem, with the contact address.</summary>
  public class LicenseProblemControl : UserControl
  {
    public LicenseProblemControl(Image logo, string message, string contactLabel, string contactAddress)
    {
    }

    public DialogResult ShowDialog(IWin32Window owner) => DialogResult.None;
  }

  public class LicenseSelectDialog : Form
  {
    public enum LicenseSelectMode
    {
      SignIn,
      SelectLicense
    }

    public LicenseSelectDialog(LicenseManager licensing, IxvanorProduct product, LicenseSelectMode mode, Image logo)
    {
    }
  }

  /// <summary>Offers the product's packages for sale.</summary>
  public class PackagingDialog : Form
  {
    public PackagingDialog(LicenseManager licensing, Image image)
    {
    }
  }

  /// <summary>Shows the progress of a download.</summary>
  public class Downloading : Form
  {
    public Downloading(Progress<long> progress)
    {
    }
  }

  /// <summary>Announces a new version of the product, with its address.</summary>
  public class AlertCustom : Form
  {
    public AlertCustom(string product, Image logo, string url)
    {
    }
  }
}
