using System;
using System.Windows;
using System.Windows.Media;

namespace eSign.Components
{
    /// <summary>
    /// Unit conversion for the views: Core's float conversion plus double overloads and rounding
    /// to the device pixel grid.
    /// </summary>
    public static class Dpis
    {
        /// <summary>
        /// Core's screen (WPF) and document (PDF point) resolutions, per inch.
        /// </summary>
        public const float Screen = Core.Signatures.Dpis.Screen;

        public const float Document = Core.Signatures.Dpis.Document;

        public static float Convert(float value, float fromDpi, float toDpi)
        {
            return Core.Signatures.Dpis.Convert(value, fromDpi, toDpi);
        }

        public static double Convert(double value, double fromDpi, double toDpi)
        {
            if (fromDpi != toDpi)
            {
                return (value / fromDpi) * toDpi;
            }
            return value;
        }

        /// <summary>
        /// Rounds a length in device-independent units to whole device pixels of the screen the
        /// visual is on; at 125% scaling, 1 becomes 0.8, one device pixel.
        /// </summary>
        public static double RoundToDevicePixel(double value, Visual visual)
        {
            var scale = VisualTreeHelper.GetDpi(visual).DpiScaleX;
            return Math.Round(value * scale) / scale;
        }

        public static Point RoundToDevicePixel(Point point, Visual visual)
        {
            var dpi = VisualTreeHelper.GetDpi(visual);
            return new Point(Math.Round(point.X * dpi.DpiScaleX) / dpi.DpiScaleX,
                Math.Round(point.Y * dpi.DpiScaleY) / dpi.DpiScaleY);
        }
    }
}
