/*
 * Attached properties that turn a Grid into a simple items host. When ItemsSource or ItemTemplate
 * changes, the template is expanded once per item, and the elements it produces are placed in that
 * item's own row with the item as their DataContext. Both properties share one change callback. It
 * first drops any earlier collection subscription, then, if both values are set, subscribes to the
 * collection's change notification when it has one, and renders. Each render clears all children
 * and rows and rebuilds them from scratch, so any change to the collection redraws everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using eSign.Components.Controls;

namespace eSign.Components.Behaviors
{
    public class GridItems
    {
        /// <summary>
        /// The change callback ignores this value when it is set on anything other than a Grid.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.RegisterAttached(
                "ItemsSource",
                typeof(IEnumerable),
                typeof(GridItems),
                new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        /// <summary>
        /// Uses the same callback as ItemsSource, so the grid renders as soon as both values are
        /// present, whichever of the two is set last.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.RegisterAttached(
                "ItemTemplate",
                typeof(DataTemplate),
                typeof(GridItems),
                new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        // Undoes the grid's current collection subscription, so a new source or template replaces it.
        private static readonly DependencyProperty UnsubscribeProperty =
            DependencyProperty.RegisterAttached("Unsubscribe", typeof(Action), typeof(GridItems));
        
        public static IEnumerable GetItemsSource(DependencyObject d)
        {
            return (IEnumerable) d.GetValue(ItemsSourceProperty);
        }

        public static void SetItemsSource(DependencyObject d, IEnumerable value)
        {
            d.SetValue(ItemsSourceProperty, value);
        }

        public static DataTemplate GetItemTemplate(DependencyObject d)
        {
            return (DataTemplate) d.GetValue(ItemTemplateProperty);
        }

        public static void SetItemTemplate(DependencyObject d, DataTemplate value)
        {
            d.SetValue(ItemTemplateProperty, value);
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Render template once for each item in ItemsSource.
            // Also, register for collection changed notifications to re-render templates accordingly.  

            if (!(d is Grid grid)) return;
            (grid.GetValue(UnsubscribeProperty) as Action)?.Invoke();
            // The stored action is invoked and then cleared before the null checks below, so
            // clearing either property also stops re-renders from the previous collection, and a
            // later change never detaches the same handler twice.
            grid.ClearValue(UnsubscribeProperty);
            var itemsSource = GetItemsSource(d);
            if (itemsSource == null) return;
            var itemTemplate = GetItemTemplate(d);
            // A null template returns after unsubscribing without clearing the grid, so children
            // from the last render remain until the next render.
            if (itemTemplate == null) return;

            if (itemsSource is INotifyCollectionChanged observableCollection)
            {
                // The handler ignores the event details and re-renders the whole collection, using
                // the source and template that were captured when it subscribed.
                NotifyCollectionChangedEventHandler handler = (sender, e1) => RenderItems(grid, itemsSource, itemTemplate);
                observableCollection.CollectionChanged += handler;
                // Stored on the grid so that the next property change can detach exactly this
                // handler.
                grid.SetValue(UnsubscribeProperty, (Action)(() => observableCollection.CollectionChanged -= handler));
            }

            RenderItems(grid, itemsSource, itemTemplate);
        }

        private static void RenderItems(Grid grid, IEnumerable items, DataTemplate itemTemplate)
        {
            // Clear children each time.
            // Note - It is possible to only render new items in the case of a collection changed event (Add), 
            // however this is not at all necessary and brings extra complexity.

            grid.Children.Clear();
            grid.RowDefinitions.Clear();

            int row = 0;
            foreach (var item in items)
            {
                grid.RowDefinitions.Add(new RowDefinition { });
                // Only the children of the template's root panel are moved into the grid; the
                // panel itself is discarded.
                var itemPanel = itemTemplate.LoadContent() as PhantomPanel;
                var children = new List<FrameworkElement>();

                // Children are copied to a list first because the next loop removes them from the
                // panel, and removing items from a collection while enumerating it would fail.
                foreach (FrameworkElement childItem in itemPanel.Children)
                {
                    children.Add(childItem);
                }

                foreach (var frameworkElement in children)
                {
                   // An element can have only one parent, so it must leave the template panel
                   // before it is added to the grid.
                   itemPanel.Children.Remove(frameworkElement);
                   frameworkElement.DataContext = item;
                   // All elements from one item share a row; for example, the third item's
                   // elements all go to row 2.
                   Grid.SetRow(frameworkElement, row);
                   grid.Children.Add(frameworkElement);
                }

                row++;
            }
        }
    }
}
