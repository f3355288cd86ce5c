/*
 * Horizontal text alignment choices: left, center, right or justified.
 */
namespace eSign.Core.Signatures
{
    public enum TextAlign
    {
        Left,
        Center,
        Right,
        Justify
    }
}
