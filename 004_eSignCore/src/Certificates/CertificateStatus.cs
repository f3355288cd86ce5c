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
		NotPresent,

		/// <summary>
		/// No problem found; the same value as Valid.
		/// </summary>
		None = Valid,

		/// <summary>
		/// The CRL lists the certificate.
		/// </summary>
		RevokedByCRL = NotPresent + 1,

		/// <summary>
		/// The OCSP responder answers that the certificate is revoked.
		/// </summary>
		RevokedByOCSP,

		/// <summary>
		/// Neither a valid OCSP answer nor a CRL could be obtained.
		/// </summary>
		CannotConnectToServer,

		/// <summary>
		/// The certificate cannot be checked.
		/// </summary>
		InvalidCertificate
	}
}
