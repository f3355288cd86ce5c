/*
 * Signing algorithm choices pairing a digest (SHA-1, SHA-256, SHA-512, MD5) with RSA.
 */
namespace LibESign.Certificates
{
	public enum SignatureAlgorithm
	{
		SHA1WithRSA,
		SHA256WithRSA,
		SHA512WithRSA,
		MD5WithRSA
	}
}
