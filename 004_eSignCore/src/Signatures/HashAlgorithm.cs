namespace eSign.Core.Signatures
{
    /// <summary>
    /// The hash algorithm to use in signature generation.
    /// </summary>
    public enum HashAlgorithm
    {
        /// <summary>
        /// SHA-1
        /// </summary>
        SHA1,
        /// <summary>
        /// SHA-256
        /// </summary>
        SHA256,
        /// <summary>
        /// SHA-384
        /// </summary>
        SHA384,
        /// <summary>
        /// SHA-512
        /// </summary>
        SHA512,
        /// <summary>
        /// MD5 - Not secure.. use only if required for backwards compatibility
        /// </summary>
        MD5
    }
}
