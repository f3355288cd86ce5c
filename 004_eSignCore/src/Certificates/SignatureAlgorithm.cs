namespace eSign.Core.Certificates
{
	/// <summary>
	/// This enum represents signature algorithms used in pkcs10 sign operations.
	/// </summary>
	public enum SignatureAlgorithm
	{
		/// <summary>
		/// SHA1 with RSA Signature
		/// </summary>
		SHA1WithRSA,

		/// <summary>
		/// SHA256 with RSA Signature
		/// </summary>
		SHA256WithRSA,

		/// <summary>
		/// SHA512 with RSA Signature
		/// </summary>
		SHA512WithRSA,

		/// <summary>
		/// MD5 with RSA Signature
		/// </summary>
		MD5WithRSA
	}
}
