// Stand-in helper for iTextSharp 5's iTextSharp.text.pdf.parser namespace: a small working replacement of only the
// members eSign uses; not the library's code.
using System.Collections.Generic;
using System.Text;

namespace iTextSharp.text.pdf.parser
{
    /// <summary>
    /// A page font: the served package's DocumentFont (for metrics) plus what it does not
    /// offer publicly, i.e. mapping the shown character codes to Unicode text and widths.
    /// </summary>
    internal class PageFont
    {
        internal readonly BaseFont Font;
        /// <summary>Type0 (composite) fonts use 2-byte codes, as with Identity-H.</summary>
        internal readonly bool TwoByte;

        private readonly Dictionary<int, string> _toUnicode = new Dictionary<int, string>();
        private char[] _simpleMap;
        private readonly Dictionary<int, float> _cidWidths = new Dictionary<int, float>();
        private float _defaultWidth = 1000f;

        internal PageFont(PrIndirectReference fontRef)
        {
            Font = BaseFont.CreateFont(fontRef);
            var dict = (PdfDictionary)PdfReader.GetPdfObject(fontRef);
            TwoByte = PdfName.Type0.Equals(dict.GetAsName(PdfName.Subtype));
            var toUnicode = PdfReader.GetPdfObject(dict.Get(PdfName.Tounicode)) as PrStream;
            if (toUnicode != null) ReadToUnicode(PdfReader.GetStreamBytes(toUnicode));
            if (TwoByte) ReadCidWidths(dict);
            else ReadEncoding(dict);
        }

        internal string Decode(int code)
        {
            string text;
            if (_toUnicode.TryGetValue(code, out text)) return text;
            if (!TwoByte && code < _simpleMap.Length && _simpleMap[code] != '\0') return _simpleMap[code].ToString();
            return "";
        }

        /// <summary>Glyph width in thousandths of text space units.</summary>
        internal float GetWidth(int code)
        {
            if (!TwoByte) return code < Font.Widths.Length ? Font.Widths[code] : 0f;
            float width;
            return _cidWidths.TryGetValue(code, out width) ? width : _defaultWidth;
        }

        private void ReadEncoding(PdfDictionary dict)
        {
            string encoding = BaseFont.WINANSI;
            PdfArray differences = null;
            var enc = PdfReader.GetPdfObject(dict.Get(PdfName.Encoding));
            var encDict = enc as PdfDictionary;
            if (encDict != null)
            {
                differences = encDict.GetAsArray(PdfName.Differences);
                enc = encDict.GetAsName(PdfName.Baseencoding);
            }
            if (PdfName.MacRomanEncoding.Equals(enc)) encoding = BaseFont.MACROMAN;

            var all = new byte[256];
            for (int i = 0; i < all.Length; i++) all[i] = (byte)i;
            _simpleMap = PdfEncodings.ConvertToString(all, encoding).ToCharArray();

            if (differences == null) return;
            int code = 0;
            foreach (var item in differences.ArrayList)
            {
                var number = item as PdfNumber;
                if (number != null)
                {
                    code = number.IntValue;
                    continue;
                }
                var unicode = GlyphList.NameToUnicode(PdfName.DecodeName(item.ToString()));
                if (unicode != null && code < _simpleMap.Length) _simpleMap[code] = (char)unicode[0];
                code++;
            }
        }

        private void ReadCidWidths(PdfDictionary dict)
        {
            var descendants = (PdfArray)PdfReader.GetPdfObject(dict.Get(PdfName.Descendantfonts));
            var cidFont = (PdfDictionary)PdfReader.GetPdfObject(descendants[0]);
            var dw = PdfReader.GetPdfObject(cidFont.Get(PdfName.Dw)) as PdfNumber;
            if (dw != null) _defaultWidth = dw.FloatValue;
            var w = PdfReader.GetPdfObject(cidFont.Get(PdfName.W)) as PdfArray;
            if (w == null) return;
            // W holds "c [w1 w2 ...]" runs and "cFirst cLast w" ranges.
            for (int i = 0; i + 1 < w.Size;)
            {
                int first = ((PdfNumber)PdfReader.GetPdfObject(w[i++])).IntValue;
                var next = PdfReader.GetPdfObject(w[i++]);
                var list = next as PdfArray;
                if (list != null)
                {
                    foreach (var item in list.ArrayList) _cidWidths[first++] = ((PdfNumber)PdfReader.GetPdfObject(item)).FloatValue;
                }
                else
                {
                    int last = ((PdfNumber)next).IntValue;
                    float width = ((PdfNumber)PdfReader.GetPdfObject(w[i++])).FloatValue;
                    for (int c = first; c <= last; c++) _cidWidths[c] = width;
                }
            }
        }

        /// <summary>Reads the bfchar and bfrange sections of a ToUnicode CMap.</summary>
        private void ReadToUnicode(byte[] cmap)
        {
            var parser = new PdfContentParser(new PrTokeniser(cmap));
            var ops = new List<PdfObject>();
            while (parser.Parse(ops).Count > 0)
            {
                string op = ops[ops.Count - 1].ToString();
                int count = ops.Count - 1;
                if (op == "endbfchar")
                {
                    for (int i = 0; i + 1 < count; i += 2) _toUnicode[CodeOf(ops[i])] = TextOf(ops[i + 1]);
                }
                else if (op == "endbfrange")
                {
                    for (int i = 0; i + 2 < count; i += 3)
                    {
                        int low = CodeOf(ops[i]), high = CodeOf(ops[i + 1]);
                        var list = ops[i + 2] as PdfArray;
                        if (list != null)
                        {
                            for (int k = 0; k < list.Size && low + k <= high; k++) _toUnicode[low + k] = TextOf(list[k]);
                            continue;
                        }
                        // A single destination string: its last character steps with the code.
                        string text = TextOf(ops[i + 2]);
                        string head = text.Substring(0, text.Length - 1);
                        for (int c = low; c <= high; c++) _toUnicode[c] = head + (char)(text[text.Length - 1] + c - low);
                    }
                }
            }
        }

        private static int CodeOf(PdfObject obj)
        {
            int code = 0;
            foreach (byte b in ((PdfString)obj).GetBytes()) code = (code << 8) | b;
            return code;
        }

        private static string TextOf(PdfObject obj)
        {
            return Encoding.BigEndianUnicode.GetString(((PdfString)obj).GetBytes());
        }
    }
}
