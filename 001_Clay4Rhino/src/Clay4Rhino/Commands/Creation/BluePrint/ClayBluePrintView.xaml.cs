/*
 * Code-behind for the blueprint image panel, which turns button clicks into calls on the view
 * model and keeps the button labels in step with it. Each Browse/Delete handler pair passes a
 * fixed view index (0 top, 1 front, 2 side, 3 back) to BrowseAndSetPath or ClearPath. The model
 * then raises PropertyChanged, and the handler here relabels all four buttons.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Clay4Rhino.UI;

namespace Clay4Rhino.Commands.Creation.BluePrint
{
  public partial class ClayBluePrintView : UserControl
  {
    private ClayBluePrintViewModel _model;

    public ClayBluePrintView(ClayBluePrintViewModel model)
    {
      InitializeComponent();
      this.AddResources();
      _model = model;
      // Subscribing before DataContext is set means that every later path change, including ones
      // made outside this view, reaches the label refresh.
      _model.PropertyChanged += _model_PropertyChanged;
      DataContext = model;
    }
    /// <summary>
    /// Relabels all four buttons whatever property changed, so e.g. a TopPath of "scans/top.png"
    /// shows "top.png" and an empty path shows "❔".
    /// </summary>
    private void _model_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      BackButton.Content = string.IsNullOrEmpty(_model.BackPath) ?
        "❔" : Path.GetFileName(_model.BackPath);
      SideButton.Content = string.IsNullOrEmpty(_model.SidePath) ? 
        "❔" : Path.GetFileName(_model.SidePath);
      TopButton.Content = string.IsNullOrEmpty(_model.TopPath) ? 
        "❔" : Path.GetFileName(_model.TopPath);
      FrontButton.Content = string.IsNullOrEmpty(_model.FrontPath) ? 
        "❔" : Path.GetFileName(_model.FrontPath);
    }
    private void BackClicked(object sender, RoutedEventArgs args)
    {
      _model.BrowseAndSetPath(3);
    }
    private void BackDeleteClicked(object sender, RoutedEventArgs args)
    {
      _model.ClearPath(3);
    }
    private void FrontClicked(object sender, RoutedEventArgs args)
    {
      var success = _model.BrowseAndSetPath(1);
    }
    private void FrontDeleteClicked(object sender, RoutedEventArgs args)
    {
      _model.ClearPath(1);
    }
    private void SideClicked(object sender, RoutedEventArgs args)
    {
      _model.BrowseAndSetPath(2);
    }
    private void SideDeleteClicked(object sender, RoutedEventArgs args)
    {
      _model.ClearPath(2);
    }
    private void TopClicked(object sender, RoutedEventArgs args)
    {
      var success = _model.BrowseAndSetPath(0);
    }
    private void TopDeleteClicked(object sender, RoutedEventArgs args)
    {
      _model.ClearPath(0);
    }
  }
}
