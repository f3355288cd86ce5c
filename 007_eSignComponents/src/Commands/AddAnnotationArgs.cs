using System.Windows;
using System.Windows.Input;

namespace eSign.Components.Commands
{
    /// <summary>
    /// Where a new note goes: a one-based page and the top of the note in PDF points.
    /// </summary>
    public class AddAnnotationArgs
    {
        public int Page { get; set; }

        public double Y { get; set; }
    }

    /// <summary>
    /// Command parameter set in XAML on a page layer. The note's position is only known when the
    /// click happens, so the args are built then, from the mouse position over Target.
    /// </summary>
    public class AddAnnotationArgsFactory : Freezable
    {
        public static readonly DependencyProperty PageProperty =
            DependencyProperty.Register(nameof(Page), typeof(int), typeof(AddAnnotationArgsFactory));

        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register(nameof(Target), typeof(IInputElement), typeof(AddAnnotationArgsFactory));

        /// <summary>
        /// One-based page number.
        /// </summary>
        public int Page
        {
            get { return (int)GetValue(PageProperty); }
            set { SetValue(PageProperty, value); }
        }

        /// <summary>
        /// The element that shows the page at 96 units per inch, unzoomed.
        /// </summary>
        public IInputElement Target
        {
            get { return (IInputElement)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        public AddAnnotationArgs BuildArgs()
        {
            // Screen units (96 per inch) become PDF points (72 per inch): a click 128 below the
            // top of the page puts the note 96 pt down.
            var p = Mouse.GetPosition(Target);
            return new AddAnnotationArgs
            {
                Page = Page,
                Y = Dpis.Convert(p.Y, Dpis.Screen, Dpis.Document)
            };
        }

        protected override Freezable CreateInstanceCore()
        {
            return new AddAnnotationArgsFactory();
        }
    }
}
