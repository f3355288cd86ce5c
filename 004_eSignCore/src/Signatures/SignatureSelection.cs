namespace eSign.Core.Signatures
{
    /// <summary>
    /// Defines the location of the signature - if any
    /// </summary>
    public enum SignatureSelection
    {
        /// <summary>
        /// The signer choose the location of the signature
        /// </summary>
        User,
        /// <summary>
        /// The controller provides the location of the signature
        /// </summary>
        Preset,
        /// <summary>
        /// The signature is invisible and no location is required
        /// </summary>
        None
    }
}
