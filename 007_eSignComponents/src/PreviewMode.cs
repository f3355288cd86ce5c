namespace eSign.Components
{
    /// <summary>
    /// What the signing window previews.
    /// </summary>
    public enum PreviewMode
    {
        /// <summary>
        /// No document: a blank drawing surface.
        /// </summary>
        Drawing,

        /// <summary>
        /// One PDF file.
        /// </summary>
        File,

        /// <summary>
        /// A list of files signed together.
        /// </summary>
        Files
    }
}
