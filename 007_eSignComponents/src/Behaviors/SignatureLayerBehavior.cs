using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using eSign.Components.Commands;
using eSign.Components.Controls;

namespace eSign.Components.Behaviors
{
    /// <summary>
    /// Attached commands for the signature layer over a page, whose units are 96 per inch of the
    /// unzoomed page. DrawCommand goes on the drawing surface, whose DataContext is the page's
    /// PdfViewer.PageInfo. SelectCommand and DragEndCommand go on a Thumb inside a signature box,
    /// an items container on a Canvas.
    /// </summary>
    public static class SignatureLayerBehavior
    {
        public static readonly DependencyProperty DrawCommandProperty = DependencyProperty.RegisterAttached(
            "DrawCommand", typeof(ICommand), typeof(SignatureLayerBehavior), new PropertyMetadata(null, OnDrawCommandChanged));

        public static readonly DependencyProperty SelectCommandProperty = DependencyProperty.RegisterAttached(
            "SelectCommand", typeof(ICommand), typeof(SignatureLayerBehavior), new PropertyMetadata(null, OnThumbCommandChanged));

        public static readonly DependencyProperty DragEndCommandProperty = DependencyProperty.RegisterAttached(
            "DragEndCommand", typeof(ICommand), typeof(SignatureLayerBehavior), new PropertyMetadata(null, OnThumbCommandChanged));

        private static readonly DependencyProperty DrawStartProperty = DependencyProperty.RegisterAttached(
            "DrawStart", typeof(Point), typeof(SignatureLayerBehavior));

        public static ICommand GetDrawCommand(DependencyObject d)
        {
            return (ICommand)d.GetValue(DrawCommandProperty);
        }

        public static void SetDrawCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(DrawCommandProperty, value);
        }

        public static ICommand GetSelectCommand(DependencyObject d)
        {
            return (ICommand)d.GetValue(SelectCommandProperty);
        }

        public static void SetSelectCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(SelectCommandProperty, value);
        }

        public static ICommand GetDragEndCommand(DependencyObject d)
        {
            return (ICommand)d.GetValue(DragEndCommandProperty);
        }

        public static void SetDragEndCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(DragEndCommandProperty, value);
        }

        private static void OnDrawCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                element.MouseLeftButtonDown -= Draw_MouseLeftButtonDown;
                element.MouseLeftButtonUp -= Draw_MouseLeftButtonUp;
                if (e.NewValue != null)
                {
                    element.MouseLeftButtonDown += Draw_MouseLeftButtonDown;
                    element.MouseLeftButtonUp += Draw_MouseLeftButtonUp;
                }
            }
        }

        private static void OnThumbCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Both Thumb commands share the handlers, so they are attached once whichever is set.
            if (d is Thumb thumb)
            {
                thumb.DragStarted -= Thumb_DragStarted;
                thumb.DragDelta -= Thumb_DragDelta;
                thumb.DragCompleted -= Thumb_DragCompleted;
                thumb.DragStarted += Thumb_DragStarted;
                thumb.DragDelta += Thumb_DragDelta;
                thumb.DragCompleted += Thumb_DragCompleted;
            }
        }

        private static void Draw_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            element.SetValue(DrawStartProperty, e.GetPosition(element));
            element.CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// The box spans press and release points whichever way the drag went, converted to PDF
        /// points: a drag from (200, 100) to (80, 180) gives X 60, Y 75, 90 by 60.
        /// </summary>
        private static void Draw_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var element = (FrameworkElement)sender;
            if (!element.IsMouseCaptured) return;
            element.ReleaseMouseCapture();

            var start = (Point)element.GetValue(DrawStartProperty);
            var end = e.GetPosition(element);
            var args = new DrawSignatureArgs
            {
                PageInfo = element.DataContext as PdfViewer.PageInfo,
                X = (float)Dpis.Convert(Math.Min(start.X, end.X), Dpis.Screen, Dpis.Document),
                Y = (float)Dpis.Convert(Math.Min(start.Y, end.Y), Dpis.Screen, Dpis.Document),
                Width = (float)Dpis.Convert(Math.Abs(end.X - start.X), Dpis.Screen, Dpis.Document),
                Height = (float)Dpis.Convert(Math.Abs(end.Y - start.Y), Dpis.Screen, Dpis.Document)
            };
            Execute(GetDrawCommand(element), args);
            e.Handled = true;
        }

        private static void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            var thumb = (Thumb)sender;
            Execute(GetSelectCommand(thumb), thumb.DataContext);
        }

        private static void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var presenter = FindContainer((Thumb)sender);
            if (presenter == null) return;
            // SetCurrentValue keeps the container's position bindings for the next refresh.
            presenter.SetCurrentValue(Canvas.LeftProperty, Canvas.GetLeft(presenter) + e.HorizontalChange);
            presenter.SetCurrentValue(Canvas.TopProperty, Canvas.GetTop(presenter) + e.VerticalChange);
        }

        private static void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var presenter = FindContainer((Thumb)sender);
            if (presenter != null) Execute(GetDragEndCommand((Thumb)sender), presenter);
        }

        private static ContentPresenter FindContainer(DependencyObject child)
        {
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is ContentPresenter))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return (ContentPresenter)parent;
        }

        private static void Execute(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
