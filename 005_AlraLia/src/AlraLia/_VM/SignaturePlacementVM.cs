/*
 * Adapts a LibESign SignaturePlacement to the base signature view model so a signature can be
 * moved and resized on a page. The position getters ask the placement for coordinates against the
 * current Page size. The setters switch the placement to left or top alignment, then call
 * AjustHAlignment or AjustVAlignment and raise change notifications. The preview bitmap is
 * rendered lazily from the signature, data and options, and it stays cached until a size change
 * clears it. SetBound resizes the placement to the measured signature and pins it to the page
 * bottom when it would run past the page.
 */
using LibESign;
using System;
using System.Windows.Media;

namespace AlraLia._VM {
    public class SignaturePlacementVM:eSign.Components.vm.SignatureVM {
        /// <summary>
        /// The constructor sets these once and they are never reassigned; the placement is mutated
        /// in place by every setter.
        /// </summary>
        Signature _signature;
        SignaturePlacement _placement;
        SignatureData _data;
        SignatureOptions _options;

        public SignaturePlacementVM(Signature signature,SignaturePlacement placement,SignatureData data, SignatureOptions options) {
            _signature = signature;
            _placement = placement;
            _data = data;
            _options = options;
        }
        public override float X {
            // Page must be set before X is read, since its width is used on every access.
            get { return _placement.GetCoordinateX(Page.PageWidth,true); }
            set {
                _placement.X = value;
                // The incoming value is treated as a left-edge coordinate, so left alignment is
                // forced before the adjustment step runs.
                if (_placement.HAlignment != HAlignment.Left) {
                    _placement.HAlignment = HAlignment.Left;
                }
                _placement.AjustHAlignment(Page.PageWidth);
                NotifyXChanged();
            }
        }
        public override float Y {
            get { return _placement.GetCoordinateY(Page.PageHeight,true); }
            set {
                _placement.Y = value;
                if (_placement.VAlignment != VAlignment.Top) {
                    _placement.VAlignment = VAlignment.Top;
                }
                _placement.AjustVAlignment(Page.PageHeight);
                NotifyYChanged();
            }
        }
        public override float Width {
            get { return _placement.Width; }
            set {
                // An unchanged width is ignored, so no notification or re-render happens.
                if (value != _placement.Width) {
                    _placement.Width = value;
                    if (_placement.HAlignment != HAlignment.Left) {
                        _placement.HAlignment = HAlignment.Left;
                        // With alignment now Left, the stored X is replaced by the coordinate the
                        // placement reports for the new width.
                        _placement.X = _placement.GetCoordinateX(Page.PageWidth, true);
                    }
                    _placement.AjustHAlignment(Page.PageWidth);
                    // Clearing the cache makes the next ImageSource read render at the new size,
                    // and the ImageSource notification prompts the view to read it.
                    _imgSource = null;
                    NotifyWidthChanged();
                    NotifyPropertyChanged("ImageSource");
                }
            }
        }
        public override float Height {
            get { return _placement.Height; }
            set {
                if (value != _placement.Height) {
                    _placement.Height = value;
                    if (_placement.VAlignment != VAlignment.Top) {
                        _placement.VAlignment = VAlignment.Top;
                        // Mirrors the width case: after switching to top alignment, the stored Y
                        // is replaced by the coordinate reported for the new height.
                        _placement.Y = _placement.GetCoordinateY(Page.PageHeight, true);
                    }
                    _placement.AjustVAlignment(Page.PageHeight);
                    _imgSource = null;
                    NotifyHeightChanged();
                    NotifyPropertyChanged("ImageSource");
                }
            }
        }

        ImageSource _imgSource;
        public override ImageSource ImageSource {
            get {
                if (_imgSource == null) {
                    float wd = Width;
                    float ht = Height;
                    // A zero or negative size yields no image and leaves the cache empty, so a
                    // later read tries again.
                    if (wd <= 0 || ht <= 0) return null;

                    // The bitmap uses the rounded sizes, so 120.6 by 40.4 gives 121 by 40 pixels,
                    // and it is tagged at 72 dpi.
                    using (var bmp = new System.Drawing.Bitmap((int)Math.Round(wd), (int)Math.Round(ht))) {
                        bmp.SetResolution(72, 72);
                        using (var g = System.Drawing.Graphics.FromImage(bmp)) {
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                            SignatureRenderer.Render(g, _signature, _data, _options,0,0, wd, ht);
                        }
                        // Only the converted ImageSource is kept in the cache; the GDI bitmap and
                        // graphics are disposed when their using blocks end.
                        _imgSource = Imaging.ImageToImageSource(bmp);
                    }
                }
                return _imgSource;
            }
            // Assignments are ignored; the image is always derived from the current size.
            set {
            }
        }
        public override void SetBound(float width,float height) {
            
            // With neither a signature nor data there is nothing to measure, so the requested size
            // is used as is. Otherwise the renderer measures within that width and height at 72
            // dpi.
            System.Drawing.SizeF mearsureSize = _signature!=null || _data != null ? SignatureRenderer.MeasureSignature(_signature, _data, _options, width, height, 72) : new System.Drawing.SizeF(width,height);

            // An invalid measured size leaves the placement untouched.
            if (!SignatureRenderer.IsValidSize(mearsureSize.Width,mearsureSize.Height)) return;
            if (mearsureSize.Width != _placement.Width || mearsureSize.Height != _placement.Height) {
                if (mearsureSize.Width != _placement.Width) {
                    _placement.Width = mearsureSize.Width;
                    NotifyWidthChanged();
                }
                // The top is read before the height changes so that any movement can be detected
                // afterwards.
                float oldTop = 0;
                if (Page != null) {
                    oldTop = _placement.GetCoordinateY(Page.PageHeight, true);
                }
                if (mearsureSize.Height != _placement.Height) {
                    _placement.Height = mearsureSize.Height;
                    NotifyHeightChanged();
                }
                if (Page != null) {
                    // If the box would extend past the page, it is pinned to the bottom with no
                    // offset. Example: page height 800, old top 700 and new height 150 give 850,
                    // so VAlignment becomes Bottom and Y becomes 0.
                    if (oldTop + _placement.Height > Page.PageHeight) {
                        _placement.Y = 0;
                        _placement.VAlignment = VAlignment.Bottom;
                    }
                    float y = _placement.GetCoordinateY(Page.PageHeight, true);

                    // Y is announced only when the recomputed top differs from the one read before
                    // the resize.
                    if (y != oldTop) {
                        NotifyYChanged();
                    }
                }
                _imgSource = null;
                NotifyPropertyChanged("ImageSource");
            }
        }

        public override void SetPage(int page, bool ascending = true) {
            // Callers pass a zero-based page and the placement stores it one-based, so 0 becomes
            // 1.
            _placement.Page = page + 1;
            _placement.PageCountDirection = ascending ? PageCountDirection.AcsendingOrder : PageCountDirection.DescendingOrder;
        }

        public override int GetActualPage(int numberOfPage) {
            if (_placement != null) {
              // The placement resolves its page against the given page count. With no placement, 0
              // is returned.
              return _placement.GetActivePageIndex(numberOfPage);
            }
            return 0;
        }
    }
}
