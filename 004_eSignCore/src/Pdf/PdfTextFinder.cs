/*
 * Finds the first line of PDF text that passes a test and returns its rectangle together with the
 * page number and page size. Pages are parsed in order, and each parsed page's merged text lines
 * are cached in _processed. A later search therefore rescans the cached pages first and parses
 * only the pages after them. The nested strategy joins text pieces that share a line into one
 * TextBound. TextBound can then cut a sub-range out of that text or pad it, and it recomputes the
 * rectangle from the font's glyph widths.
 */
using eSign.Core.Documents;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace eSign.Core.Pdf
{
    public class PdfTextFinder: IDisposable
    {
        /// <summary>
        /// Set only by the file-name constructor; the Reader getter uses it to open the file on
        /// first access.
        /// </summary>
        private readonly string _fileName;
        /// <summary>
        /// One strategy per parsed page: entry i holds the lines of page i + 1. Pages are appended
        /// strictly in order, so the list always covers a leading run of the document.
        /// </summary>
        private List<LocationTextExtractionStrategyWithBound> _processed;

        private PdfReader _pdfReader;
        /// <summary>
        /// True only when Reader opened the file itself, so a reader passed to the constructor is
        /// left for the caller to dispose.
        /// </summary>
        private bool _disposeReader;

        public PdfTextFinder(string fileName)
        {
            _fileName = fileName;
        }

        public PdfTextFinder(PdfReader reader)
        {
            _pdfReader = reader;
        }

        /// <summary>
        /// Opens the file on first access when no reader was supplied. After Dispose clears a
        /// self-opened reader, the next access opens the file again.
        /// </summary>
        public PdfReader Reader
        {
            get
            {
                if (_pdfReader == null)
                {
                    _pdfReader = new PdfReader(_fileName);
                    _disposeReader = true;
                }
                return _pdfReader;
            }
        }
        public void Dispose()
        {
            if (_disposeReader && _pdfReader != null)
            {
                _pdfReader.Dispose();
                _pdfReader = null;
            }
            if (_processed != null)
            {
                // Dropping the cache means a search after Dispose parses the pages again from the
                // first one.
                _processed = null;
            }
        }

        /// <summary>
        /// A line matches when its merged text contains the string. The padding and the sub-range
        /// are applied only when start or length is non-zero; otherwise the line comes back as
        /// found. Example: for the line "Total: 100", FindText("Total", start: 7) trims nothing
        /// with the default padding, then Subbound(7, 0) turns length 0 into 10 - 7 = 3 and returns
        /// "100" with its narrowed rectangle.
        /// </summary>
        public PagedTextBound FindText(string text, bool caseSensitive = false, int start = 0, int length = 0, int minLeadingSpace = 0, int maxLeadingSpace = -1, int minTrailingSpace = 0, int maxTrailingSpace = -1)
        {
            var comp = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return FindTextInner(p => p.IndexOf(text, comp) >= 0, (start == 0 && length == 0)
                ? (Func<TextBound, TextBound>)null
                : bound => bound.PadLeft(' ', minLeadingSpace, maxLeadingSpace).PadRight(' ', minTrailingSpace, maxTrailingSpace).Subbound(start, length));
        }

        /// <summary>
        /// A line matches when the pattern matches anywhere in it. With group &gt; 0 the result is
        /// narrowed to that capture group's position in the line. Example: the pattern "No: (\d+)"
        /// on "No: 42" with group 1 gives Index 4 and Length 2, so Subbound(4, 2) yields "42".
        /// </summary>
        public PagedTextBound FindText(Regex pattern, int group = 0, int minLeadingSpace = 0, int maxLeadingSpace = -1, int minTrailingSpace = 0, int maxTrailingSpace = -1)
        {
            return FindTextInner(p => pattern.IsMatch(p), (group <= 0) ? (Func<TextBound, TextBound>)null : bound =>
            {
                if (group > 0)
                {
                    var matchGroup = pattern.Match(bound.Text).Groups[group];
                    return bound.Subbound(matchGroup.Index, matchGroup.Length);
                }
                return bound.PadLeft(' ', minLeadingSpace, maxLeadingSpace).PadRight(' ', minTrailingSpace, maxTrailingSpace);
            });
        }

        /// <summary>
        /// The caller's predicate receives each merged line's text, and the matching line is
        /// returned without trimming.
        /// </summary>
        public PagedTextBound FindText(Func<string, bool> filter)
        {
            return FindTextInner(filter, null);
        }

        /// <summary>
        /// Scans the cached pages first, then keeps parsing from the page where the cache ends, so
        /// each page is parsed at most once per instance. The first page with any match wins. Any
        /// exception during opening or parsing ends the search, and the result is then null.
        /// </summary>
        private PagedTextBound FindTextInner(Func<string, bool> filter, Func<TextBound, TextBound> processBound)
        {
            bool isFound = false;
            int pageNum = 0;
            TextBound found = null;

            PdfReader reader = null;
            try
            {
                reader = this.Reader;
                LocationTextExtractionStrategyWithBound pageResult;
                // Within one page, the matching line with the smallest Bottom is chosen. In
                // default PDF user space y grows upward, so that is the lowest match on the page.
                // OrderBy is stable, so ties keep rendering order.
                Func<TextBound, float> orderer = p => p.Rect.Bottom;

                if (_processed != null && _processed.Count > 0)
                {
                    for (; pageNum < _processed.Count; pageNum++)
                    {
                        pageResult = _processed[pageNum];
                        found = pageResult.GetOne(filter, orderer);
                        if (found != null)
                        {
                            isFound = true;
                            break;
                        }
                    }
                }

                if (!isFound)
                {
                    // pageNum continues from the cache count. The reader's pages are 1-based,
                    // hence pageNum + 1.
                    for (; pageNum < reader.NumberOfPages; pageNum++)
                    {
                        pageResult = new PdfReaderContentParser(reader).ProcessContent(
                            pageNum + 1, new LocationTextExtractionStrategyWithBound()
                        );
                        if (_processed == null)
                        {
                            _processed = new List<LocationTextExtractionStrategyWithBound>();
                        }
                        // The page is cached before it is tested, so a page without a match is not
                        // parsed again by a later search.
                        _processed.Add(pageResult);
                        found = pageResult.GetOne(filter, orderer);
                        if (found != null)
                        {
                            isFound = true;
                            break;
                        }
                    }
                }
            }
            catch { }

            if (isFound)
            {
                // processBound builds new bounds or returns the same one without changing its
                // text, so the cached line stays as parsed.
                if (processBound != null) found = processBound(found);
                iTextSharp.text.Rectangle pageSize = reader.GetPageSize(pageNum + 1);
                // PagedTextBound keeps only the rectangle and text; the font, size and merged
                // pieces are not carried over.
                return new PagedTextBound(found, pageNum + 1, pageSize.Width, pageSize.Height);
            }

            return null;
        }

        /// <summary>
        /// Collects one TextBound per text line while iTextSharp walks a page's content.
        /// base.RenderText still runs, so the base class's own text collection keeps working.
        /// </summary>
        class LocationTextExtractionStrategyWithBound: LocationTextExtractionStrategy
        {
            private TextBound currentBlock = null;
            private TextChunk prevChunk = null;

            private FieldInfo _gsField;

            /// <summary>
            /// Reads the non-public "gs" field of TextRenderInfo by reflection to get the font
            /// size. The FieldInfo is looked up once per strategy instance.
            /// </summary>
            private FieldInfo GetGsField()
            {
                if (_gsField == null)
                {
                    _gsField = typeof(TextRenderInfo).GetField("gs", BindingFlags.NonPublic | BindingFlags.Instance);
                }
                return _gsField;
            }
            public override void RenderText(TextRenderInfo renderInfo)
            {
                base.RenderText(renderInfo);

                var startPoint = renderInfo.GetDescentLine().GetStartPoint();
                var endPoint = renderInfo.GetAscentLine().GetEndPoint();
                // The rectangle runs from the descent line's start (left, bottom) to the ascent
                // line's end (right, top), in the order left, top, right, bottom.
                var rect = new RealCordRect(startPoint[Vector.I1], endPoint[Vector.I2], endPoint[Vector.I1], startPoint[Vector.I2]);
                GraphicsState gs = (GraphicsState)GetGsField().GetValue(renderInfo);
                TextBound bound = new TextBound(rect, renderInfo.GetText(), renderInfo.GetFont(), gs.GetFontSize());

                LineSegment segment = renderInfo.GetBaseline();
                // The chunk is built only to compare baselines with the previous piece through
                // SameLine.
                var chunk = new TextChunk(renderInfo.GetText(), segment.GetStartPoint(), segment.GetEndPoint(), renderInfo.GetSingleSpaceWidth());

                // Pieces are compared in rendering order, so text on one line that is drawn out of
                // sequence produces separate bounds.
                if (currentBlock == null || !chunk.SameLine(prevChunk))
                {
                    lineBounds.Add(bound);
                    currentBlock = bound;
                }
                else
                {
                    currentBlock.Merge(bound);
                }
                prevChunk = chunk;
            }

            /// <summary>
            /// The merged lines of the page, in the order each line was first drawn.
            /// </summary>
            private readonly List<TextBound> lineBounds = new List<TextBound>();
            public IReadOnlyList<TextBound> FilterTextBounds(Func<string, bool> filter)
            {
                return lineBounds.Where(x => filter(x.Text)).ToList();
            }
            public TextBound GetOne<TSort>(Func<string, bool> filter, Func<TextBound, TSort> order = null)
            {
                if (order != null)
                {
                    return lineBounds.OrderBy(order).FirstOrDefault(x => filter(x.Text));
                }
                return lineBounds.FirstOrDefault(x => filter(x.Text));
            }
        }
    }

    /// <summary>
    /// A rectangle with its text, plus the font and size needed to measure parts of that text. Once
    /// merged, it also keeps the pieces it was built from, so widths can be measured piece by
    /// piece.
    /// </summary>
    public class TextBound
    {
        private iTextSharp.text.pdf.BaseFont _font;
        private float _fontSize;
        public TextBound(RealCordRect rect, string text, iTextSharp.text.pdf.BaseFont font, float fontSize)
        {
            this.Rect = rect;
            this.Text = text;
            this._font = font;
            this._fontSize = fontSize;
        }
        /// <summary>
        /// The copy takes the rectangle, text, font and size but not the merged pieces.
        /// </summary>
        public TextBound(TextBound another): this(another.Rect, another.Text, another._font, another._fontSize) { }
        public RealCordRect Rect { get; private set; }
        public string Text { get; private set; }

        private List<TextBound> _children;
        /// <summary>
        /// On the first merge, the bound's own state before the merge is saved as the first child.
        /// This way the children always spell out Text in order. The texts are joined with no
        /// separator, and the rectangle is combined through RealCordRect.Merge.
        /// </summary>
        public void Merge(TextBound another)
        {
            if (_children == null)
            {
                _children = new List<TextBound>
                {
                    new TextBound(Rect, Text, _font, _fontSize),
                };
            }

            _children.Add(another);
            this.Text += another.Text;

            this.Rect = this.Rect.Merge(another.Rect);
        }

        /// <summary>
        /// Converts to top-left-origin coordinates. Example: with pageHeight 842, Top 700, Bottom
        /// 688 and Left 50, the result is x 50, y 142, height 12.
        /// </summary>
        public RectangleF GetDeviceCordinalRect(float pageHeight)
        {
            return new RectangleF(
                Rect.Left,
                pageHeight - Rect.Top,
                Rect.Right - Rect.Left,
                Rect.Top - Rect.Bottom);
        }

        /// <summary>
        /// A length of zero or less counts from the end. Example: Text "ABCDE", start 1, length -1
        /// gives -1 + 4 = 3, which is "BCD". The rectangle shrinks by the measured width of the
        /// characters cut on each side. The returned bound carries no font, size or children.
        /// </summary>
        public TextBound Subbound(int start, int length)
        {
            if (length <= 0) length += Text.Length - start;
            if (start + length > Text.Length) length = Text.Length - start;

            float leftSpace, rightSpace;
            string newText = Text.Substring(start, length);
            if (_children == null)
            {
                // With no pieces, both cut-off parts are measured with this bound's own font and
                // size.
                leftSpace = start == 0 ? 0f : _font.GetWidthPoint(Text.Substring(0, start), _fontSize);
                rightSpace = (start + length) >= Text.Length ? 0f : _font.GetWidthPoint(Text.Substring(start + length), _fontSize);
            }
            else
            {
                TextBound child;
                int childRight;
                int right;

                int leftCounter = 0;
                int rightCounter = Text.Length - start - length;

                leftSpace = 0f;
                rightSpace = 0f;

                // Children that end at or before start add their whole rectangle width. The child
                // that holds start adds the width of its prefix. Example: for children "AB" and
                // "CDE" with start 3, "AB" adds its width, then "CDE" has childRight 5 > 3, so "C"
                // is measured.
                for(int i = 0; i < _children.Count; i++)
                {
                    child = _children[i];
                    childRight = leftCounter + child.Text.Length;

                    leftSpace += childRight > start
                        ? child._font.GetWidthPoint(child.Text.Substring(0, child.Text.Length - (childRight - start)), child._fontSize)
                        : child.Rect.Right - child.Rect.Left;

                    if (childRight >= start) break;
                    leftCounter = childRight;
                }

                leftCounter = 0;
                // Mirrors the left walk from the last child. rightCounter is the number of
                // characters cut from the end.
                for (int i = _children.Count - 1; i >= 0; i--)
                {
                    child = _children[i];
                    childRight = leftCounter + child.Text.Length;

                    rightSpace += childRight > rightCounter
                        ? child._font.GetWidthPoint(child.Text.Substring(childRight - rightCounter), child._fontSize)
                        : child.Rect.Right - child.Rect.Left;

                    if (childRight >= rightCounter) break;
                    leftCounter = childRight;
                }
            }

            return new TextBound(new RealCordRect(Rect.Left + leftSpace, Rect.Top, Rect.Right - rightSpace, Rect.Bottom), newText, null, 0);
        }

        /// <summary>
        /// Brings the number of leading padChar characters into the range [min, max], where max -1
        /// means no upper limit. Example: "   X" with min 0 and max 1 gives numChar -2 and the text
        /// " X". "X" with min 2 gives numChar 2 and the text "  X".
        /// </summary>
        public TextBound PadLeft(char padChar, int min, int max)
        {
            if (min <= 0 && max < 0) return this;

            TextBound child;
            float deltaWidth;
            // The line may sit in the finder's cache, so its children are changed only in a copy.
            var children = _children == null ? null : new List<TextBound>(_children);

            int numChar = 0;

            int leadingCount = Text.TakeWhile(x => x == padChar).Count();
            if (max > -1 && leadingCount > max) numChar -= leadingCount - max;
            if (leadingCount + numChar < min) numChar += min - (leadingCount + numChar);

            if (leadingCount + numChar < 0) numChar += leadingCount + numChar;

            if (numChar == 0) return this;

            var newText = numChar > 0 ? new string(padChar, numChar) + Text : Text.Substring(-numChar);
            // Width of the added or removed pad characters. It is negative when characters are
            // removed, so the left edge at the return moves right.
            if (_children == null)
            {
                deltaWidth = _font.GetWidthPoint(new string(padChar, Math.Abs(numChar)), _fontSize);
                if (numChar < 0) deltaWidth = -deltaWidth;
            }
            else
            {
                if (numChar > 0)
                {
                    // The pad is joined onto the first child, and that child's left edge moves out
                    // by the pad's width.
                    child = children[0];

                    var pad = new string(padChar, numChar);
                    deltaWidth = child._font.GetWidthPoint(pad, child._fontSize);

                    var newRect = new RealCordRect(child.Rect.Left - deltaWidth, child.Rect.Top, child.Rect.Right, child.Rect.Bottom);
                    var newChildText = pad + child.Text;

                    children.RemoveAt(0);
                    children.Insert(0, new TextBound(newRect, newChildText, child._font, child._fontSize));
                }
                else
                {
                    int childRight = 0, childLeft = 0, removeCount = -numChar;
                    float delta = 0f;
                    deltaWidth = 0f;
                    child = null;
                    int index = 0;
                    // Children removed in full add their rectangle width. The child where the
                    // removal ends adds only the width of its removed prefix. Example: removing 3
                    // from "  " and " AB": "  " adds its width, then " AB" has childLeft 3 - (5 -
                    // 3) = 1, so " " is measured and "AB" remains.
                    for (; index < children.Count; index++)
                    {
                        child = children[index];
                        childRight = childLeft + child.Text.Length;
                        if (childRight >= removeCount)
                        {
                            childLeft = child.Text.Length - (childRight - removeCount);
                            delta = child._font.GetWidthPoint(child.Text.Substring(0, childLeft), child._fontSize);
                            deltaWidth += delta;
                            break;
                        }
                        childLeft = childRight;

                        delta = child.Rect.Right - child.Rect.Left;
                        deltaWidth += delta;
                    }
                    deltaWidth = -deltaWidth;

                    children.RemoveRange(0, index + 1);
                    // The rest of the partly trimmed child goes back at the front, with its left
                    // edge moved right by the width just measured.
                    if (childLeft < child.Text.Length)
                    {
                        var rightText = child.Text.Substring(childLeft);
                        var rightRect = new RealCordRect(child.Rect.Left + delta, child.Rect.Top, child.Rect.Right, child.Rect.Bottom);

                        children.Insert(0, new TextBound(rightRect, rightText, child._font, child._fontSize));
                    }
                }
            }

            return new TextBound(new RealCordRect(Rect.Left - deltaWidth, Rect.Top, Rect.Right, Rect.Bottom), newText, this._font, this._fontSize)
            {
                _children = children,
            };
        }

        /// <summary>
        /// Mirrors PadLeft for the trailing padChar characters, measuring and trimming from the
        /// last child.
        /// </summary>
        public TextBound PadRight(char padChar, int min, int max)
        {
            if (min <= 0 && max < 0) return this;

            TextBound child;
            float deltaWidth;
            // The line may sit in the finder's cache, so its children are changed only in a copy.
            var children = _children == null ? null : new List<TextBound>(_children);

            int numChar = 0;

            int trailingCount = Text.Reverse().TakeWhile(x => x == padChar).Count();
            if (max > -1 && trailingCount > max) numChar -= trailingCount - max;
            if (trailingCount + numChar < min) numChar += min - (trailingCount + numChar);

            if (trailingCount + numChar < 0) numChar += trailingCount + numChar;

            if (numChar == 0) return this;

            var newText = numChar > 0 ? Text + new string(padChar, numChar) : Text.Substring(0, Text.Length + numChar);
            if (_children == null)
            {
                deltaWidth = _font.GetWidthPoint(new string(padChar, Math.Abs(numChar)), _fontSize);
                if (numChar < 0) deltaWidth = -deltaWidth;
            }
            else
            {
                if (numChar > 0)
                {
                    // The pad is joined onto the last child, and that child's right edge moves out
                    // by the pad's width.
                    child = children[children.Count - 1];

                    var pad = new string(padChar, numChar);
                    deltaWidth = child._font.GetWidthPoint(pad, child._fontSize);

                    var newRect = new RealCordRect(child.Rect.Left, child.Rect.Top, child.Rect.Right + deltaWidth, child.Rect.Bottom);
                    var newChildText = child.Text + pad;

                    children.RemoveAt(children.Count - 1);
                    children.Add(new TextBound(newRect, newChildText, child._font, child._fontSize));
                }
                else
                {
                    int childRight = 0, childLeft = 0, removeCount = -numChar;
                    float delta = 0f;
                    deltaWidth = 0f;
                    child = null;
                    int index = children.Count - 1;
                    // Walks the children from the end. childLeft ends as the number of characters
                    // removed from the child where trimming stops.
                    for (; index >= 0; index--)
                    {
                        child = children[index];
                        childRight = childLeft + child.Text.Length;
                        if (childRight >= removeCount)
                        {
                            childLeft = child.Text.Length - (childRight - removeCount);
                            delta = child._font.GetWidthPoint(child.Text.Substring(child.Text.Length - childLeft), child._fontSize);
                            deltaWidth += delta;
                            break;
                        }
                        childLeft = childRight;

                        delta = child.Rect.Right - child.Rect.Left;
                        deltaWidth += delta;
                    }
                    deltaWidth = -deltaWidth;

                    // Drops that child and every child after it. Its kept prefix is added back
                    // with its right edge pulled in by the removed suffix's width.
                    children.RemoveRange(index, children.Count - index);
                    if (childLeft < child.Text.Length)
                    {
                        var newChildText = child.Text.Substring(0, child.Text.Length - childLeft);
                        var keptRect = new RealCordRect(child.Rect.Left, child.Rect.Top, child.Rect.Right - delta, child.Rect.Bottom);

                        children.Add(new TextBound(keptRect, newChildText, child._font, child._fontSize));
                    }
                }
            }

            // Only the right edge moves.
            return new TextBound(new RealCordRect(Rect.Left, Rect.Top, Rect.Right + deltaWidth, Rect.Bottom), newText, this._font, this._fontSize)
            {
                _children = children,
            };
        }
    }

    /// <summary>
    /// A found line with its 1-based page number and page size, as handed to callers. It has no
    /// font or pieces, so it cannot measure sub-ranges itself.
    /// </summary>
    public class PagedTextBound: TextBound, IDocRect
    {
        public PagedTextBound(RealCordRect rect, string text, int page, float pageWidth = 0, float pageHeight = 0): base(rect, text, null, 0)
        {
            this.Page = page;
            this.PageWidth = pageWidth;
            this.PageHeight = pageHeight;
        }
        public PagedTextBound(TextBound another, int page, float pageWidth = 0, float pageHeight = 0): this(another.Rect, another.Text, page, pageWidth, pageHeight) { }
        public PagedTextBound(PagedTextBound another): this(another.Rect, another.Text, another.Page, another.PageWidth, another.PageHeight) { }

        public float PageWidth { get; }
        public float PageHeight { get; }
        public int Page { get; }

        /// <summary>
        /// Uses PageHeight when it is known. Otherwise it uses Rect.Top, which places the
        /// rectangle's top at y 0.
        /// </summary>
        public new RectangleF GetDeviceCordinalRect()
        {
            return this.GetDeviceCordinalRect(PageHeight > 0 ? PageHeight : Rect.Top);
        }
    }
}
