/*
 * A WPF button that holds a System.Drawing color and opens a WinForms color dialog over Rhino's
 * main window when clicked.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace Clayoo.UI.Settings
{
	class IxvanorColorButton : Button
	{
		public static readonly DependencyProperty ColorProperty =
			DependencyProperty.Register("Color", typeof(System.Drawing.Color), typeof(IxvanorColorButton));

		public System.Drawing.Color Color
		{
			get => (System.Drawing.Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
		
		protected override void OnClick()
		{
			var colorDialog = new System.Windows.Forms.ColorDialog();
			if (colorDialog.ShowDialog(Rhino.RhinoApp.MainApplicationWindow) == System.Windows.Forms.DialogResult.OK)
			{
				Color = colorDialog.Color;
				
				// Only after a confirmed pick: raising LostFocus lets a binding that updates on
				// lost focus push the new Color.
				RaiseEvent(new RoutedEventArgs(LostFocusEvent, this));
			}

			base.OnClick();
		}
	}
}
