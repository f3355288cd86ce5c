// Stand-in for iTextSharp 5's iTextSharp.text.pdf.parser.TextRenderInfo: a small working replacement of only the
// members eSign uses; not the library's code.
namespace iTextSharp.text.pdf.parser
{
    /// <summary>
    /// One shown string (a Tj operand or one string of a TJ array), with its position in user
    /// space.
    /// </summary>
    public class TextRenderInfo
    {
        private readonly string _text;
        /// <summary>
        /// State at the time the string was shown. The field name "gs" is read by reflection by
        /// callers, so it must stay.
        /// </summary>
        private readonly GraphicsState gs;
        /// <summary>Text matrix times CTM: maps text space to user space.</summary>
        private readonly Matrix _textToUser;
        /// <summary>Advance of the whole string in text space.</summary>
        private readonly float _width;

        internal TextRenderInfo(string text, GraphicsState state, Matrix textToUser, float width)
        {
            _text = text;
            gs = state;
            _textToUser = textToUser;
            _width = width;
        }

        public string GetText()
        {
            return _text;
        }

        public BaseFont GetFont()
        {
            return gs.Font.Font;
        }

        public LineSegment GetBaseline()
        {
            return LineAt(0f);
        }

        public LineSegment GetAscentLine()
        {
            return LineAt(FontMetric(BaseFont.ASCENT, BaseFont.BBOXURY));
        }

        public LineSegment GetDescentLine()
        {
            return LineAt(FontMetric(BaseFont.DESCENT, BaseFont.BBOXLLY));
        }

        /// <summary>
        /// The font descriptor's value, or the font's bounding box edge where the descriptor gives
        /// zero (as LibreOffice writes /Ascent 0 /Descent 0).
        /// </summary>
        private float FontMetric(int key, int boxKey)
        {
            float value = gs.Font.Font.GetFontDescriptor(key, gs.FontSize);
            return value != 0 ? value : gs.Font.Font.GetFontDescriptor(boxKey, gs.FontSize);
        }

        /// <summary>Width of a space in user space, with the current char and word spacing.</summary>
        public float GetSingleSpaceWidth()
        {
            float width = (gs.Font.Font.GetWidth(' ') / 1000f * gs.FontSize + gs.CharSpacing + gs.WordSpacing) * gs.HorizontalScaling;
            return new Vector(width, 0, 0).Transform(_textToUser).Length;
        }

        private LineSegment LineAt(float y)
        {
            y += gs.Rise;
            return new LineSegment(new Vector(0, y, 1).Transform(_textToUser), new Vector(_width, y, 1).Transform(_textToUser));
        }
    }
}
