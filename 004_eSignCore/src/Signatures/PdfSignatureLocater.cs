/*
 * Works out where a signature box goes in a PDF, either on a chosen page or beside text matched by
 * patterns. TryFindLocation takes a source rectangle, a whole page from GetPageRect or merged text
 * matches from FindTextRect, and builds a SignaturePlacement placed relative to it and then
 * aligned to the page size. FindTextRect runs each pattern through FindPattern; if the matches are
 * incomplete or spread over pages, GetFallback picks a fallback that can override position and
 * margins, switch to a whole page, or replace the pattern list. Position and margin changes are
 * written back into the caller's SignatureAutoPosition. The wrapped PdfTextFinder is disposed only
 * when a factory method created it.
 */
using eSign.Core.Documents;
using eSign.Core.Pdf;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace eSign.Core.Signatures
{
    public class PdfSignatureLocater : IDisposable
    {
        private readonly PdfTextFinder _textFinder;
        /// <summary>
        /// True only for instances built by FromFile or FromReader, which create their own finder;
        /// a finder passed to the public constructor is left for the caller to dispose.
        /// </summary>
        private readonly bool _disposeTextFinder;
        public PdfSignatureLocater(PdfTextFinder textFinder) : this(textFinder, false)
        {
        }

        private PdfSignatureLocater(PdfTextFinder textFinder, bool disposeTxtFinder)
        {
            _textFinder = textFinder;
            _disposeTextFinder = disposeTxtFinder;
        }

        public static PdfSignatureLocater FromFile(string fileName)
        {
            return new PdfSignatureLocater(new PdfTextFinder(fileName), true);
        }

        public static PdfSignatureLocater FromReader(PdfReader reader)
        {
            return new PdfSignatureLocater(new PdfTextFinder(reader), true);
        }

        /// <summary>
        /// When no rectangle is found, the result carries only the requested size, with the page
        /// and position left at their defaults.
        /// </summary>
        public SignaturePlacement FindLocation(SignatureAutoPosition pos, float signatureWidth, float signatureHeight)
        {
            if (TryFindLocation(pos, signatureWidth, signatureHeight, out var placement))
            {
                return placement;
            }

            return new SignaturePlacement { Width = signatureWidth, Height = signatureHeight };
        }

        public bool TryFindLocation(SignatureAutoPosition pos, float signatureWidth, float signatureHeight, out SignaturePlacement placement)
        {
            // The Page method uses the full page as the anchor rectangle; any other method
            // searches the text.
            var rect = pos.Method == SignaturePositionMethod.Page ? GetPageRect(pos.Page, pos.PageOrder, _textFinder.Reader)
                : FindTextRect(_textFinder, pos);

            if (rect == null)
            {
                placement = null;
                return false;
            }

            // A page rectangle is anchored with Start and End in place of Before and After. The
            // rewrite changes the caller's pos object, so it persists if that object is reused.
            if (pos.Method == SignaturePositionMethod.Page)
            {
                if (pos.PositionX == SignatureRelativePosition.After)
                {
                    pos.PositionX = SignatureRelativePosition.End;
                }
                else if (pos.PositionX == SignatureRelativePosition.Before)
                {
                    pos.PositionX = SignatureRelativePosition.Start;
                }

                if (pos.PositionY == SignatureRelativePosition.Before)
                {
                    pos.PositionY = SignatureRelativePosition.Start;
                }
                else if (pos.PositionY == SignatureRelativePosition.After)
                {
                    pos.PositionY = SignatureRelativePosition.End;
                }
            }

            placement = new SignaturePlacement
            {
                Width = signatureWidth,
                Height = signatureHeight,
                Page = rect.Page
            };

            // The placement is positioned against the anchor in device coordinates, then
            // AdjustAlignment gets the page dimensions.
            var deviceRect = rect.GetDeviceCordinalRect();
            placement.SetRelativePosition(deviceRect, pos.PositionX, pos.PositionY, pos.MarginX, pos.MarginY);
            placement.AdjustAlignment(rect.PageWidth, rect.PageHeight);
            return true;
        }


        private IDocRect FindTextRect(PdfTextFinder textFinder, SignatureAutoPosition pos)
        {
            var patterns = pos.Patterns;
            var fallbacks = pos.Fallbacks;

            // Without patterns there is no anchor, and fallbacks are not consulted.
            if (patterns == null || patterns.Count == 0)
            {
                return null;
            }

            // One entry per pattern in the same order, null where nothing matched or the search
            // threw; fallback Index values refer to these positions.
            var bounds = patterns.Select(x => FindPattern(textFinder, x)).ToList();

            // Fallbacks are tried only when some pattern failed or the matches lie on different
            // pages.
            if (fallbacks != null && fallbacks.Count > 0 && !TextFindSuccessAll(bounds))
            {
                var fallback = GetFallback(bounds, fallbacks);

                if (fallback != null)
                {
                    // Overrides are written into pos, so the positioning in TryFindLocation uses
                    // them.
                    if (fallback.PositionX.HasValue) pos.PositionX = fallback.PositionX.Value;
                    if (fallback.PositionY.HasValue) pos.PositionY = fallback.PositionY.Value;
                    if (fallback.MarginX.HasValue) pos.MarginX = fallback.MarginX.Value;
                    if (fallback.MarginY.HasValue) pos.MarginY = fallback.MarginY.Value;

                    if (fallback.Method.HasValue)
                    {
                        if (fallback.Method.Value == SignaturePositionMethod.Page)
                        {
                            var item = bounds.FirstOrDefault(x => x != null);
                            // Without a fallback page, the page of the first successful match is
                            // used, or page 1 if none matched. Otherwise the page is clamped and
                            // ordered, so page 1 Descending in a 10-page file gives page 10.
                            var page = fallback.Page == null ? (item?.Page ?? 1) : GetAbsPageIndex(fallback.Page.Value, fallback.PageOrder ?? default, textFinder.Reader);
                            var rect = textFinder.Reader.GetPageSize(page);
                            // A whole-page rectangle running from the top-left corner (0, height)
                            // to the bottom-right corner (width, 0).
                            return new PagedTextBound(new RealCordRect(0, rect.Height, rect.Width, 0), null, page, rect.Width, rect.Height);
                        }
                    }


                    if (fallback.Patterns != null && fallback.Patterns.Count > 0)
                    {
                        // Each fallback pattern either reuses an earlier result by its Index into
                        // the original list or runs a new search.
                        bounds = fallback.Patterns.Select(x =>
                        {
                            if (x.Index != null)
                            {
                                return bounds[x.Index.Value];
                            }

                            return FindPattern(textFinder, x);
                        }).ToList();
                    }
                }
            }

            // The first non-null match is the base, and later matches on the same page are merged
            // into it. Matches on other pages are ignored. Merge changes the first match object
            // itself.
            PagedTextBound result = null;

            foreach (var b in bounds)
            {
                if (b != null)
                {
                    if (result == null)
                    {
                        result = b;
                    }
                    else
                    {
                        if (b.Page == result.Page)
                        {
                            result.Merge(b);
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }

            return result;
        }

        private AutoPositionFallback GetFallback(IReadOnlyList<PagedTextBound> bounds, IEnumerable<AutoPositionFallback> fallbacks)
        {
            // The first successful match sets the reference page for the positive Found indexes.
            var first = bounds.FirstOrDefault(x => x != null);

            return fallbacks.FirstOrDefault(x =>
            {
                // A fallback without Found conditions always qualifies, so it shadows every
                // fallback listed after it.
                if (x.Found == null)
                {
                    return true;
                }

                if (bounds.Count == 0)
                {
                    return false;
                }

                if (first == null)
                {
                    return false;
                }

                // Index 0 requires the first pattern to have matched. A positive index requires a
                // match on the reference page, while indexes past the end and negative ones are
                // ignored. With matches [A on p3, null, C on p3], Found {0,2} passes; with C on p4
                // it fails.
                foreach (var index in x.Found)
                {
                    if (index == 0)
                    {
                        if (bounds[0] == null)
                        {
                            return false;
                        }
                    }
                    else if (index > 0)
                    {
                        if (index >= bounds.Count)
                        {
                            continue;
                        }

                        if (bounds[index] == null || bounds[index].Page != first.Page)
                        {
                            return false;
                        }
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// True only when every entry is non-null and all entries share one page; an empty sequence
        /// returns true.
        /// </summary>
        private bool TextFindSuccessAll(IEnumerable<PagedTextBound> bounds)
        {
            PagedTextBound first = null;

            foreach (var item in bounds)
            {
                if (item != null)
                {
                    if (first == null)
                    {
                        first = item;
                    }
                    else if (item.Page != first.Page)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        private PagedTextBound FindPattern(PdfTextFinder textFinder, TextFindingPattern pattern)
        {
            // Any exception, such as an invalid regular expression, is turned into null and counts
            // as no match. Regex search is case-insensitive unless CaseSensitive is set, and only
            // plain-text search uses Skip and Take.
            try
            {
                if (pattern.IsRegex)
                {
                    return textFinder.FindText(new Regex(pattern.Pattern, pattern.CaseSensitive ? RegexOptions.CultureInvariant : (RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)),
                        pattern.Group, pattern.MinLeadingSpaces, pattern.MaxLeadingSpaces, pattern.MinTrailingSpaces, pattern.MaxTrailingSpaces);
                }
                else
                {
                    return textFinder.FindText(pattern.Pattern, pattern.CaseSensitive, pattern.Skip, pattern.Take,
                        pattern.MinLeadingSpaces, pattern.MaxLeadingSpaces, pattern.MinTrailingSpaces, pattern.MaxTrailingSpaces);
                }
            }
            catch
            {
                return null;
            }
        }


        private IDocRect GetPageRect(int page, PageOrder pageOrder, PdfReader reader)
        {
            var realPage = GetAbsPageIndex(page, pageOrder, reader);

            var rectangle = reader.GetPageSize(realPage);
            return new DocRect(realPage, new RealCordRect(0, rectangle.Height, rectangle.Width, 0),
                rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// The page is clamped to 1..NumberOfPages, and Descending then counts from the end. With
        /// 10 pages, page 2 Descending gives 9, and page 15 is clamped to 10 and gives 1.
        /// </summary>
        private int GetAbsPageIndex(int page, PageOrder pageOrder, PdfReader reader)
        {
            var pages = reader.NumberOfPages;

            if (page > pages)
            {
                page = pages;
            }

            if (page < 1)
            {
                page = 1;
            }

            if (pageOrder == PageOrder.Descending)
            {
                return pages - page + 1;
            }

            return page;
        }

        /// <summary>
        /// A finder passed in from outside is never disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_disposeTextFinder)
            {
                _textFinder?.Dispose();
            }
        }
    }
}
