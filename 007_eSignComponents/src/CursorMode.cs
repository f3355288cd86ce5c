namespace eSign.Components
{
    /// <summary>
    /// What a click or drag on a page does.
    /// </summary>
    public enum CursorMode
    {
        /// <summary>
        /// Selects and moves items already on the page.
        /// </summary>
        Pointer,

        /// <summary>
        /// A click adds a text note.
        /// </summary>
        Annotation,

        /// <summary>
        /// A click or drag places the signature box.
        /// </summary>
        Signature
    }
}
