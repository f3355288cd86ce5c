/*
 * Shows one PdfAnnotation as a rounded box with a dashed outline, whose size, background and text
 * formatting are bound to the annotation's properties through value converters. Setting Annotation
 * builds or clears these bindings and the inner TextBlock. Setting IsSelected or IsInEditMode adds
 * or removes a selection adorner or an edit adorner on the adorner layer above the control. The
 * edit adorner raises key-up and lost-focus events from its text box, and these turn IsInEditMode
 * back off. Leaving edit mode then refreshes the TextBlock from the annotation's Text.
 */
using eSign.Components.Converters;
using eSign.Core.Pdf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SWM = System.Windows.Media;

namespace eSign.Components.Controls
{
    public class AnnotationControl : Border
    {
        #region Fields

        /// <summary>
        /// Defaults to false. Its callback fires only when the value actually changes, so setting
        /// true twice does not add the selection adorner twice.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
                typeof(bool),
                typeof(AnnotationControl),
                new UIPropertyMetadata(false, new PropertyChangedCallback(IsSelectedUpdate))
            );

        /// <summary>
        /// Defaults to false. Turning it on shows the edit adorner, and turning it off removes that
        /// adorner and re-reads the annotation text.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode",
                typeof(bool),
                typeof(AnnotationControl),
                new UIPropertyMetadata(false, new PropertyChangedCallback(IsInEditModeUpdate))
            );

        /// <summary>
        /// Defaults to null. Each change rebuilds the bindings through Bind, or tears them down
        /// through Unbind when the new value is null.
        /// </summary>
        public static readonly DependencyProperty AnnotationProperty = DependencyProperty.Register("Annotation",
                typeof(PdfAnnotation),
                typeof(AnnotationControl),
                new UIPropertyMetadata(null, new PropertyChangedCallback(AnnotationUpdate))
            );

        /// <summary>
        /// Created by Bind and used as the Border's Child. The edit-mode callback reads it to
        /// refresh the displayed text.
        /// </summary>
        private TextBlock _textBlock;
        /// <summary>
        /// Created on the first entry into edit mode and reused afterwards. Its event handlers are
        /// attached only at creation, so they are never subscribed twice.
        /// </summary>
        private AnnotationEditAdorner _adnEdit;
        /// <summary>
        /// Created on the first selection and reused for every later selection.
        /// </summary>
        private AnnotationSelectionAdorner _adnSelect;

        #endregion

        #region Constructor

        /// <summary>
        /// Focusable lets the box take keyboard focus. The aliased edges, nearest-neighbour
        /// scaling, pixel snapping and layout rounding keep the one-pixel dashed outline on whole
        /// device pixels.
        /// </summary>
        public AnnotationControl()
        {
            Focusable = true;
            // Both minimums are given in Dpis.Document units and converted to Dpis.Screen units,
            // so the box cannot collapse to nothing.
            MinHeight = Dpis.Convert(8, Dpis.Document, Dpis.Screen);
            MinWidth = Dpis.Convert(10, Dpis.Document, Dpis.Screen);
            CornerRadius = new CornerRadius(6);

            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
        }

        #endregion

        #region Settings

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        public PdfAnnotation Annotation
        {
            get { return (PdfAnnotation)GetValue(AnnotationProperty); }
            set { SetValue(AnnotationProperty, value); }
        }

        #endregion

        #region Events

        private static void IsSelectedUpdate(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // get control
            AnnotationControl annotationControl = obj as AnnotationControl;
            // Any other DependencyObject that reaches this callback is ignored.
            if (annotationControl != null)
            {
                // get adorn layer
                AdornerLayer adornLayer = AdornerLayer.GetAdornerLayer(annotationControl);
                // Without an adorner layer the change is dropped, and no adorner is added or
                // removed.
                if (adornLayer == null) return;

                // check is selected annotation, then add
                if (annotationControl.IsSelected)
                {
                    // create adorn object
                    if (annotationControl._adnSelect == null)
                    {
                        annotationControl._adnSelect = new AnnotationSelectionAdorner(annotationControl);
                    }

                    // update
                    adornLayer.Add(annotationControl._adnSelect);
                }

                // remove
                else
                {
                    // get list adorners
                    Adorner[] currentAdorners = adornLayer.GetAdorners(annotationControl);

                    // remove adorn select
                    if (currentAdorners != null)
                    {
                        // Only selection adorners are removed, so an edit adorner on the same
                        // control stays in place.
                        foreach (Adorner adorn in currentAdorners)
                        {
                            if (adorn is AnnotationSelectionAdorner)
                            {
                                adornLayer.Remove(adorn);
                            }
                        }
                    }
                }
            }
        }

        private static void IsInEditModeUpdate(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // get control
            AnnotationControl annotationControl = obj as AnnotationControl;
            // Unlike the selection callback, a missing adorner layer does not stop this one. The
            // adorner is still created or updated, but the null-conditional calls then skip adding
            // or removing it.
            if (annotationControl != null)
            {
                // get adorn layer
                AdornerLayer adornLayer = AdornerLayer.GetAdornerLayer(annotationControl);

                // check is in edit mode, then add
                if (annotationControl.IsInEditMode)
                {
                    // create new adorn object
                    if (annotationControl._adnEdit == null)
                    {
                        // The handlers are subscribed only here, so entering edit mode again does
                        // not attach them a second time.
                        annotationControl._adnEdit = new AnnotationEditAdorner(annotationControl);
                        annotationControl._adnEdit.TextBoxKeyUp += new KeyEventHandler(annotationControl.TextBoxKeyUp);
                        annotationControl._adnEdit.TextBoxLostFocus += new KeyboardFocusChangedEventHandler(annotationControl.TextBoxLostFocus);
                    }
                    else
                    {
                        // On a repeat entry the existing adorner is refreshed instead of being
                        // rebuilt.
                        annotationControl._adnEdit.UpdateVisual();
                    }

                    // update adorn layer; without one above the control nothing is shown
                    adornLayer?.Add(annotationControl._adnEdit);
                }

                // remove
                else
                {
                    // get list adorners
                    Adorner[] currentAdorners = adornLayer?.GetAdorners(annotationControl);

                    // remove adorn edit
                    if (currentAdorners != null)
                    {
                        foreach (Adorner adorn in currentAdorners)
                        {
                            // Only edit adorners are removed, so a selection adorner stays visible
                            // after editing ends.
                            if (adorn is AnnotationEditAdorner)
                            {
                                adornLayer.Remove(adorn);
                            }
                        }
                    }

                    // refresh text block from the annotation text
                    BindingExpression binding = annotationControl._textBlock.GetBindingExpression(TextBlock.TextProperty);
                    // UpdateTarget pulls the current Text from the annotation into the TextBlock,
                    // so the box shows what was stored during editing.
                    if (binding != null) binding.UpdateTarget();
                }
            }
        }

        /// <summary>
        /// Moving focus out of the edit text box ends editing, and the edit-mode callback then
        /// removes the adorner.
        /// </summary>
        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            IsInEditMode = false;
        }

        private void TextBoxKeyUp(object sender, KeyEventArgs e)
        {
            // Escape, or Return with neither Shift key held, ends editing. Shift+Return leaves
            // edit mode on.
            if (e.Key == Key.Escape || (e.Key == Key.Return && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)))
            {
                IsInEditMode = false;
            }
        }

        private static void AnnotationUpdate(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            AnnotationControl annotationControl = obj as AnnotationControl;
            // A null Annotation clears the bindings. Any other value, including a switch from one
            // annotation to another, runs Bind again, which replaces the existing bindings and
            // builds a new TextBlock.
            if (annotationControl.Annotation == null)
            {
                annotationControl.Unbind();
            }
            else
            {
                annotationControl.Bind();
            }
        }

        private static void _adnSelect_EndResize(object sender, RoutedEventArgs e)
        {
        }

        private static void _adnSelect_BeginResize(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Method painting

        /// <summary>
        /// The Border draws its background first, and then a black dashed rectangle is drawn at the
        /// origin with the size of DesiredSize.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // A 1-unit pen width goes through Dpis.RoundToDevicePixel for this control, so the
            // dashed line lines up with device pixels.
            var pw = Dpis.RoundToDevicePixel(1, this);
            dc.DrawRectangle(null,
                    new Pen(Brushes.Black, pw) { DashStyle = DashStyles.Dash },
                    new Rect(DesiredSize)
                );
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each converter instance is shared by all the bindings that use it. Width and Height
        /// share d2s, and FontSize feeds both pxc and alh.
        /// </summary>
        private void Bind()
        {
            var ant = Annotation;
            var d2s = new DocToScreenDimensionConverter();
            var iac = new IntegerBrushConverter();
            var pxc = new PointToPixelConverter();
            var tac = new TextAlignConverter();
            var icc = new IntegerForcegroundConverter();
            var bfc = new BoldFontWeightConverter();
            var udc = new UnderlineDecorationConverter();
            var iff = new ItalicFontStyleConverter();
            var alh = new AnnotationLineHeightConverter();

            Binding binding;

            // width
            binding = new Binding("Width");
            binding.Source = ant;
            // TwoWay lets a size change on the control be written back through the converter to
            // the annotation's Width, and Height below works the same way.
            binding.Mode = BindingMode.TwoWay;
            binding.Converter = d2s;
            SetBinding(WidthProperty, binding);

            // height
            binding = new Binding("Height");
            binding.Source = ant;
            binding.Mode = BindingMode.TwoWay;
            binding.Converter = d2s;
            SetBinding(HeightProperty, binding);

            // background
            binding = new Binding("Fill");
            binding.Source = ant;
            binding.Converter = iac;
            // No mode is given, so the property's default is used. Fill flows from the annotation
            // to the control through iac.
            SetBinding(BackgroundProperty, binding);

            // textblock
            _textBlock = new TextBlock()
            {
                TextWrapping = TextWrapping.WrapWithOverflow,
                FontFamily = new SWM.FontFamily("Arial"),
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight
            };

            // content text
            binding = new Binding("Text");
            binding.Source = ant;
            // TwoWay lets a change to the TextBlock's Text reach the annotation's Text. The
            // edit-mode callback later reads the annotation back into the block.
            binding.Mode = BindingMode.TwoWay;
            _textBlock.SetBinding(TextBlock.TextProperty, binding);

            // fontsize
            binding = new Binding("FontSize");
            binding.Source = ant;
            binding.Converter = pxc;
            _textBlock.SetBinding(TextBlock.FontSizeProperty, binding);

            // font line
            binding = new Binding("FontSize");
            binding.Source = ant;
            binding.Converter = alh;
            // The same FontSize value is bound a second time, through alh, to set the line height,
            // so spacing follows the font size.
            _textBlock.SetBinding(TextBlock.LineHeightProperty, binding);

            // align
            binding = new Binding("Alignment");
            binding.Source = ant;
            binding.Converter = tac;
            _textBlock.SetBinding(TextBlock.TextAlignmentProperty, binding);

            // color
            binding = new Binding("Color");
            binding.Source = ant;
            binding.Converter = icc;
            _textBlock.SetBinding(TextBlock.ForegroundProperty, binding);

            // bold
            binding = new Binding("Bold");
            binding.Source = ant;
            binding.Converter = bfc;
            _textBlock.SetBinding(TextBlock.FontWeightProperty, binding);

            // underline
            binding = new Binding("UnderLine");
            binding.Source = ant;
            binding.Converter = udc;
            _textBlock.SetBinding(TextBlock.TextDecorationsProperty, binding);

            // italic
            binding = new Binding("Italic");
            binding.Source = ant;
            binding.Converter = iff;
            _textBlock.SetBinding(TextBlock.FontStyleProperty, binding);

            // bind textblock
            Child = _textBlock;
        }

        private void Unbind()
        {
            // Detaching the TextBlock takes its text and font bindings out of the display along
            // with it. Only the Border's own bindings for Width, Height and Background need
            // clearing, and those are cleared next.
            Child = null;

            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, BackgroundProperty);
        }

        #endregion
    }
}
