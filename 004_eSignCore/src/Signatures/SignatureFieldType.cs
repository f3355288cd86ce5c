namespace eSign.Core.Signatures
{
    /// <summary>
    /// Used to signify the data displayed in the signature
    /// </summary>
    public enum SignatureFieldType
    {
        /// <summary>
        /// Any information can be displayed "experimental"
        /// </summary>
        Text,
        /// <summary>
        /// The Name of the signer
        /// </summary>
        Name,
        /// <summary>
        /// The Organization of the signer
        /// </summary>
        Org,
        /// <summary>
        /// The Email address of the signer
        /// </summary>
        Email,
        /// <summary>
        /// The Time of the signing
        /// </summary>
        Time,
        /// <summary>
        /// The reason of the signing
        /// </summary>
        Reason,
        /// <summary>
        /// The location of the signing
        /// </summary>
        Location
    }
}
