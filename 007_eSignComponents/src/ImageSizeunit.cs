using System.ComponentModel;

namespace eSign.Components
{
    /// <summary>
    ///  ImageSizeUnit
    /// </summary>
    public enum ImageSizeunit
    {
        /// <summary>
        /// Pixel
        /// </summary>
        [Description("Pixel")]
        Pixel,

        /// <summary>
        /// Point
        /// </summary>
        [Description("Point")]
        Point,

        /// <summary>
        /// Millimeter
        /// </summary>
        [Description("mm")]
        Millimeter,

        /// <summary>
        /// Centimeter
        /// </summary>
        [Description("cm")]
        Centimeter,

        /// <summary>
        /// Inch
        /// </summary>
        [Description("in")]
        Inch
    };
}
