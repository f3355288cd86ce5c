namespace eSign.Components.Controls
{
    /// <summary>
    /// An item that can tell its height before it is laid out.
    /// </summary>
    public interface IHeightMeasurer
    {
        double GetEstimatedHeight(double availableWidth);
    }

    /// <summary>
    /// An item that can tell its width before it is laid out.
    /// </summary>
    public interface IWidthMeasurer
    {
        double GetEstimatedWidth();
    }
}
