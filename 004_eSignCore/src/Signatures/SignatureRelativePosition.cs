/*
 * Places a signature relative to a reference: center, start, end, before or after.
 */
namespace eSign.Core.Signatures
{
    public enum SignatureRelativePosition
    {
        Center,
        Start,
        End,
        Before,
        After
    }
}
