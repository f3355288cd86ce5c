/*
 * Attached behavior that, when ScrollCenter is set true on an ItemsControl, watches its
 * ItemsSource. After each new source's item containers are generated, it scrolls the first
 * ScrollViewer in the control's visual tree to the horizontal middle. Turning the property on or
 * off adds or removes a value-changed listener through a DependencyPropertyDescriptor. Each
 * ItemsSource change installs a one-shot StatusChanged handler that detaches itself once the
 * containers exist. The scroll itself runs after a 500 ms delay and is sent back to the control's
 * dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;

namespace eSign.Components.Behaviors
{
    public static class ItemsControlScrollCenterBehavior
    {
        public static readonly DependencyProperty ScrollCenterProperty =
            DependencyProperty.RegisterAttached(
                "ScrollCenter",
                typeof(bool),
                typeof(ItemsControlScrollCenterBehavior),
                new UIPropertyMetadata(false, OnScrollCenterPropertyChanged));

        public static bool GetScrollCenter(DependencyObject obj)
        {
            return (bool) obj.GetValue(ScrollCenterProperty);
        }

        public static void SetScrollCenter(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollCenterProperty, value);
        }

        static void OnScrollCenterPropertyChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            var itemsControl = dpo as ItemsControl;
            bool newValue = (bool) e.NewValue;

            if (itemsControl != null)
            {
                var desc = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ItemsControl));

                if (desc != null)
                {
                    if (newValue)
                    {
                        // Only later ItemsSource changes trigger centering; a source that is
                        // already set when this is turned on is not centered until it changes
                        // again.
                        desc.AddValueChanged(itemsControl, ItemsSourceChanged);
                    }
                    else
                    {
                        desc.RemoveValueChanged(itemsControl, ItemsSourceChanged);
                    }
                }
            }
        }

        static void ItemsSourceChanged(object sender, EventArgs e)
        {
            ItemsControl ic = sender as ItemsControl;
            // Declared as null first so that the delegate can refer to itself and unsubscribe
            // after it runs once.
            EventHandler handler = null;
            handler = delegate
            {
                if (ic.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    var scr = GetVisualChild<ScrollViewer>(ic);

                    // Task.Delay continues on a thread-pool thread, so the scroll call is
                    // marshalled back through the Dispatcher. For example, a ScrollableWidth of
                    // 800 gives an offset of 400.
                    Task.Delay(500).ContinueWith(t => ic.Dispatcher.Invoke(() => scr.ScrollToHorizontalOffset(scr.ScrollableWidth / 2.0)));
                    ic.ItemContainerGenerator.StatusChanged -= handler;
                }
            };

            ic.ItemContainerGenerator.StatusChanged += handler;
        }

        /// <summary>
        /// Depth-first search that checks each child and its whole subtree before moving to the
        /// next sibling, and returns the first element of type T it finds, or null if there is
        /// none.
        /// </summary>
        static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            int childs = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childs; i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(parent, i);
                T tChild = child as T;
                if (tChild == null)
                {
                    tChild = GetVisualChild<T>(child);
                }
                if (tChild != null)
                {
                    return tChild;
                }
            }
            return null;
        }
    }
}
