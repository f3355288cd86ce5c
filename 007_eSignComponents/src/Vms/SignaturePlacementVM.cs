/*
 * Positions a signature on a PDF page by combining a SignaturePlacement, which holds the page,
 * coordinates, size and alignment, with the appearance, signing data and options used to draw it.
 * The coordinate and size setters turn any alignment into Near at an explicit position and then
 * adjust against the size of the base class's Page. ImageSource draws the signature lazily at the
 * placement size and caches it until a size change clears it. SetPage and GetActualPage convert
 * between zero-based page indices and the placement's one-based numbers.
 */
using System;
using eSign.Components.Helpers;
using eSign.Core.Signatures;
using Color = System.Windows.Media.Color;

namespace eSign.Components.Vms
{
    public class SignaturePlacementVM : SignatureVM
    {
        private SignaturePlacement _placement;
        private SignatureData _data;
        private SignatureOptions _options;
        private System.Windows.Media.ImageSource _imgSource;

        public SignaturePlacementVM(
            Signature signature, SignaturePlacement placement, SignatureData data, SignatureOptions options)
        {
            Signature = signature;
            _placement = placement;
            _data = data;
            _options = options;
        }

        public override int PageIndex
        {
            get
            {
                // Exposes the placement's page number as stored, without the conversion that
                // SetPage applies; with no placement it reports 1.
                if (_placement != null)
                {
                    return _placement.Page;
                }
                return 1;
            }
            set
            {
                if (_placement != null)
                {
                    _placement.Page = value;
                }
            }
        }

        public override float X
        {
            get
            {
                // Resolves the stored position and alignment into an absolute coordinate against
                // the current page width, so an aligned placement still reads as a plain X.
                return _placement.GetCoordinateX(Page.PageWidth, true);
            }
            set
            {
                // A position set by hand replaces any alignment, so the alignment is set to
                // Near before being adjusted to the page width.
                _placement.X = value;
                if (_placement.HAlignment != Alignment.Near)
                {
                    _placement.HAlignment = Alignment.Near;
                }
                _placement.AdjustHAlignment(Page.PageWidth);
                NotifyXChanged();
            }
        }

        public override float Y
        {
            get
            {
                return _placement.GetCoordinateY(Page.PageHeight, true);
            }
            set
            {
                // Mirrors the X setter on the vertical axis: the value becomes a Near-aligned Y
                // adjusted against the page height.
                _placement.Y = value;
                if (_placement.VAlignment != Alignment.Near)
                {
                    _placement.VAlignment = Alignment.Near;
                }
                _placement.AdjustVAlignment(Page.PageHeight);
                NotifyYChanged();
            }
        }

        public override float Width
        {
            get
            {
                return _placement?.Width ?? 0;
            }
            set
            {
                // Only a real change touches the placement, so repeated sets with the same width
                // keep the cached image.
                if (value != _placement.Width)
                {
                    _placement.Width = value;
                    // While aligned, X is first resolved to its current absolute value. This way,
                    // switching the alignment to Near does not move the box when its width
                    // changes.
                    if (_placement.HAlignment != Alignment.Near)
                    {
                        _placement.X = _placement.GetCoordinateX(Page.PageWidth, true);
                        _placement.HAlignment = Alignment.Near;
                    }
                    _placement.AdjustHAlignment(Page.PageWidth);
                    // Clearing the cache makes the next ImageSource read draw at the new width,
                    // and the ImageSource notification prompts bound views to ask for it.
                    _imgSource = null;
                    NotifyWidthChanged();
                    NotifyPropertyChanged(nameof(ImageSource));
                }
            }
        }

        public override float Height
        {
            get
            {
                return _placement?.Height ?? 0;
            }
            set
            {
                // Follows the same steps as the Width setter on the vertical axis: Y is resolved
                // to its absolute value before the alignment becomes Near, so the box stays in
                // place while its height changes.
                if (value != _placement.Height)
                {
                    _placement.Height = value;
                    if (_placement.VAlignment != Alignment.Near)
                    {
                        _placement.Y = _placement.GetCoordinateY(Page.PageHeight, true);
                        _placement.VAlignment = Alignment.Near;
                    }
                    _placement.AdjustVAlignment(Page.PageHeight);
                    _imgSource = null;
                    NotifyHeightChanged();
                    NotifyPropertyChanged(nameof(ImageSource));
                }
            }
        }

        public override System.Windows.Media.ImageSource ImageSource
        {
            get
            {
                if (_imgSource == null)
                {
                    var width = Width;
                    var height = Height;
                    // A zero or negative size returns null without caching anything, so the check
                    // repeats on every read until a usable size is set. With no placement, both
                    // sizes are 0.
                    if (width <= 0 || height <= 0)
                    {
                        return null;
                    }

                    // Pixel dimensions are rounded from the float size; for example, 120.4 by 40.6
                    // becomes a 120 by 41 bitmap. Its resolution is then set to the document DPI
                    // before drawing.
                    using (var bmp = new System.Drawing.Bitmap(
                        (int)Math.Round(width), (int)Math.Round(height)))
                    {
                        bmp.SetResolution(Dpis.Document, Dpis.Document);
                        using (var g = System.Drawing.Graphics.FromImage(bmp))
                        {
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                            // Draws from the origin over the unrounded width and height, using the
                            // signing data and options given to the constructor.
                            SignatureRenderer.Render(g, Signature, _data, _options, 0, 0, width, height);
                        }

                        // The converted image is kept in _imgSource, and the bitmap and Graphics
                        // are disposed when their using blocks end.
                        _imgSource = Imaging.ImageToImageSource(bmp);
                    }
                }

                return _imgSource;
            }
            set
            {
                // A value set here is returned until a size change or SetBound clears it.
                _imgSource = value;
            }
        }

        public override void SetBound(float width, float height)
        {
            // The size is measured from the signature content at SignaturePlacement.Resolution
            // when there is a signature or signing data; otherwise the requested width and height
            // are used unchanged.
            var size = Signature != null || _data != null ?
                    SignatureRenderer.MeasureSignature(Signature, _data, _options, width, height, SignaturePlacement.Resolution) : new System.Drawing.SizeF(width, height);

            // An invalid size leaves the placement and the cached image untouched.
            if (!SignatureRenderer.IsValidSize(size.Width, size.Height))
            {
                return;
            }
            

            if (_placement == null)
            {
                return;
            }

            if (size.Width != _placement.Width || size.Height != _placement.Height)
            {
                //resize based on the measured size
                if (size.Width != _placement.Width)
                {
                    _placement.Width = size.Width;
                    NotifyWidthChanged();
                }
                // The absolute Y is taken before the height changes so the code can later tell
                // whether the box moved, since with a non-Near vertical alignment a new height can
                // shift the resolved position. Without a page it stays 0.
                var y = 0.0f;
                if (Page != null)
                {
                     y = _placement.GetCoordinateY(Page.PageHeight, true);
                }
                if (size.Height != _placement.Height)
                {
                    _placement.Height = size.Height;
                    NotifyHeightChanged();
                }
                if (Page != null)
                {
                    //move to the bottom when the new height overflows the page
                    if (y + _placement.Height > Page.PageHeight)
                    {
                        // For example, on a page 842 high, a box at y 800 that grows to height 60
                        // would end at 860, so Y is zeroed and the alignment set to Far.
                        _placement.Y = 0;
                        _placement.VAlignment = Alignment.Far;
                    }

                    // Y is announced only if the resolved coordinate differs from the one recorded
                    // before resizing.
                    if (_placement.GetCoordinateY(Page.PageHeight, true) != y)
                    {
                        NotifyYChanged();
                    }
                }
                
                _imgSource = null;
                NotifyPropertyChanged(nameof(ImageSource));
            }
        }

        public override void SetPage(int page, bool ascending = true)
        {
            // The zero-based index from the page views becomes the placement's one-based number,
            // so SetPage(0) stores page 1. ascending selects PageOrder.Ascending, otherwise
            // Descending.
            _placement.Page = page + 1;
            _placement.PageCountDirection = ascending ? PageOrder.Ascending : PageOrder.Descending;
        }

        public override int GetActualPage(int numberOfPage)
        {
            if (_placement != null)
            {
                // The placement's one-based result for the given page count is turned back into a
                // zero-based index for the page list; with no placement, index 0 is used.
                return _placement.GetActualPageIndex(numberOfPage) - 1;
            }
            return 0;
        }
    }
}
