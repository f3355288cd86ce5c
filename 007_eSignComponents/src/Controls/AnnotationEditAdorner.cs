using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using eSign.Components.Converters;

namespace eSign.Components.Controls
{
    /// <summary>
    ///     The adorner that enables the editing of a annotation
    /// </summary>
    internal class AnnotationEditAdorner : Adorner
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="AnnotationEditAdorner" /> class.
        /// </summary>
        /// <param name="adornedElement">The adorned element.</param>
        public AnnotationEditAdorner(AnnotationControl adornedElement) : base(adornedElement)
        {
            _collection = new VisualCollection(this);
            // The adorned control is kept to read its annotation, size and border when the text
            // box is restyled.
            _control = adornedElement;

            _textBox = new TextBox
            {
                TextWrapping = TextWrapping.WrapWithOverflow,
                FontFamily = new FontFamily("Arial"),
                AcceptsReturn = true
            };

            // Called before the binding is set so the box already has the control's size and font
            // when it first shows.
            UpdateVisual();

            // Two-way, but with the default TextBox trigger of focus loss; Enter, Escape and an
            // outside click push the text explicitly.
            Binding binding = new("Text")
            {
                Source = _control.Annotation,
                Mode = BindingMode.TwoWay
            };

            _textBox.SetBinding(TextBox.TextProperty, binding);
            _textBox.KeyUp += _textBox_KeyUp;
            _control.LostKeyboardFocus += _control_LostKeyboardFocus;

            _collection.Add(_textBox);

            _textBox.SelectAll();
        }

        /// <summary>
        ///     Gets a value indicating the child elements that were added to the adorner.
        /// </summary>
        protected override int VisualChildrenCount => _collection.Count;

        /// <summary>
        ///     Occurs when the text box lost the keybord focus
        /// </summary>
        public event KeyboardFocusChangedEventHandler TextBoxLostFocus
        {
            add
            {
                _textBox.LostKeyboardFocus += value;
            }
            remove
            {
                _textBox.LostKeyboardFocus -= value;
            }
        }

        /// <summary>
        ///     Occurs when key up.
        /// </summary>
        public event KeyEventHandler TextBoxKeyUp
        {
            add
            {
                _textBox.KeyUp += value;
            }
            remove
            {
                _textBox.KeyUp -= value;
            }
        }

        /// <summary>
        ///     Updates the visual.
        /// </summary>
        public void UpdateVisual()
        {
            _textBox.TextAlignment = _control.Annotation.Alignment.ToUiTextAlign();
            // Font size is stored in points and WPF measures in 1/96 inch, so for example 12 pt
            // becomes 16 device-independent units.
            _textBox.FontSize = Dpis.Convert(_control.Annotation.FontSize, Dpis.Document, Dpis.Screen);
            // ActualWidth and ActualHeight are zero before the control's first layout pass, which
            // would give an empty box.
            _textBox.Width = _control.ActualWidth;
            _textBox.Height = _control.ActualHeight;
            _textBox.Padding = _control.Padding;
            _textBox.BorderThickness = _control.BorderThickness;
            _textBox.BorderBrush = _control.BorderBrush;
        }

        private void _control_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            BindingExpression expression = _textBox.GetBindingExpression(TextBox.TextProperty);
            expression?.UpdateSource();
        }

        private void _textBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Shift+Enter is left to insert a line break; plain Enter or Escape commits the edit.
            if (e.Key == Key.Escape || (e.Key == Key.Return && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)))
            {
                // With AcceptsReturn the Enter has already inserted a newline before KeyUp, so it
                // is cut out at the caret before saving; the caret must be at least the newline's
                // length in, else Substring throws.
                if (_textBox.AcceptsReturn &&
                    e.Key == Key.Return &&
                    _textBox.CaretIndex > 0 &&
                    _textBox.Text.Substring(_textBox.CaretIndex - Environment.NewLine.Length, Environment.NewLine.Length) == Environment.NewLine)
                {
                    // Text left and right of the removed newline is joined, keeping any text after
                    // the caret.
                    _textBox.Text = _textBox.Text.Substring(0, _textBox.CaretIndex -
                                                               Environment.NewLine.Length) + _textBox.Text.Substring(_textBox.CaretIndex);
                }

                BindingExpression expression = _textBox.GetBindingExpression(TextBox.TextProperty);
                expression?.UpdateSource();
            }
        }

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
            // Two units smaller than the control in each direction so the control's border stays
            // visible around the box.
            _textBox.Arrange(new Rect(0, 0, _control.DesiredSize.Width - 2, _control.DesiredSize.Height - 2));
            // Focus, capture and the outside-click handler run on every arrange, so the handler
            // may be added more than once across layout passes.
            _textBox.Focus();
            // Capture makes clicks elsewhere arrive as PreviewMouseDownOutsideCapturedElement,
            // which is how an outside click ends editing.
            _textBox.CaptureMouse();
            Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(_textBox, OnMouseDownOutsideElement);
            return finalSize;
        }

        private void OnMouseDownOutsideElement(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(_textBox);
            // A captured element may also get this event for presses inside it, so only points
            // beyond its bounds end the edit.
            if (position.X < 0 || position.X > _textBox.ActualWidth || position.Y < 0 || position.Y > _textBox.ActualHeight)
            {
                // The handler and capture are dropped before focus is cleared so later clicks
                // reach other elements normally.
                Mouse.RemovePreviewMouseDownOutsideCapturedElementHandler(_textBox, OnMouseDownOutsideElement);
                _textBox.ReleaseMouseCapture();
                Keyboard.ClearFocus();
                // Marked handled so the click that closes the editor does not also act on what
                // lies under the pointer.
                e.Handled = true;
                // Passes nulls; the handler only pushes the text to the source and reads neither
                // argument.
                _control_LostKeyboardFocus(null, null);
            }
        }

        private readonly VisualCollection _collection;
        private readonly AnnotationControl _control;
        private readonly TextBox _textBox;
    }
}
