namespace eSign.Core.Pdf
{
    /// <summary>
    /// Specifies the alignment of text in a layout box.
    /// </summary>
    public enum TextAlignment
    {
        /// <summary>
        /// Aligns the text to the left of the layout box
        /// </summary>
        Left,

        /// <summary>
        /// Aligns the text to the right of the layout box.
        /// </summary>
        Right,

        /// <summary>
        /// Centers the text in the layout box.
        /// </summary>
        Center,

        /// <summary>
        /// Justifies the text in the layout box.
        /// </summary>
        Justify
    }
}
