using AlraLia.ViewModels;

namespace AlraLia.Models
{
    /// <summary>
    /// NeverSigned is the first member, so a default DocumentSignedState value means no signature.
    /// </summary>
    public enum DocumentSignedState
    {
        /// <summary>
        /// Document doesn't have any signature
        /// </summary>
        NeverSigned,

        /// <summary>
        /// Document has passed the signature validation
        /// </summary>
        Success,

        /// <summary>
        /// Document can't be sign or has failed the signature validation
        /// </summary>
        Error
    }
}
