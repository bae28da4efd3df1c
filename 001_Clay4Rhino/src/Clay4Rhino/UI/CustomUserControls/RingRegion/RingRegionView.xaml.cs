/*
 * Lets the user pick a ring diameter from region and size lists or type it in, and exposes the
 * result as the Diameter dependency property. Regions are loaded once in the constructor, and the
 * selected region decides which size list is shown. Choosing a size only writes the text box;
 * DiameterTextBoxTextChanged is the one place in this class that sets Diameter. Setting Diameter
 * from outside writes the text back, so the text box and the property mirror each other.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Clay4Rhino.UI.CustomUserControls.RingRegion
{
  public partial class RingRegionView
  {
    private const double ImageHeight = 20;
    private const double ImageWidth = 20;
    private const double StackPanelMarginBottom = 0;
    private const double StackPanelMarginLeft = 0;
    private const double StackPanelMarginRight = 0;
    private const double StackPanelMarginTop = 0;
    private RingRegionList _ringRegionList;
    private Color _textForegroundColor = (Color) ColorConverter.ConvertFromString("#BBBBBB");



    public RingRegionView()
    {
      InitializeComponent();
      ResourcesLoader.AddResources(this);

      // Kept in a field because the selection handlers index it by RegionComboBox.SelectedIndex,
      // which follows this loop's item order.
      _ringRegionList = RingRegionList.LoadRingRegions();
      int selectedIndex = 0;
      int counter = 0;
      foreach (RingRegion ringRegion in _ringRegionList)
      {
        var image = new Image
        {
          Source = ringRegion.Icon,
          Width = ImageWidth,
          Height = ImageHeight
        };
        var label = new Label
        {
          Content = ringRegion.Name,
          Foreground = new SolidColorBrush(_textForegroundColor)
        };
        var stackPanel = new StackPanel
        {
          Orientation = Orientation.Horizontal,
          Margin = new Thickness(StackPanelMarginLeft, StackPanelMarginTop, StackPanelMarginRight, StackPanelMarginBottom)
        };
        stackPanel.Children.Add(image);
        stackPanel.Children.Add(label);
        RegionComboBox.Items.Add(stackPanel);
        // The entry named Custom is preselected; if several match, the last one wins, and if none
        // match, the first item is selected.
        if (ringRegion.Name == RingRegionList.Custom)
        {
          selectedIndex = counter;
        }
        counter++;
      }

      RegionComboBox.SelectedIndex = selectedIndex;
    }

    /// <summary>
    /// The default is 0.0. The callback runs only when the value actually changes, which ends the
    /// loop from text to property and back.
    /// </summary>
    public static readonly DependencyProperty DiameterRegister = DependencyProperty.Register("Diameter", typeof(double), typeof(RingRegionView),
      new PropertyMetadata(0.0, PropertyChangedCallback));


    public double Diameter
    {
      get { return (double)this.GetValue(DiameterRegister); }
      set { this.SetValue(DiameterRegister, value); }
    }

    private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      var ringRegionView = (RingRegionView)dependencyObject;
      ringRegionView.ChangeDiameter((double)e.NewValue);
    }

    private void ComboBoxSelectionChangedRegion(object sender, SelectionChangedEventArgs e)
    {
      SizeComboBox.Items.Clear();
      int selectedIndex = 0;
      int counter = 0;
      foreach (var kvp in _ringRegionList[RegionComboBox.SelectedIndex].Sizes)
      {
        var label = new Label();
        label.Foreground = new SolidColorBrush(_textForegroundColor);
        label.Content = kvp.Key;
        SizeComboBox.Items.Add(label);
        if (kvp.Key == RingRegionList.Custom)
        {
          selectedIndex = counter;
        }
        counter++;
      }

      SizeComboBox.SelectedIndex = selectedIndex;
    }

    private void ComboBoxSelectionChangedSize(object sender, SelectionChangedEventArgs e)
    {
      if (e.AddedItems.Count > 0)
      {
        // The label text is the key back into Sizes, so it must match a size name exactly.
        string name = ((Label)e.AddedItems[0]).Content.ToString();
        var diameter = _ringRegionList[RegionComboBox.SelectedIndex].Sizes[name];

        ChangeDiameter(diameter);
      }
    }

    private void DiameterTextBoxTextChanged(object sender, TextChangedEventArgs e)
    {
      double parseResult;
      // Invariant culture with NumberStyles.Float accepts "12.5" or "1e1" but not "1,5", which
      // leaves Diameter unchanged. For "1e1", Diameter becomes 10 and the callback writes "10".
      // Reparsing that text gives the same value, so no further callback fires.
      if (double.TryParse(DiameterTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out parseResult))
      {
        Diameter = parseResult;
      }
    }

    private void ChangeDiameter(double diameter)
    {
      DiameterTextBox.Text = diameter.ToString(CultureInfo.InvariantCulture);
    }

  }
}
