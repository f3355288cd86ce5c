/*
 * A WPF user control that holds a chosen color in the Value dependency property, which starts as
 * black and binds two-way by default. A left-button release on the control toggles the popup.
 * Value changes when a Border with a solid brush background is pressed, or when SetValueCommand
 * runs with a Color parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace eSign.Components.Controls
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register(
                        "Value",
                        typeof(System.Windows.Media.Color),
                        typeof(ColorPicker),
                        new FrameworkPropertyMetadata(Colors.Black,
                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        public ColorPicker()
        {
            // The property has a private setter and raises no change notification, so it is
            // assigned before InitializeComponent.
            SetValueCommand = new Command(SetValue, true);
            InitializeComponent();
        }

        public System.Windows.Media.Color Value
        {
            get { return (System.Windows.Media.Color)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public System.Windows.Input.ICommand SetValueCommand
        {
            get;
            private set;
        }

        private void SetValue(object param)
        {
            // Unboxing throws if the parameter is null or not a Color.
            Value = (System.Windows.Media.Color)param;
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            popup.IsOpen = !popup.IsOpen;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Gradient, image or missing backgrounds give null here, and the color is left
            // unchanged.
            SolidColorBrush b = ((Border)sender).Background as SolidColorBrush;
            if (b != null)
            {
                Value = b.Color;
            }
        }
    }
}
