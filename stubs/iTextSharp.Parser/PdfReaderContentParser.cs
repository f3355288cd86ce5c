// Stand-in for iTextSharp 5's iTextSharp.text.pdf.parser.PdfReaderContentParser: a small working replacement of only
// the members eSign uses; not the library's code.
using System.Collections.Generic;
using System.Text;

namespace iTextSharp.text.pdf.parser
{
    public class PdfReaderContentParser
    {
        private readonly PdfReader _reader;

        public PdfReaderContentParser(PdfReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Runs the page's content stream and reports every shown string to the listener,
        /// which is returned.
        /// </summary>
        public T ProcessContent<T>(int pageNumber, T listener) where T : IRenderListener
        {
            var resources = _reader.GetPageN(pageNumber).GetAsDict(PdfName.Resources);
            new ContentProcessor(listener).Process(_reader.GetPageContent(pageNumber), resources);
            return listener;
        }
    }

    /// <summary>
    /// Interprets the text and matrix operators of a content stream. Paths, colours and images
    /// are ignored; form XObjects are entered.
    /// </summary>
    internal class ContentProcessor
    {
        private readonly IRenderListener _listener;
        private readonly Dictionary<int, PageFont> _fonts = new Dictionary<int, PageFont>();
        private readonly Stack<GraphicsState> _saved = new Stack<GraphicsState>();
        private GraphicsState _gs = new GraphicsState();
        private Matrix _textMatrix = Matrix.Identity;
        private Matrix _lineMatrix = Matrix.Identity;

        internal ContentProcessor(IRenderListener listener)
        {
            _listener = listener;
        }

        internal void Process(byte[] content, PdfDictionary resources)
        {
            var parser = new PdfContentParser(new PrTokeniser(content));
            var ops = new List<PdfObject>();
            while (parser.Parse(ops).Count > 0)
            {
                switch (ops[ops.Count - 1].ToString())
                {
                    case "q":
                        _saved.Push(_gs.Copy());
                        break;
                    case "Q":
                        if (_saved.Count > 0) _gs = _saved.Pop();
                        break;
                    case "cm":
                        _gs.Ctm = ToMatrix(ops).Multiply(_gs.Ctm);
                        break;
                    // BT here only resets both matrices. iTextSharp's processor also calls the
                    // listener's BeginTextBlock at BT and EndTextBlock at ET, and this stub calls
                    // neither.
                    case "BT":
                        _textMatrix = _lineMatrix = Matrix.Identity;
                        break;
                    case "Tf":
                        _gs.Font = GetFont(resources, (PdfName)ops[0]);
                        _gs.FontSize = Number(ops[1]);
                        break;
                    case "Tc":
                        _gs.CharSpacing = Number(ops[0]);
                        break;
                    case "Tw":
                        _gs.WordSpacing = Number(ops[0]);
                        break;
                    case "Tz":
                        _gs.HorizontalScaling = Number(ops[0]) / 100f;
                        break;
                    case "TL":
                        _gs.Leading = Number(ops[0]);
                        break;
                    case "Ts":
                        _gs.Rise = Number(ops[0]);
                        break;
                    case "Tm":
                        _textMatrix = _lineMatrix = ToMatrix(ops);
                        break;
                    case "Td":
                        MoveLine(Number(ops[0]), Number(ops[1]));
                        break;
                    case "TD":
                        _gs.Leading = -Number(ops[1]);
                        MoveLine(Number(ops[0]), Number(ops[1]));
                        break;
                    case "T*":
                        MoveLine(0, -_gs.Leading);
                        break;
                    case "Tj":
                        Show((PdfString)ops[0]);
                        break;
                    case "'":
                        MoveLine(0, -_gs.Leading);
                        Show((PdfString)ops[0]);
                        break;
                    case "\"":
                        _gs.WordSpacing = Number(ops[0]);
                        _gs.CharSpacing = Number(ops[1]);
                        MoveLine(0, -_gs.Leading);
                        Show((PdfString)ops[2]);
                        break;
                    case "TJ":
                        foreach (var item in ((PdfArray)ops[0]).ArrayList)
                        {
                            var str = item as PdfString;
                            if (str != null) Show(str);
                            // A number moves the next glyph left by thousandths of the font size.
                            else _textMatrix = Matrix.Translation(-Number(item) / 1000f * _gs.FontSize * _gs.HorizontalScaling, 0).Multiply(_textMatrix);
                        }
                        break;
                    case "Do":
                        DoXObject(resources, (PdfName)ops[0]);
                        break;
                    case "ID":
                        SkipInlineImage(parser.GetTokeniser());
                        break;
                }
            }
        }

        private void MoveLine(float tx, float ty)
        {
            _textMatrix = _lineMatrix = Matrix.Translation(tx, ty).Multiply(_lineMatrix);
        }

        /// <summary>
        /// Decodes the string through the current font, reports it, and advances the text
        /// matrix by its width.
        /// </summary>
        private void Show(PdfString str)
        {
            var font = _gs.Font;
            if (font == null) return;

            var bytes = str.GetBytes();
            int step = font.TwoByte ? 2 : 1;
            var text = new StringBuilder();
            float width = 0f;
            for (int i = 0; i + step <= bytes.Length; i += step)
            {
                int code = font.TwoByte ? (bytes[i] << 8) | bytes[i + 1] : bytes[i];
                text.Append(font.Decode(code));
                float advance = font.GetWidth(code) / 1000f * _gs.FontSize + _gs.CharSpacing;
                // Word spacing applies to the single-byte code 32 only.
                if (!font.TwoByte && code == 32) advance += _gs.WordSpacing;
                width += advance * _gs.HorizontalScaling;
            }

            _listener.RenderText(new TextRenderInfo(text.ToString(), _gs.Copy(), _textMatrix.Multiply(_gs.Ctm), width));
            _textMatrix = Matrix.Translation(width, 0).Multiply(_textMatrix);
        }

        private PageFont GetFont(PdfDictionary resources, PdfName name)
        {
            var fontRef = resources?.GetAsDict(PdfName.Font)?.Get(name) as PrIndirectReference;
            if (fontRef == null) return null;
            PageFont font;
            if (!_fonts.TryGetValue(fontRef.Number, out font))
            {
                font = new PageFont(fontRef);
                _fonts[fontRef.Number] = font;
            }
            return font;
        }

        /// <summary>Runs a form XObject's content with its matrix, inside a saved state.</summary>
        private void DoXObject(PdfDictionary resources, PdfName name)
        {
            var form = PdfReader.GetPdfObject(resources?.GetAsDict(PdfName.Xobject)?.Get(name)) as PrStream;
            // An image XObject returns here unreported, and inline images are only skipped.
            // iTextSharp's processor passes both kinds of image to the listener's RenderImage.
            if (form == null || !PdfName.Form.Equals(form.GetAsName(PdfName.Subtype))) return;

            var saved = _gs;
            _gs = _gs.Copy();
            var matrix = form.GetAsArray(PdfName.Matrix);
            if (matrix != null) _gs.Ctm = ToMatrix(matrix.ArrayList).Multiply(_gs.Ctm);
            Process(PdfReader.GetStreamBytes(form), form.GetAsDict(PdfName.Resources) ?? resources);
            _gs = saved;
        }

        /// <summary>
        /// Skips the raw bytes of an inline image, up to and including the "EI" that follows
        /// whitespace.
        /// </summary>
        private static void SkipInlineImage(PrTokeniser tokeniser)
        {
            int before = tokeniser.Read(), last = -1, current;
            while ((current = tokeniser.Read()) != -1)
            {
                if (current == 'I' && last == 'E' && PrTokeniser.IsWhitespace(before)) return;
                before = last;
                last = current;
            }
        }

        private static Matrix ToMatrix(IList<PdfObject> ops)
        {
            return new Matrix(Number(ops[0]), Number(ops[1]), Number(ops[2]), Number(ops[3]), Number(ops[4]), Number(ops[5]));
        }

        private static float Number(PdfObject obj)
        {
            return ((PdfNumber)PdfReader.GetPdfObject(obj)).FloatValue;
        }
    }
}
