using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Clay4Rhino.UI.CustomUserControls
{
    /// <summary>
    /// A text box holding a number between <see cref="MinimumValue"/> and <see cref="MaximumValue"/>:
    /// typed text is taken on Enter or when the box loses focus, the wheel steps the value by
    /// <see cref="ScrolWheelStep"/>, and <see cref="Value"/> binds two-way to the view model.
    /// </summary>
    public class ClayNumberBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(ClayNumberBox),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public ClayNumberBox()
        {
            Text = Format(Value);
        }

        /// <summary>Whole numbers only: typed and stepped values are rounded.</summary>
        public bool IsInteger { get; set; }

        public bool AcceptNegative { get; set; }

        public double ScrolWheelStep { get; set; } = 1;

        public double MinimumValue { get; set; } = double.MinValue;

        public double MaximumValue { get; set; } = double.MaxValue;

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var box = (ClayNumberBox)d;
            double v = (double)value;
            if (box.IsInteger)
                v = Math.Round(v);
            if (!box.AcceptNegative && v < 0)
                v = 0;
            return Math.Max(box.MinimumValue, Math.Min(box.MaximumValue, v));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (ClayNumberBox)d;
            box.Text = box.Format((double)e.NewValue);
        }

        private string Format(double value) => value.ToString(IsInteger ? "0" : "0.###", CultureInfo.CurrentCulture);

        /// <summary>Takes the typed number; text that is no number brings the value back.</summary>
        private void Commit()
        {
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double typed))
                Value = typed;
            Text = Format(Value);
            GetBindingExpression(ValueProperty)?.UpdateSource();
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Digits always; the decimal separator unless whole; the minus sign where negatives are
            // allowed.
            var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            foreach (char c in e.Text)
            {
                bool allowed = char.IsDigit(c) || (!IsInteger && decimalSeparator.IndexOf(c) >= 0) || (AcceptNegative && c == '-');
                if (!allowed)
                {
                    e.Handled = true;
                    return;
                }
            }

            base.OnPreviewTextInput(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                Commit();
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Commit();
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            Value += Math.Sign(e.Delta) * ScrolWheelStep;
            GetBindingExpression(ValueProperty)?.UpdateSource();
            e.Handled = true;
        }
    }
}
