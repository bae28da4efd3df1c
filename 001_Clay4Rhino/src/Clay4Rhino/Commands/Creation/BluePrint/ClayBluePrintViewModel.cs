/*
 * View model for picking up to four blueprint reference images (top, front, side, back) and
 * storing them on a shared BluePrintParameters object. The view calls BrowseAndSetPath or
 * ClearPath with an index. SetAppropriateProperty maps that index to one of the four path
 * properties, and each property setter writes the path, loads a Bitmap when the file exists and
 * raises PropertyChanged. The parameters object is held by reference and exposed through
 * ViewModelParameters, so whoever supplied it sees every change.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Clay4Rhino.DocObjects;
using LocalizationGlobal.Localization;

namespace Clay4Rhino.Commands.Creation.BluePrint
{
  public sealed class ClayBluePrintViewModel : ClayBaseViewModel
  {
    private readonly BluePrintParameters _viewModelParameters;

    #region Public Properties

    public string TopPath
    {
      get { return _viewModelParameters.TopPath; }
      // A Bitmap is loaded only when the path names an existing file; clearing to an empty string
      // updates the path but leaves any previously loaded TopImage as it was.
      set { _viewModelParameters.TopPath = value; if(File.Exists(_viewModelParameters.TopPath)) _viewModelParameters.TopImage = new Bitmap(_viewModelParameters.TopPath); RaisePropertyChangedEvent("TopPath"); }
    }
    public string FrontPath
    {
      get { return _viewModelParameters.FrontPath; }
      set { _viewModelParameters.FrontPath = value; if (File.Exists(_viewModelParameters.FrontPath)) _viewModelParameters.FrontImage = new Bitmap(_viewModelParameters.FrontPath); RaisePropertyChangedEvent("FrontPath"); }
    }
    public string SidePath
    {
      get { return _viewModelParameters.SidePath; }
      set { _viewModelParameters.SidePath = value; if (File.Exists(_viewModelParameters.SidePath)) _viewModelParameters.SideImage = new Bitmap(_viewModelParameters.SidePath); RaisePropertyChangedEvent("SidePath"); }
    }

    public string BackPath
    {
      get { return _viewModelParameters.BackPath; }
      set { _viewModelParameters.BackPath = value; if (File.Exists(_viewModelParameters.BackPath)) _viewModelParameters.BackImage = new Bitmap(_viewModelParameters.BackPath); RaisePropertyChangedEvent("BackPath"); }
    }

    internal BluePrintParameters ViewModelParameters
    {
      get { return _viewModelParameters; }
    }


    #endregion

    #region Constructors

    /// <summary>
    /// The parameters object is stored rather than copied, so property setters write straight into
    /// the caller's instance.
    /// </summary>
    internal ClayBluePrintViewModel(BluePrintParameters parameters)
    {
      _viewModelParameters = parameters;
      EnableDisplay(true);
      // Hooks the base class handler onto this model's own PropertyChanged so every path setter's
      // notification also reaches it.
      PropertyChanged += PropertyChangedBase;
      Compute();
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Shows a single-select Rhino open dialog with a localized title and a filter of common raster
    /// image extensions. It returns string.Empty when the user does not confirm with OK.
    /// </summary>
    internal static string BrowseImageFile()
    {
        var fileDialog = new Rhino.UI.OpenFileDialog
      {
        MultiSelect = false,
        Title = Localize.sSelect_an_image,
        Filter = Localize.sAll_Supported_Formats + "*.jpg;*.jpeg;*.jpe;*.jfif;*.png;*.bmp;*.dib;*.rle;*.gif;*.tga;*.tif;*.tiff;*.fpx" 
      };

      return fileDialog.ShowDialog() != DialogResult.OK ? string.Empty : fileDialog.FileName;
    }
    #endregion

    #region Implemented Methods
    /// <summary>
    /// The index must be 0 top, 1 front, 2 side or 3 back. A cancelled dialog returns false and
    /// leaves every path untouched; a chosen file is applied and gives true.
    /// </summary>
    internal bool BrowseAndSetPath(int imageDirectory)
    {
        var path = BrowseImageFile();
        if (string.IsNullOrEmpty(path))
            return false;
      SetAppropriateProperty(imageDirectory, path);
      return true;
    }
    internal void ClearPath(int imageDirectory)
    {
      SetAppropriateProperty(imageDirectory, string.Empty);
    }
    /// <summary>
    /// Left empty, so the constructor's Compute call does nothing for blueprints.
    /// </summary>
    protected override void Compute()
    {
    }
    #endregion

    #region helpers
    /// <summary>
    /// Any index outside 0 to 3 hits the default case and returns without changing a property or
    /// raising a notification.
    /// </summary>
    private void SetAppropriateProperty(int imageDirectory, string newPath)
    {
      switch (imageDirectory)
      {
        case 0:   TopPath = newPath;
          break;
        case 1:   FrontPath = newPath;
          break;
        case 2: SidePath = newPath;
          break;
        case 3: BackPath = newPath;
          break;
        default:
          return;
      }
    }

    #endregion
  }
}
