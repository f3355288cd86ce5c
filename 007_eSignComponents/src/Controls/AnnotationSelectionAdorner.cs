using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace eSign.Components.Controls
{
    /// <summary>
    ///     The adorner that gives a visible border to a selected annotation
    /// </summary>
    internal class AnnotationSelectionAdorner : Adorner
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="AnnotationSelectionAdorner" /> class.
        /// </summary>
        /// <param name="adornedElement">The adorned element.</param>
        public AnnotationSelectionAdorner(AnnotationControl adornedElement) : base(adornedElement)
        {
            // Aliased edges with device-pixel snapping keep the 1-unit corner lines sharp instead
            // of blurred across two pixels.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
        }

        /// <summary>
        ///     When overridden in a derived class, participates in rendering operations that are directed by the layout system.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // DesiredSize, not the render size, sets where the corners go, so they follow the
            // measured size of the annotation.
            Size size = AdornedElement.DesiredSize;
            Pen pen = new(Brushes.Black, 1) { LineJoin = PenLineJoin.Round };

            // Each mark is an L whose arms reach 15 units outward past the corner, so the marks
            // sit outside the element; with Width 100 the top-right arms end at (100, -15) and
            // (115, 0).
            DrawPolygonOrPolyline(drawingContext, null, pen, new[]
            {
                new Point(0, -15), new Point(0, 0), new Point(-15, 0)
            }, FillRule.Nonzero, false);

            DrawPolygonOrPolyline(drawingContext, null, pen, new[]
            {
                new Point(size.Width, -15),
                new Point(size.Width, 0), new Point(size.Width + 15, 0)
            }, FillRule.Nonzero, false);

            DrawPolygonOrPolyline(drawingContext, null, pen, new[]
            {
                new Point(-15, size.Height), new Point(0, size.Height), new Point(0, size.Height + 15)
            }, FillRule.Nonzero, false);

            DrawPolygonOrPolyline(drawingContext, null, pen, new[]
            {
                new Point(size.Width + 15, size.Height)
                , new Point(size.Width, size.Height), new Point(size.Width, size.Height + 15)
            }, FillRule.Nonzero, false);
        }

        /// <summary>
        /// Needs at least one point, since the first point starts the figure.
        /// </summary>
        private static void DrawPolygonOrPolyline(DrawingContext drawingContext, Brush brush, Pen pen, Point[] points, FillRule fill_rule, bool draw_polygon)
        {
            StreamGeometry streamGeometry = new() { FillRule = fill_rule };
            using (StreamGeometryContext geometryContext = streamGeometry.Open())
            {
                // With draw_polygon false the figure is left open, and the null brush leaves it
                // unfilled, so only the stroke shows.
                geometryContext.BeginFigure(points[0], true, draw_polygon);
                // Each segment is stroked; the remaining points follow the first in order.
                geometryContext.PolyLineTo(points.Skip(1).ToArray(), true, false);
            }
            drawingContext.DrawGeometry(brush, pen, streamGeometry);
        }
    }
}
