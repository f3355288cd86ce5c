/*
 * Chooses whether a signature is positioned by finding text or by page.
 */
namespace eSign.Core.Signatures
{
    public enum SignaturePositionMethod
    {
        FindText,
        Page
    }
}
