/*
 * Attached behavior for a ScrollViewer that adds horizontal drag-to-scroll, animated mouse-wheel
 * scrolling, and animated 60-unit steps from the template's PART_ScrollLeftButton and
 * PART_ScrollRightButton repeat buttons. Enabling it stores the drag anchor and starting offset in
 * private attached properties and hooks the preview mouse events. The buttons are wired in Loaded
 * because template parts can be found only after the template is applied. Animations target the
 * ScrollOffset attached property, whose change callback forwards each animated value to
 * ScrollToHorizontalOffset, because HorizontalOffset itself is read-only. Elements marked
 * CanClick, or placed inside a marked ancestor, keep their normal clicks instead of starting a
 * drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace eSign.Components.Behaviors
{
    public class MouseScrollBehavior
    {
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
            "Enabled",
            typeof(bool),
            typeof(MouseScrollBehavior),
            new PropertyMetadata(Enabled_Changed));

        /// <summary>
        /// Animatable mirror of the horizontal offset; the change callback applies every value set
        /// on it, including each animation frame, to the viewer.
        /// </summary>
        public static readonly DependencyProperty ScrollOffsetProperty = DependencyProperty.RegisterAttached(
            "ScrollOffset", typeof(double), typeof(MouseScrollBehavior),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnScrollOffsetChanged)));

        /// <summary>
        /// Set on an element inside the viewer so that mouse presses reach it instead of starting a
        /// drag; CanClick also finds the mark on any visual ancestor below the viewer.
        /// </summary>
        public static readonly DependencyProperty CanClickProperty =
            DependencyProperty.RegisterAttached("CanClick", typeof(bool), typeof(MouseScrollBehavior));

        /// <summary>
        /// Mouse position, relative to the viewer, at the moment a drag started.
        /// </summary>
        private static readonly DependencyProperty ScrollMousePointProperty = DependencyProperty.RegisterAttached(
            "ScrollMousePoint", typeof(Point), typeof(MouseScrollBehavior));
        /// <summary>
        /// Horizontal offset of the viewer when the drag started; together with the anchor point,
        /// it gives the target offset while the mouse moves.
        /// </summary>
        private static readonly DependencyProperty HOffProperty = DependencyProperty.RegisterAttached(
            "HOff", typeof(double), typeof(MouseScrollBehavior));

        public static void SetEnabled(Visual element, Boolean value)
        {
            element.SetValue(EnabledProperty, value);
        }

        public static bool GetEnabled(Visual element)
        {
            return (bool)element.GetValue(EnabledProperty);
        }
        
        public static double GetScrollOffset(Visual element)
        {
            return (double)element.GetValue(ScrollOffsetProperty);
        }

        public static void SetScrollOffset(Visual element, double value)
        {
            element.SetValue(ScrollOffsetProperty, value);
        }

        public static void SetCanClick(Visual element, Boolean value)
        {
            element.SetValue(CanClickProperty, value);
        }

        public static bool GetCanClick(Visual element)
        {
            return (bool)element.GetValue(CanClickProperty);
        }

        static void Enabled_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer viewer = d as ScrollViewer;

            // Targets that are not a ScrollViewer are ignored.
            if (viewer == null) return;

            if ((bool) e.NewValue)
            {
                Point p = new Point();
                viewer.SetValue(ScrollMousePointProperty, p);
                double off = 1;
                viewer.SetValue(HOffProperty, off);
                SetScrollOffset(viewer, viewer.HorizontalOffset);
                // Button wiring waits for Loaded, and the Loaded handler rechecks Enabled, so a
                // viewer that is disabled before it loads gets no button handlers.
                viewer.Loaded += ScrollViewer_Loaded;
                viewer.PreviewMouseLeftButtonDown += ScrollViewer_PreviewMouseLeftButtonDown;
                viewer.PreviewMouseLeftButtonUp += ScrollViewer_PreviewMouseLeftButtonUp;
                viewer.PreviewMouseMove += ScrollViewer_PreviewMouseMove;
                viewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
            }
            else
            {
                viewer.PreviewMouseLeftButtonDown -= ScrollViewer_PreviewMouseLeftButtonDown;
                viewer.PreviewMouseLeftButtonUp -= ScrollViewer_PreviewMouseLeftButtonUp;
                viewer.PreviewMouseMove -= ScrollViewer_PreviewMouseMove;
                viewer.PreviewMouseWheel -= ScrollViewer_PreviewMouseWheel;

                // Unhooks whichever of the two buttons the applied template contains; if neither
                // part exists, nothing is removed.
                System.Windows.Controls.Primitives.RepeatButton btnLeft = viewer.Template.FindName("PART_ScrollLeftButton", viewer) as System.Windows.Controls.Primitives.RepeatButton;
                System.Windows.Controls.Primitives.RepeatButton btnRight = viewer.Template.FindName("PART_ScrollRightButton", viewer) as System.Windows.Controls.Primitives.RepeatButton;

                if (btnLeft != null)
                {
                    btnLeft.Click -= LeftButton_Click;
                }

                if (btnRight != null)
                {
                    btnRight.Click -= RightButton_Click;
                }
            }
        }

        static void OnScrollOffsetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ScrollViewer viewer = sender as ScrollViewer;
            if (viewer != null)
            {
                viewer.ScrollToHorizontalOffset((double)args.NewValue);
            }
        }

        /// <summary>
        /// Animates from the current offset to the target over 400 ms with a quadratic ease-out, so
        /// the motion decelerates toward the end.
        /// </summary>
        static void AnimateToHozOffset(ScrollViewer scrollViewer, double offset)
        {
            DoubleAnimation animation = new DoubleAnimation(scrollViewer.HorizontalOffset, offset, new Duration(TimeSpan.FromMilliseconds(400)));
            animation.EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
            scrollViewer.BeginAnimation(ScrollOffsetProperty, animation);
        }

        static void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            ScrollViewer viewer = sender as ScrollViewer;

            if (GetEnabled(viewer))
            {
                System.Windows.Controls.Primitives.RepeatButton btnLeft =
                    viewer.Template.FindName("PART_ScrollLeftButton", viewer) as
                        System.Windows.Controls.Primitives.RepeatButton;
                System.Windows.Controls.Primitives.RepeatButton btnRight =
                    viewer.Template.FindName("PART_ScrollRightButton", viewer) as
                        System.Windows.Controls.Primitives.RepeatButton;

                if (btnLeft != null)
                {
                    // The button's Tag carries the viewer, so the shared static click handlers
                    // know which viewer to scroll.
                    btnLeft.Tag = viewer;
                    btnLeft.Click += LeftButton_Click;
                }

                if (btnRight != null)
                {
                    btnRight.Tag = viewer;
                    btnRight.Click += RightButton_Click;
                }
            }
        }

        static void RightButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer viewer = (sender as System.Windows.Controls.Primitives.RepeatButton).Tag as ScrollViewer;

            // Steps 60 units to the right, clamped to ScrollableWidth; for example, offset 950
            // with a width of 1000 goes to 1000, not 1010.
            double newOffset = viewer.HorizontalOffset + 60;
            if (newOffset > viewer.ScrollableWidth)
            {
                newOffset = viewer.ScrollableWidth;
            }
            AnimateToHozOffset(viewer, newOffset);
        }

        static void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer viewer = (sender as System.Windows.Controls.Primitives.RepeatButton).Tag as ScrollViewer;
            // Steps 60 units to the left, clamped at 0; for example, offset 40 goes to 0.
            double newOffset = viewer.HorizontalOffset - 60;

            if (newOffset < 0)
            {
                newOffset = 0;
            }

            AnimateToHozOffset(viewer, newOffset);
        }

        static void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer viewer = (ScrollViewer)sender;

            // The wheel delta is subtracted, so a forward notch with Delta 120 lowers the target
            // offset by 120, toward the start; the event is not marked handled.
            AnimateToHozOffset(viewer, viewer.HorizontalOffset - e.Delta);
        }

        static void ScrollViewer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            
            ScrollViewer viewer = (ScrollViewer)sender;
            // Scrolls only while this viewer holds mouse capture, which happens only during a drag
            // started by the button-down handler.
            if (viewer.IsMouseCaptured)
            {
                Point point = (Point)viewer.GetValue(ScrollMousePointProperty);

                double offSet = (double)viewer.GetValue(HOffProperty);
                // The offset moves opposite to the pointer from where the drag started: start
                // offset 100, anchor X 300 and current X 250 give 150, so dragging left scrolls
                // right.
                viewer.ScrollToHorizontalOffset(offSet + (point.X - e.GetPosition(viewer).X));
            }
        }

        static void ScrollViewer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ScrollViewer viewer = (ScrollViewer)sender;
            // Releasing capture ends the drag, so the move handler stops scrolling.
            viewer.ReleaseMouseCapture();
        }

        static void ScrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ScrollViewer viewer = (ScrollViewer)sender;
            
            Visual originalSource = e.OriginalSource as Visual;

            // A drag starts when the press lands on the viewer itself, or on an element with no
            // CanClick mark on it or on any ancestor up to the viewer; otherwise the press is left
            // to the clicked element.
            if (e.OriginalSource == sender || !CanClick(originalSource, viewer))
            {
                // Records the anchor point and starting offset that the move handler uses.
                viewer.SetValue(ScrollMousePointProperty, e.GetPosition(viewer));
                viewer.SetValue(HOffProperty, viewer.HorizontalOffset);
                viewer.CaptureMouse();
            }

        }

        /// <summary>
        /// Returns true if the element, or any visual ancestor below the given ancestor, has
        /// CanClick set; the walk stops at the ancestor and does not check the ancestor itself.
        /// </summary>
        static Boolean CanClick(Visual visual, Visual ancestor)
        {
            if (GetCanClick(visual)) return (true);

            for (DependencyObject tester = VisualTreeHelper.GetParent(visual); tester != null && tester != ancestor;
                tester = VisualTreeHelper.GetParent(tester))
            {
                Visual o = tester as Visual;
                if (o != null && GetCanClick(o)) return (true);
            }

            return (false);
        }
    }
}
