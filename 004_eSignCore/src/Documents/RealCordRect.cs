using System;

namespace eSign.Core.Documents
{
    /// <summary>
    /// A rectangle in PDF points with the origin at the bottom left of the page (y grows upwards),
    /// so Top is not less than Bottom.
    /// </summary>
    public struct RealCordRect
    {
        public RealCordRect(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; }
        public float Top { get; }
        public float Right { get; }
        public float Bottom { get; }

        /// <summary>
        /// The smallest rectangle that holds both.
        /// </summary>
        public RealCordRect Merge(RealCordRect other)
        {
            return new RealCordRect(Math.Min(Left, other.Left), Math.Max(Top, other.Top),
                Math.Max(Right, other.Right), Math.Min(Bottom, other.Bottom));
        }
    }
}
