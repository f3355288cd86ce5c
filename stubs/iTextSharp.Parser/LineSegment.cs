// Stand-in for iTextSharp 5's iTextSharp.text.pdf.parser.LineSegment: a small working replacement of only the
// members eSign uses; not the library's code.
namespace iTextSharp.text.pdf.parser
{
    public class LineSegment
    {
        private readonly Vector _start;
        private readonly Vector _end;

        internal LineSegment(Vector start, Vector end)
        {
            _start = start;
            _end = end;
        }

        public Vector GetStartPoint()
        {
            return _start;
        }

        public Vector GetEndPoint()
        {
            return _end;
        }
    }
}
