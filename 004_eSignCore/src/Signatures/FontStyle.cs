using System;

namespace eSign.Core.Signatures
{
    /// <summary>
    /// The style of a font, as a combination of one or more of .NET Font.Style values.
    /// </summary>
    [Flags()]
    public enum FontStyle
    {
        /// <summary>
        /// Regular text. Normal weight, non-italic, no strikethrough
        /// </summary>
        Regular = 0,
        /// <summary>
        /// Bold weight
        /// </summary>
        Bold = 0x01,
        /// <summary>
        /// Italic style
        /// </summary>
        Italic = 0x02,
        /// <summary>
        /// Text is underlined
        /// </summary>
        Underline = 0x04
    }
}
