namespace eSign.Core.Signatures
{
    /// <summary>
    /// Specifies the digital signature standard it conforms to
    /// </summary>
    public enum SignatureStandard
    {
        /// <summary>
        /// PKCS-7 - PFX
        /// </summary>
        Pkcs7,
        /// <summary>
        /// CAdES - WinCA Cert
        /// </summary>
        Cades
    }
}
