using System;
using System.Drawing;

namespace Solveto
{
    public static class DrawingHelper
    {
        /// <summary>
        /// Makes a rectangle from two corners given in any order.
        /// </summary>
        public static Rectangle RectangleFromLTRBAnyOrder(int left, int top, int right, int bottom)
        {
            return Rectangle.FromLTRB(
                Math.Min(left, right), Math.Min(top, bottom),
                Math.Max(left, right), Math.Max(top, bottom));
        }

        /// <summary>
        /// True when the rectangle has no area.
        /// </summary>
        public static bool IsEmptySize(this Rectangle rect)
        {
            return rect.Width <= 0 || rect.Height <= 0;
        }
    }
}
