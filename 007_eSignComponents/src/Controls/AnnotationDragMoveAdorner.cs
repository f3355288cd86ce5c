using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace eSign.Components.Controls
{
    /// <summary>
    ///     The adorner that enables the dragging of a annotation
    /// </summary>
    internal class AnnotationDragMoveAdorner : Adorner
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="AnnotationDragMoveAdorner" /> class.
        /// </summary>
        /// <param name="adornedElement">The adorned element.</param>
        public AnnotationDragMoveAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // The thumb is the only visual child; the count and indexer below read this
            // collection, so anything drawn must be added here.
            _collection = new VisualCollection(this);
            FrameworkElementFactory factory = new(typeof(Border));
            factory.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            // A bare Thumb raises DragDelta with offsets relative to where the drag started;
            // moving the annotation is left to subscribers.
            _thumb = new Thumb { Template = new ControlTemplate(typeof(Thumb)) { VisualTree = factory } };
            _collection.Add(_thumb);
        }

        /// <summary>
        ///     Occurs when a mouse button was pressed down.
        /// </summary>
        public event MouseButtonEventHandler MouseDown
        {
            // Preview events are used because the Thumb handles the left button itself, so the
            // bubbling MouseDown would not reach subscribers.
            add => _thumb.PreviewMouseLeftButtonDown += value;
            remove => _thumb.PreviewMouseLeftButtonDown -= value;
        }

        /// <summary>
        ///     Occurs when a mouse button was released.
        /// </summary>
        public event MouseButtonEventHandler MouseUp
        {
            add => _thumb.PreviewMouseLeftButtonUp += value;
            remove => _thumb.PreviewMouseLeftButtonUp -= value;
        }

        /// <summary>
        ///     Occurs when the thumb is dragged
        /// </summary>
        public event DragDeltaEventHandler DragDelta
        {
            add
            {
                _thumb.DragDelta += value;
            }
            remove
            {
                _thumb.DragDelta -= value;
            }
        }


        /// <summary>
        ///     Gets a value indicating the child elements that were added to the adorner.
        /// </summary>
        protected override int VisualChildrenCount => _collection.Count;

        /// <summary>
        ///     Get the child element at index.
        /// </summary>
        /// <param name="index"><see cref="Int32" /> The index.</param>
        /// <returns><see cref="Visual" /> The child element for the specified index.</returns>
        protected override Visual GetVisualChild(int index) => _collection[index];

        /// <summary>
        ///     When implemented in a derived class, returns child layout information.
        /// </summary>
        /// <param name="finalSize">The actual final render size of the parent element. </param>
        /// <returns><see cref="Size" /> Returns the final render size of the parent element.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElement element = AdornedElement;
            // The thumb covers the whole adorned element, so a press anywhere on the annotation
            // starts a drag; DesiredSize is zero until the element has been measured.
            _thumb.Arrange(new Rect(0, 0, element.DesiredSize.Width, element.DesiredSize.Height));
            return finalSize;
        }

        private readonly VisualCollection _collection;
        private readonly Thumb _thumb;
    }
}
