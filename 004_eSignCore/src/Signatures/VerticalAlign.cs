/*
 * Vertical alignment choices: top, middle or bottom.
 */
namespace eSign.Core.Signatures
{
    public enum VerticalAlign
    {
        Top,
        Middle,
        Bottom
    }
}
