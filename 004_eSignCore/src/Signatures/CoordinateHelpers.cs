/*
 * Converts a box position, given relative to a chosen viewport edge, into an absolute coordinate,
 * then rescales it between DPIs through Dpis.Convert.
 */
using System.Drawing;

namespace eSign.Core.Signatures
{
    public static class CoordinateHelpers
    {
        public static PointF GetCoordinates(
            float x, float y, float width, float height,
            Alignment hAlign, Alignment vAlign,
            float vpWidth, float vpHeight,
            bool useDeviceLocation = false,
            float fromDpi = Dpis.Document, float toDpi = Dpis.Document)
        {
            return new PointF(
                GetCoordinateX(x, width, hAlign, vpWidth, useDeviceLocation, fromDpi, toDpi),
                GetCoordinateY(y, height, vAlign, vpHeight, useDeviceLocation, fromDpi, toDpi)
            );
        }

        public static float GetCoordinateX(
            float x, float width, Alignment hAlign,
            float vpWidth, bool useDeviceLocation = false,
            float fromDpi = Dpis.Document, float toDpi = Dpis.Document)
        {
            // Far alignment measures from the right edge. Example: vpWidth 600, x 10, width 150
            // gives 440. useDeviceLocation has no effect on X.
            if (hAlign == Alignment.Far)
                x = vpWidth - x - width;

            return Dpis.Convert(x, fromDpi, toDpi);
        }

        public static float GetCoordinateY(
            float y, float height, Alignment vAlign,
            float vpHeight, bool useDeviceLocation = false,
            float fromDpi = Dpis.Document, float toDpi = Dpis.Document)
        {
            // Example with vpHeight 800, y 10 and height 50. Near alignment without device
            // location gives 800−10−50 = 740, a bottom-up origin. Far alignment flips to 740, and
            // the second flip brings it back to 10.
            if (vAlign == Alignment.Far)
                y = vpHeight - y - height;

            if (!useDeviceLocation)
                y = vpHeight - y - height;

            return Dpis.Convert(y, fromDpi, toDpi);
        }
    }
}
