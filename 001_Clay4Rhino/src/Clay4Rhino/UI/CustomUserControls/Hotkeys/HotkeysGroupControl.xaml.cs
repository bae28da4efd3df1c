/*
 * A titled group of hotkey rows; the second constructor builds a copy with the same title and a
 * new HotkeysSingleControl copied from each source row.
 */
using System.Windows;
using System.Windows.Controls;

namespace Clay4Rhino.UI.CustomUserControls.Hotkeys
{
  /// <summary>
  /// Interaction logic for HotkeysGroupControl.xaml
  /// </summary>
  public partial class HotkeysGroupControl
  {
    public HotkeysGroupControl()
    {
      InitializeComponent();
    }

    public HotkeysGroupControl(HotkeysGroupControl hkGroup)
    {
      InitializeComponent();
      GroupTitle.Text = hkGroup.GroupTitle.Text;
      foreach (var singleControl in hkGroup.CommandsPanel.Children)
      {
        this.CommandsPanel.Children.Add(new HotkeysSingleControl((HotkeysSingleControl) singleControl));
      }
    }
  }
}
