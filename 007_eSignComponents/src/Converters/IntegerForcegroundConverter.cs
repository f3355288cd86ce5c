namespace eSign.Components.Converters
{
    /// <summary>
    /// A note's packed ARGB text colour to its foreground brush.
    /// </summary>
    public class IntegerForcegroundConverter : IntegerBrushConverter
    {
    }
}
