/*
 * Holds a fixed colour palette for drawing gumballs. The constructor assigns every colour once,
 * and the private setters keep them read-only to callers. The axes use red, green and blue, with
 * darker red and green for the unhovered state and yellow for hover. Separate colours cover
 * normals, normal scaling, planes, points, curves and text.
 */
using System.Drawing;

namespace Clay4Rhino.Gumballs
{
    public class GumballColors
    {
        public GumballColors()
        {
            this.ColorX = System.Drawing.Color.Red;
            // Y uses a custom bright green (red 32, green 250, blue 32) instead of a named colour.
            this.ColorY = System.Drawing.Color.FromArgb(32, 250, 32);
            this.ColorZ = System.Drawing.Color.Blue;
            this.ColorNormal = System.Drawing.Color.Orange;
            this.ColorText = System.Drawing.Color.DarkBlue;
            this.ColorOver = System.Drawing.Color.Yellow;
            this.ColorXNotOver = System.Drawing.Color.DarkRed;
            this.ColorYNotOver = System.Drawing.Color.DarkGreen;
            this.ColorPlane = System.Drawing.Color.NavajoWhite;
            this.ColorNormalScale = System.Drawing.Color.Black;
            this.ColorPoint = System.Drawing.Color.Black;
            this.ColorCurve = System.Drawing.Color.SaddleBrown;
        }

        public System.Drawing.Color ColorCurve { get; private set; }
        public System.Drawing.Color ColorX { get; private set; }
        public System.Drawing.Color ColorNormal { get; private set; }
        public System.Drawing.Color ColorNormalScale { get; private set; }
        public System.Drawing.Color ColorY { get; private set; }
        public System.Drawing.Color ColorZ { get; private set; }
        public System.Drawing.Color ColorOver { get; private set; }
        public System.Drawing.Color ColorXNotOver { get; private set; }
        public System.Drawing.Color ColorYNotOver { get; private set; }
        public System.Drawing.Color ColorPlane { get; private set; }
        public System.Drawing.Color ColorPoint { get; private set; }
        public System.Drawing.Color ColorText { get; private set; }
    }
}
