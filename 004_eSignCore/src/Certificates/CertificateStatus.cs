using System;

namespace eSign.Core.Certificates
{
	/// <summary>
	/// This Enum represents all possible status values of a certificate.
	/// </summary>
	public enum CertificateStatus
	{
		/// <summary>
		/// Certificate status is Valid.
		/// </summary>
		Valid,

		/// <summary>
		/// Certificate status is revoked.
		/// </summary>
		Revoked,

		/// <summary>
		/// Certificate is expired.
		/// </summary>
		Expired,

		/// <summary>
		/// Status of certificate is unknown.
		/// </summary>
		Unknown,

		/// <summary>
		/// Certificate is not present in OCSP Response. This is also the case if the response type is invalid.
		/// </summary>
		NotPresent
	}
}
