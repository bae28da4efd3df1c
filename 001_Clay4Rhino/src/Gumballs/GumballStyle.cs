/*
 * Holds the drawing settings for a gumball as one value: colors for normal, hover, selected and
 * disabled states, line, handle and arrow sizes, and index arrays.
 */
using System.Drawing;

namespace Gumballs
{
   internal struct GumballStyle
   {
      internal Color NormalColor;

      internal Color HoverColor;

      internal Color SelectedColor;

      internal Color DisabledColor;

      internal int LineWidth;

      internal int HandleSize;

      internal int ArrowLength;

      internal int SegmentCount;

      internal int[] DashPattern;

      internal int[] HandleIndices;

      internal int[] AxisIndices;

      internal int[] FaceIndices;
   }
}
