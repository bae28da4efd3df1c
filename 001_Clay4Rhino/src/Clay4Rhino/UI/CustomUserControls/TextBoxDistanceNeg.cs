/*
 * Decimal box for signed distances, accepting -1000 to 1000, stepping by 1 per wheel notch.
 */
using ClayKernel;

namespace Clay4Rhino.UI.CustomUserControls
{
    public class TextBoxDistanceNeg : ClayNumberBox
    {
        public TextBoxDistanceNeg()
        {
            IsInteger = false;
            AcceptNegative = true;
            ScrolWheelStep = 1;
            MinimumValue = -1000;
            MaximumValue = 1000;
        }
    }
}
