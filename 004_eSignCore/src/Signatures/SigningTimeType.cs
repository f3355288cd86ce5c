namespace eSign.Core.Signatures
{
    /// <summary>
    /// Specified the Signing Time type added to the signature.
    /// </summary>
    public enum SigningTimeType
    {
        /// <summary>
        /// No timestamp is provided.
        /// </summary>
        None,
        /// <summary>
        /// Local time on the clients machine is used.
        /// </summary>
        Local,
        /// <summary>
        /// A trusted timestamp is requested from TSA Authority providing RFC3161 standard timestamps
        /// </summary>
        Trusted
    }
}
