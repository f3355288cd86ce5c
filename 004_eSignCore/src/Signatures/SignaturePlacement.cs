/*
 * Describes where a signature box sits on a page. It holds a page number of at least 1 that may
 * count back from the last page, a box offset and size stored in Resolution units, and a per-axis
 * alignment saying whether the offset is taken from the near or the far page edge. SetValue
 * converts caller values into those units. The Adjust methods re-anchor each axis to whichever
 * edge is closer, and SetRelativePosition places the box against another rectangle. The coordinate
 * queries pass the stored values and alignments to CoordinateHelpers to get positions on the page.
 */
using System;
using System.Drawing;

namespace eSign.Core.Signatures
{
    public class SignaturePlacement
    {
        /// <summary>
        /// Unit resolution for X, Y, Width and Height. SetValue converts into it, and the
        /// coordinate helpers receive it as both the source and the target resolution.
        /// </summary>
        public const float Resolution = 72;
        private int _page;

        /// <summary>
        /// New placements start on page 1 with a 150 by 50 box at offset 0,0.
        /// </summary>
        public SignaturePlacement()
        {
            _page = 1;
            Width = 150;
            Height = 50;
        }

        public int Page
        {
            get { return _page; }
            set
            {
                // Zero and negative pages are coerced to 1, so Page always holds a value of at
                // least 1.
                if (value <= 0)
                {
                    value = 1;
                }
                if (_page != value)
                {
                    _page = value;
                }
            }
        }

        /// <summary>
        /// Descending makes Page count back from the last page; GetActualPageIndex applies this.
        /// </summary>
        public PageOrder PageCountDirection { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public Alignment HAlignment { get; set; }

        public Alignment VAlignment { get; set; }

        /// <summary>
        /// Converts every dimension from the caller's resolution into Resolution before storing it.
        /// </summary>
        public void SetValue(float x, float y, float width, float height, Alignment hAlign, Alignment vAlign, float resolution = Resolution)
        {
            X = Dpis.Convert(x, resolution, Resolution);
            Y = Dpis.Convert(y, resolution, Resolution);
            Width = Dpis.Convert(width, resolution, Resolution);
            Height = Dpis.Convert(height, resolution, Resolution);
            HAlignment = hAlign;
            VAlignment = vAlign;
        }

        /// <summary>
        /// Same as the other overload, but both alignments are reset to Near, so the offsets are
        /// measured from the near edges.
        /// </summary>
        public void SetValue(float x, float y, float width, float height, float resolution = Resolution)
        {
            X = Dpis.Convert(x, resolution, Resolution);
            Y = Dpis.Convert(y, resolution, Resolution);
            Width = Dpis.Convert(width, resolution, Resolution);
            Height = Dpis.Convert(height, resolution, Resolution);
            HAlignment = Alignment.Near;
            VAlignment = Alignment.Near;
        }

        public PointF GetCoordinates(float pageWidth, float pageHeight, bool useDeviceCord = false)
        {
            return CoordinateHelpers.GetCoordinates(X, Y, Width, Height, HAlignment, VAlignment, pageWidth, pageHeight, useDeviceCord, Resolution, Resolution);
        }

        public float GetCoordinateX(float pageWidth, bool useDeviceCoord = false)
        {
            return CoordinateHelpers.GetCoordinateX(X, Width, HAlignment, pageWidth, useDeviceCoord, Resolution, Resolution);
        }

        public float GetCoordinateY(float pageHeight, bool useDeviceCoord = false)
        {
            return CoordinateHelpers.GetCoordinateY(Y, Height, VAlignment, pageHeight, useDeviceCoord, Resolution, Resolution);
        }

        /// <summary>
        /// Each axis is handled on its own, so the order of the two calls does not change the
        /// result.
        /// </summary>
        public void AdjustAlignment(float pageWidth, float pageHeight)
        {
            AdjustHAlignment(pageWidth);
            AdjustVAlignment(pageHeight);
        }

        public void AdjustHAlignment(float pageWidth)
        {
            // With Near, X is the gap to the near edge and pageWidth-(X+Width) is the gap to the
            // far edge. When the far gap is smaller, the box switches to Far and X becomes that
            // gap, so the box stays in the same spot. Example: page 600, X 400, Width 150 gives a
            // far gap of 50, which is less than 400, so HAlignment becomes Far and X becomes 50.
            if (HAlignment == Alignment.Near)
            {
                if (pageWidth - (X + Width) < X)
                {
                    HAlignment = Alignment.Far;
                    X = pageWidth - (X + Width);
                }
            }
            else
            {
                // With Far, X is the far gap, so the same expression yields the near gap. Because
                // this test uses <= while the Near branch uses <, equal gaps settle on Near from
                // either side. Example: page 600, X 300, Width 150 gives 150 <= 300, so the box
                // becomes Near with X 150.
                if (pageWidth - (X + Width) <= X)
                {
                    HAlignment = Alignment.Near;
                    X = pageWidth - (X + Width);
                }
            }
        }

        public void AdjustVAlignment(float pageHeight)
        {
            // Same rule on the vertical axis using Y and Height.
            if (VAlignment == Alignment.Near)
            {
                if (pageHeight - (Y + Height) < Y)
                {
                    VAlignment = Alignment.Far;
                    Y = pageHeight - (Y + Height);
                }
            }
            else
            {
                if (pageHeight - (Y + Height) <= Y)
                {
                    VAlignment = Alignment.Near;
                    Y = pageHeight - (Y + Height);
                }
            }
        }

        public void SetRelativePosition(RectangleF rect, SignatureRelativePosition posX, SignatureRelativePosition posY, float marginX = 0, float marginY = 0)
        {
            // Both alignments become Near because the X and Y computed below are absolute offsets
            // derived from rect's Left and Top.
            HAlignment = Alignment.Near;
            VAlignment = Alignment.Near;
            X = GetRelativeCord(Width, rect.Left, rect.Width, posX, marginX);
            Y = GetRelativeCord(Height, rect.Top, rect.Height, posY, marginY);
        }

        private float GetRelativeCord(float dimension, float baseCord, float baseDimension, SignatureRelativePosition pos, float margin)
        {
            // Example with rect Left 100, Width 200, box 150 and margin 10: Before gives -60,
            // Start 110, Center 135, End 140, After 310. Center adds the margin on one side only,
            // and unknown values behave like After.
            switch (pos)
            {
                case SignatureRelativePosition.Before:
                    return baseCord - dimension - margin;
                case SignatureRelativePosition.Start:
                    return baseCord + margin;
                case SignatureRelativePosition.Center:
                    return baseCord + margin + (baseDimension - dimension) / 2;
                case SignatureRelativePosition.End:
                    return baseCord + baseDimension - dimension - margin;
                case SignatureRelativePosition.After:
                default:
                    return baseCord + baseDimension + margin;
            }
        }

        public int GetActualPageIndex(int numberOfPages)
        {
            // Descending maps Page to its mirror, then the result is clamped to 1..numberOfPages.
            // Example with 10 pages: Descending Page 1 gives 10, Descending Page 12 gives -1 and
            // is clamped to 1, and Ascending Page 12 is clamped to 10.
            int index = PageCountDirection == PageOrder.Descending ? numberOfPages + 1 - Page : Page;
            if (index > numberOfPages)
            {
                index = numberOfPages;
            }
            if (index <= 0)
            {
                index = 1;
            }
            return index;
        }

        public SignaturePlacement Clone()
        {
            // Page is copied through its setter, which leaves the value unchanged because the
            // source already holds at least 1.
            return new SignaturePlacement
            {
                Page = Page,
                PageCountDirection = PageCountDirection,
                X = X,
                Y = Y,
                Width = Width,
                Height = Height,
                HAlignment = HAlignment,
                VAlignment = VAlignment
            };
        }
    }
}
