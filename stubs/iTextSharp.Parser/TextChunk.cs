// Stand-in for iTextSharp 5's iTextSharp.text.pdf.parser.TextChunk: a small working replacement of only the
// members eSign uses; not the library's code.
using System;

namespace iTextSharp.text.pdf.parser
{
    /// <summary>
    /// A run of text with its baseline. Two chunks are on the same line when their baselines
    /// point the same way and lie at the same perpendicular distance from the origin. Only
    /// the line test is kept, so the text and space width are not stored.
    /// </summary>
    public class TextChunk
    {
        private readonly int _orientationMagnitude;
        private readonly int _distPerpendicular;

        public TextChunk(string str, Vector startLocation, Vector endLocation, float charSpaceWidth)
        {
            var direction = endLocation.Subtract(startLocation);
            float length = direction.Length;
            float ox = length == 0 ? 1f : direction[Vector.I1] / length;
            float oy = length == 0 ? 0f : direction[Vector.I2] / length;
            _orientationMagnitude = (int)(Math.Atan2(oy, ox) * 1000);
            // Z of the cross product of the start point (from the origin) with the unit direction.
            _distPerpendicular = (int)(startLocation[Vector.I1] * oy - startLocation[Vector.I2] * ox);
        }

        public bool SameLine(TextChunk other)
        {
            return _orientationMagnitude == other._orientationMagnitude && _distPerpendicular == other._distPerpendicular;
        }
    }
}
