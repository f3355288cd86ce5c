namespace eSign.Core.Certificates
{
	/// <summary>
	/// This enum represents key usage extension in certificate.
	/// </summary>
	public enum CertificateKeyUsage
	{
		/// <summary>
		/// Data Encipherment
		/// </summary>
		DataEncipherment = 16,

		/// <summary>
		/// Digital Signature
		/// </summary>
		DigitalSignature = 128,

		/// <summary>
		/// Key Encipherment
		/// </summary>
		KeyEncipherment = 32,

		/// <summary>
		/// Non Repudiation
		/// </summary>
		NonRepudiation = 64,

		/// <summary>
		/// CRL Signing
		/// </summary>
		CRLSigning = 2,

		/// <summary>
		/// Key certificate signing.
		/// </summary>
		CertificateSigning = 4,

		/// <summary>
		/// Key Agreement
		/// </summary>
		KeyAgreement = 8,

		/// <summary>
		/// Special encipherment only usage.
		/// </summary>
		EncipherOnly = 1,

		/// <summary>
		/// Special decipherment only usage.
		/// </summary>
		DecipherOnly = 32768
	}
}
