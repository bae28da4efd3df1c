using System;
using System.Windows.Forms;

namespace Clay4Rhino.Gumballs
{
    /// <summary>
    /// The small box a gumball opens on double-click to type its value: Enter closes it with OK and
    /// the number in <see cref="Num"/>, Escape closes it with Cancel.
    /// </summary>
    public class TypeNumberDlg : Form
    {
        private readonly NumericUpDown _number;

        /// <param name="initialValue">The value shown when the box opens.</param>
        /// <param name="maximum">The largest value that can be typed.</param>
        /// <param name="acceptNegative">Whether values down to minus the maximum can be typed.</param>
        public TypeNumberDlg(double initialValue, double maximum, bool acceptNegative)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            KeyPreview = true;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var max = (decimal)Math.Max(maximum, Math.Abs(initialValue));
            _number = new NumericUpDown
            {
                DecimalPlaces = 3,
                Maximum = max,
                Minimum = acceptNegative ? -max : 0,
                Width = 90
            };
            _number.Value = Math.Max(_number.Minimum, Math.Min(_number.Maximum, (decimal)initialValue));
            Controls.Add(_number);
        }

        /// <summary>The typed value.</summary>
        public double Num => (double)_number.Value;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _number.Select(0, _number.Text.Length);
            _number.Focus();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                DialogResult = e.KeyCode == Keys.Enter ? DialogResult.OK : DialogResult.Cancel;
                e.Handled = true;
                Close();
                return;
            }

            base.OnKeyDown(e);
        }
    }
}
