using eSign.Components.Controls;

namespace eSign.Components.Commands
{
    /// <summary>
    /// A box drawn on a page, in PDF points from the page's top-left corner.
    /// </summary>
    public class DrawSignatureArgs
    {
        public PdfViewer.PageInfo PageInfo { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }
    }
}
