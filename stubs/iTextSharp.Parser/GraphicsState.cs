// Stand-in for iTextSharp 5's iTextSharp.text.pdf.parser.GraphicsState: a small working replacement of only the
// members eSign uses; not the library's code.
namespace iTextSharp.text.pdf.parser
{
    /// <summary>
    /// The part of the PDF graphics state that text positioning needs: the CTM and the text
    /// state parameters (all saved and restored by q/Q).
    /// </summary>
    public class GraphicsState
    {
        internal Matrix Ctm = Matrix.Identity;
        internal float CharSpacing;
        internal float WordSpacing;
        /// <summary>Tz divided by 100.</summary>
        internal float HorizontalScaling = 1f;
        internal float Leading;
        internal float Rise;
        internal float FontSize;
        internal PageFont Font;

        internal GraphicsState Copy()
        {
            return (GraphicsState)MemberwiseClone();
        }

        public float GetFontSize()
        {
            return FontSize;
        }
    }
}
