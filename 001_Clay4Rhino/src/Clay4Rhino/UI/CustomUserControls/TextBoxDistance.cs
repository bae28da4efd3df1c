/*
 * Non-negative decimal box for distances from 0 to 9999, stepping by 1 per wheel notch.
 */
using ClayKernel;

namespace Clay4Rhino.UI.CustomUserControls
{
    public class TextBoxDistance : ClayNumberBox
    {
        public TextBoxDistance()
        {
            IsInteger = false;
            AcceptNegative = false;
            ScrolWheelStep = 1;
            MinimumValue = 0;
            MaximumValue = 9999;
        }
    }
}
