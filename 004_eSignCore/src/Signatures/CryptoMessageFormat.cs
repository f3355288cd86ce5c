namespace eSign.Core.Signatures
{
    /// <summary>
    /// Specifies the format the signature is returned in
    /// </summary>
    public enum CryptoMessageFormat
    {
        /// <summary>
        /// The signature is returned in DER format
        /// </summary>
        DER,
        /// <summary>
        /// The signature is returned in PEM format
        /// </summary>
        PEM
    }
}
