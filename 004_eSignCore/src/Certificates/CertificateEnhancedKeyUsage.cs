using System;

namespace eSign.Core.Certificates
{
	/// <summary>
	/// This Enum reprsents values of Enhanced Key Usage extension in certificate.
	/// </summary>
	public enum CertificateEnhancedKeyUsage
	{
		/// <summary>
		/// Use this option if there is no Enhanced Key Usage Constratin in the certificate.
		/// </summary>
		AnyPurpose,

		/// <summary>
		/// TLS Client
		/// </summary>
		ClientAuthentication,

		/// <summary>
		/// Code Signing
		/// </summary>
		CodeSigning,

		/// <summary>
		/// Secure Email only.
		/// </summary>
		SecureEmail,

		/// <summary>
		/// IPSec End System
		/// </summary>
		IpsecEndSystem,

		/// <summary>
		/// IPsec Tunnel
		/// </summary>
		IpsecTunnel,

		/// <summary>
		/// IPsec User
		/// </summary>
		IpsecUser,

		/// <summary>
		/// OCSP Signing
		/// </summary>
		OcspSigning,

		/// <summary>
		/// TLS Server
		/// </summary>
		ServerAuthentication,

		/// <summary>
		/// Smartcard
		/// </summary>
		SmartcardLogon,

		/// <summary>
		/// Timestamping
		/// </summary>
		TimeStamping,

		/// <summary>
		/// Document signing
		/// </summary>
		DocumentSigning,

		/// <summary>
		/// Server Gated Crypto purposes are listed last, after the documented usages, so existing
		/// values keep their order.
		/// </summary>
		NetscapeServerGatedCrypto,

		/// <summary>
		/// Keep new members appended at the end, since the numeric values follow declaration order.
		/// </summary>
		MicrosoftServerGatedCrypto
	}
}
