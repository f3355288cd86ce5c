/*
 * Handles mouse input on one rendered PDF page: placing the signature box by a click or a
 * drag-selected rectangle, moving it and resizing it sideways with thumbs, and dropping text
 * annotations. Pointer positions are read in image pixels, converted from screen to document units
 * with Dpis.Convert, and divided by the view model's zoom before being written to the signature.
 * During a thumb drag the box grid's Margin and Width are set locally for live feedback; the
 * bindings are saved at DragStarted and restored at DragCompleted so the grid follows the
 * signature view model again. All clamping goes through CalcPosH.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using eSign.Components.Vms;
using static eSign.Core.Log;
using eSign.Core.Pdf;
using System.ComponentModel;
using System.Windows.Media;

namespace eSign.Components.Views
{
    /// <summary>
    /// Interaction logic for PdfPageView.xaml
    /// </summary>
    internal partial class PdfPageView : Border, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event SignatureDragEventHandler SignatureDraging;
        /// <summary>
        /// Raises SignatureDraging with the given offsets when there are subscribers.
        /// </summary>
        private void FireSignatureDraging(float dx, float dy)
        {
            if (SignatureDraging != null) SignatureDraging.Invoke(this, new SignatureDragEventArgs(dx, dy));
        }

        /// <summary>
        /// Minimum signature width in document units; the thumb DragDelta handlers turn it into
        /// screen pixels at the current zoom.
        /// </summary>
        private const float MIN_SGN_WIDTH = 50;
        /// <summary>
        /// A drag-selected rectangle that is narrower or shorter than these, in image pixels after
        /// clipping, is handled like a click.
        /// </summary>
        private const float MIN_SB_WIDTH = 10;
        private const float MIN_SB_HEIGHT = 10;

        /// <summary>
        /// Saved at thumb DragStarted because assigning grid.Margin or grid.Width during the drag
        /// replaces the binding, which DragCompleted puts back.
        /// </summary>
        private Binding _sgnMarginBinding;
        private Binding _sgnWidthBinding;

        private bool _dragSelect;
        /// <summary>
        /// Drag anchor in img coordinates, set by Page_DragStarted and used by Page_DragDelta and
        /// Page_DragCompleted.
        /// </summary>
        private double _dragStartX;
        private double _dragStartY;
        /// <summary>
        /// Backing fields of the selection rectangle, in img coordinates.
        /// </summary>
        private double _sx;
        private double _sy;
        private double _sw;
        private double _sh;
        public PdfPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when DataContext is not a PdfPageVM.
        /// </summary>
        public PdfPageVM PageVm { get { return DataContext as PdfPageVM; } }

        public bool DragSelect
        {
            get { return _dragSelect; }
            set
            {
                if (value != _dragSelect)
                {
                    _dragSelect = value;
                    NotifyPropertyChanged("DragSelect");
                }
            }
        }

        public double SelectionX
        {
            get { return _sx; }
            set
            {
                if (value != _sx)
                {
                    _sx = value;
                    NotifyPropertyChanged("SelectionX");
                }
            }
        }

        public double SelectionY
        {
            get { return _sy; }
            set
            {
                if (value != _sy)
                {
                    _sy = value;
                    NotifyPropertyChanged("SelectionY");
                }
            }
        }

        public double SelectionWidth
        {
            get { return _sw; }
            set
            {
                if (value != _sw)
                {
                    _sw = value;
                    NotifyPropertyChanged("SelectionWidth");
                }
            }
        }

        public double SelectionHeight
        {
            get { return _sh; }
            set
            {
                if (value != _sh)
                {
                    _sh = value;
                    NotifyPropertyChanged("SelectionHeight");
                }
            }
        }

        /// <summary>
        /// The mode is kept on the parent document view model; with no page view model it reads as
        /// Pointer.
        /// </summary>
        private CursorMode CursorMode
        {
            get
            {
                var vm = PageVm;
                if (vm != null) return vm.ParentContext.CursorMode;
                return CursorMode.Pointer;
            }
        }

        //
        // Page
        //

        private void Page_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (CursorMode != CursorMode.Signature) return;

            var vm = (PdfPageVM)DataContext;
            // The anchor is taken in image coordinates, for a click as well as a drag-select.
            var p = Mouse.GetPosition(img);
            _dragStartX = p.X;
            _dragStartY = p.Y;
            // The document's DragSelect flag decides whether a drag draws a rectangle or only
            // moves the drop point.
            if (vm != null && vm.Document.DragSelect)
            {
                // The selection starts as a zero-size box at the press point.
                SelectionX = p.X;
                SelectionY = p.Y;
                SelectionWidth = 0;
                SelectionHeight = 0;
                DragSelect = true;
            }
        }

        private void Page_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (CursorMode != CursorMode.Signature) return;

            // The DragDelta change is measured from where the drag started, so adding it to the
            // anchor gives the current point; min/max make the box valid in any direction.
            // Example: anchor (100, 80), change (-30, 20) gives X 70, Y 80, W 30, H 20.
            var ex = _dragStartX + e.HorizontalChange;
            var ey = _dragStartY + e.VerticalChange;
            var minX = Math.Min(ex, _dragStartX);
            var maxX = Math.Max(ex, _dragStartX);
            var minY = Math.Min(ey, _dragStartY);
            var maxY = Math.Max(ey, _dragStartY);

            SelectionX = minX;
            SelectionY = minY;
            SelectionWidth = maxX - minX;
            SelectionHeight = maxY - minY;
        }

        private void Page_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The flag is read before it is cleared, so the rubber band is hidden even outside
            // signature mode while the branch below still knows a rectangle was drawn.
            var dragSelect = DragSelect;
            if (DragSelect) DragSelect = false;

            if (CursorMode != CursorMode.Signature) return;

            var vm = (PdfPageVM)DataContext;
            if (vm == null) return;

            // If the signature belongs to another page, it is moved to this page and shown first;
            // the check is repeated after the move.
            if (vm.Signature == null && vm.Document.Signature != null)
            {
                vm.Document.Signature.SetPage(vm.Page, true);
                vm.Document.ShowSignature();
            }
            if (vm.Signature == null) return;

            double x, y, w, h;
            bool clicked;
            if (dragSelect)
            {
                x = SelectionX;
                y = SelectionY;
                w = SelectionWidth;
                h = SelectionHeight;

                // Clips the rectangle to the image: right and bottom are trimmed, a negative left
                // or top is moved to 0 and the size shrinks by the overshoot. Example: x -15, w 60
                // gives x 0, w 45.
                if (x + w > img.ActualWidth) w = img.ActualWidth - x;
                if (y + h > img.ActualHeight) h = img.ActualHeight - y;
                if (x < 0)
                {
                    var dx = x;
                    x = 0;
                    w += dx;
                }
                if (y < 0)
                {
                    var dy = y;
                    y = 0;
                    h += dy;
                }
                clicked = w < MIN_SB_WIDTH || h < MIN_SB_HEIGHT;
            }
            else
            {
                // Without a rectangle, the release point is used with zero size.
                x = _dragStartX + e.HorizontalChange;
                y = _dragStartY + e.VerticalChange;
                w = 0;
                h = 0;
                clicked = true;
            }

            // Screen pixels become document units, then the zoom is divided out; the centering
            // below reads Width and Height after SetBound.
            var r = 1 / vm.Zoom;
            vm.Signature.SetBound((float)(Dpis.Convert((float)w, Dpis.Screen, Dpis.Document) * r), (float)(Dpis.Convert((float)h, Dpis.Screen, Dpis.Document) * r));

            var sx = Dpis.Convert((float)x, Dpis.Screen, Dpis.Document) * r;
            var sy = Dpis.Convert((float)y, Dpis.Screen, Dpis.Document) * r;
            // A click centers the box on the point instead of using it as the top-left corner.
            if (clicked)
            {
                sx -= vm.Signature.Width / 2;
                sy -= vm.Signature.Height / 2;
            }

            // Right and bottom are clamped first and left and top last, so a box larger than the
            // page ends up at 0.
            if (sx + vm.Signature.Width > vm.PageWidth) sx = vm.PageWidth - vm.Signature.Width;
            if (sy + vm.Signature.Height > vm.PageHeight) sy = vm.PageHeight - vm.Signature.Height;

            if (sx < 0) sx = 0;
            if (sy < 0) sy = 0;

            vm.Signature.X = (float)sx;
            vm.Signature.Y = (float)sy;
        }

        /// <summary>
        /// In annotation mode a press creates a note at the pointer, selects it and switches back
        /// to Pointer; marking the event handled stops further handling of this press. In any other
        /// mode the press clears the annotation selection.
        /// </summary>
        private void Page_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CursorMode == CursorMode.Annotation)
            {
                // Position is taken relative to this border and rounded to a device pixel before
                // conversion to document units.
                var p = Dpis.RoundToDevicePixel(e.GetPosition(this), this);
                var ann = new PdfAnnotation() { 
                    Text = "Nhập ghi chú",
                    Left = Dpis.Convert(p.X, Dpis.Screen, Dpis.Document),
                    Top = Dpis.Convert(p.Y, Dpis.Screen, Dpis.Document),
                    FontSize = 14,
                    Color = 0xFF0070C0u};
                PageVm.AddAnnotation(ann);
                PageVm.SelectAnnotation(ann);
                PageVm.ParentContext.CursorMode = CursorMode.Pointer;
                e.Handled = true;
            }
            else
            {
                PageVm.SelectAnnotation(null);
            }
        }

        //
        // Signature
        //

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // The thumb's parent grid is the signature box.
            var grid = (Grid)((Thumb)sender).Parent;
            _sgnMarginBinding = BindingOperations.GetBinding(grid, Grid.MarginProperty);
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var grid = (Grid)((Thumb)sender).Parent;
            double x, y;
            // The live move keeps the box inside the image: the left edge may range from 0 to
            // image width minus box width, and the same for top.
            CalcPos(grid.Margin.Left, grid.Margin.Top, 0, 0, img.ActualWidth - grid.ActualWidth, img.ActualHeight - grid.ActualHeight, e.HorizontalChange, e.VerticalChange, out x, out y);
            grid.Margin = new Thickness(x, y, 0, 0);

        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var grid = (Grid)((Thumb)sender).Parent;

            // The total drag change is converted to document units and applied to the view model,
            // clamped to the page; restoring the binding then snaps the grid to the stored values.
            var vm = (PdfPageVM)DataContext;
            if (vm != null && vm.Signature != null)
            {
                var sgn = vm.Signature;
                var r = 1 / vm.Zoom;

                var dx = Dpis.Convert((float)e.HorizontalChange, Dpis.Screen, Dpis.Document) * r;
                var dy = Dpis.Convert((float)e.VerticalChange, Dpis.Screen, Dpis.Document) * r;

                double x, y;
                CalcPos(sgn.X, sgn.Y, 0, 0, vm.PageWidth - sgn.Width, vm.PageHeight - sgn.Height, dx, dy, out x, out y);

                sgn.X = (float)x;
                sgn.Y = (float)y;
            }

            if (_sgnMarginBinding != null) BindingOperations.SetBinding(grid, Grid.MarginProperty, _sgnMarginBinding);
        }

        private void ThumbW_DragStarted(object sender, DragStartedEventArgs e)
        {
            var grid = (Grid)((Thumb)sender).Parent;
            _sgnMarginBinding = BindingOperations.GetBinding(grid, Grid.MarginProperty);
            _sgnWidthBinding = BindingOperations.GetBinding(grid, Grid.WidthProperty);
        }

        private void ThumbW_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var grid = (Grid)((Thumb)sender).Parent;
            var vm = (PdfPageVM)DataContext;
            double x, dx;
            // The left edge may move from 0 up to the right edge minus the minimum width; the
            // width changes by the opposite of the applied delta, so the right edge stays put.
            // Example: left 100, width 200, change -30 gives left 70, width 230.
            CalcPosH(grid.Margin.Left, 0, grid.Margin.Left + grid.ActualWidth - Dpis.Convert(MIN_SGN_WIDTH, Dpis.Document, Dpis.Screen) * vm.Zoom, e.HorizontalChange, out x, out dx);
            grid.Margin = new Thickness(x, grid.Margin.Top, 0, 0);
            grid.Width = Math.Max(0, grid.Width - dx);
        }

        private void ThumbW_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var grid = (Grid)((Thumb)sender).Parent;

            var vm = (PdfPageVM)DataContext;
            if (vm != null && vm.Signature != null)
            {
                var sgn = vm.Signature;
                var r = 1 / vm.Zoom;

                var dx = Dpis.Convert((float)e.HorizontalChange, Dpis.Screen, Dpis.Document) * r;

                double x, dw;
                // Same rule in document units; X is written after the new width.
                CalcPosH(sgn.X, 0, sgn.X + sgn.Width - MIN_SGN_WIDTH, dx, out x, out dw);

                sgn.SetBound((float)(sgn.Width - dw), sgn.Height);
                sgn.X = (float)x;
            }

            if (_sgnMarginBinding != null) BindingOperations.SetBinding(grid, Grid.MarginProperty, _sgnMarginBinding);
            if (_sgnWidthBinding != null) BindingOperations.SetBinding(grid, Grid.WidthProperty, _sgnWidthBinding);
        }

        private void ThumbE_DragStarted(object sender, DragStartedEventArgs e)
        {
            var grid = (Grid)((Thumb)sender).Parent;
            _sgnWidthBinding = BindingOperations.GetBinding(grid, Grid.WidthProperty);
        }

        private void ThumbE_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var grid = (Grid)((Thumb)sender).Parent;
            var vm = (PdfPageVM)DataContext;
            double x, dx;
            // The right edge is clamped between left plus the minimum width and the image width;
            // only the width changes.
            CalcPosH(grid.Margin.Left + grid.ActualWidth, grid.Margin.Left + Dpis.Convert(MIN_SGN_WIDTH, Dpis.Document, Dpis.Screen) * vm.Zoom, img.ActualWidth, e.HorizontalChange, out x, out dx);
            grid.Width = Math.Max(0, grid.Width + dx);
        }

        private void ThumbE_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var grid = (Grid)((Thumb)sender).Parent;

            var vm = (PdfPageVM)DataContext;
            if (vm != null && vm.Signature != null)
            {
                var sgn = vm.Signature;
                var r = 1 / vm.Zoom;

                var dx = Dpis.Convert((float)e.HorizontalChange, Dpis.Screen, Dpis.Document) * r;

                double x, dw;
                // The right edge is clamped between X plus the minimum width and the page width,
                // so X stays.
                CalcPosH(sgn.X + sgn.Width, sgn.X + MIN_SGN_WIDTH, vm.PageWidth, dx, out x, out dw);

                sgn.SetBound((float)(sgn.Width + dw), sgn.Height);
            }

            if (_sgnWidthBinding != null) BindingOperations.SetBinding(grid, Grid.WidthProperty, _sgnWidthBinding);
        }

        /// <summary>
        /// Overload for callers that do not need the deltas actually applied.
        /// </summary>
        private void CalcPos(double px, double py, double minX, double minY, double maxX, double maxY, double dx, double dy, out double x, out double y)
        {
            double d1, d2;
            CalcPos(px, py, minX, minY, maxX, maxY, dx, dy, out x, out y, out d1, out d2);
        }

        private void CalcPos(double px, double py, double minX, double minY, double maxX, double maxY, double dx, double dy, out double x, out double y, out double actualDx, out double actualDy)
        {
            CalcPosH(px, minX, maxX, dx, out x, out actualDx);
            CalcPosH(py, minY, maxY, dy, out y, out actualDy);
        }

        /// <summary>
        /// Clamps pos + delta to [min, max] and reports how far it really moved. Example: pos 40,
        /// delta 30, max 50 gives res 50, actualDelta 10. If min exceeds max, min wins because it
        /// is checked last.
        /// </summary>
        private void CalcPosH(double pos, double min, double max, double delta, out double res, out double actualDelta)
        {
            res = pos + delta;
            if (res > max) res = max;
            if (res < min) res = min;
            actualDelta = res - pos;
        }

        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null) PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
