/*
 * Whole-number box for segment counts from 1 to 9999, stepping by 1 per wheel notch.
 */
using ClayKernel;

namespace Clay4Rhino.UI.CustomUserControls
{
    public class TextBoxSegment : ClayNumberBox
    {
        public TextBoxSegment()
        {
            IsInteger = true;
            AcceptNegative = false;
            ScrolWheelStep = 1;
            MinimumValue = 1;
            MaximumValue = 9999;
        }
    }
}
