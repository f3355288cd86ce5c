using System.Drawing;

namespace eSign.Core.Documents
{
    /// <summary>
    /// A rectangle on one page, together with that page's size.
    /// </summary>
    public class DocRect : IDocRect
    {
        public DocRect(int page, RealCordRect rect, float pageWidth, float pageHeight)
        {
            Page = page;
            Rect = rect;
            PageWidth = pageWidth;
            PageHeight = pageHeight;
        }

        public RealCordRect Rect { get; }
        public int Page { get; }
        public float PageWidth { get; }
        public float PageHeight { get; }

        /// <summary>
        /// The rectangle with a top-left origin, as devices draw it.
        /// </summary>
        public RectangleF GetDeviceCordinalRect()
        {
            return new RectangleF(Rect.Left, PageHeight - Rect.Top, Rect.Right - Rect.Left, Rect.Top - Rect.Bottom);
        }
    }
}
