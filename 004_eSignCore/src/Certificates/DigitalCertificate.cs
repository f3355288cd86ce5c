using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using eSign.Core.Signatures;

namespace eSign.Core.Certificates
{
	/// <summary>
	/// Lấy, chọn và kiểm tra chứng thư số trong kho CurrentUser\My.
	/// </summary>
	public static class DigitalCertificate
	{
		/// <summary>
		/// Returns the certificates of CurrentUser\My that have a private key. With showLocal false only
		/// those whose key is on a hardware device (USB token, smart card) are kept; with true the ones whose
		/// key is stored on this computer are kept as well. validOnly keeps the certificates within their
		/// validity dates. issuerName keeps those whose issuer contains it, ignoring case; null or empty means
		/// no filter.
		/// </summary>
		public static X509Certificate2Collection GetCertificates(bool validOnly, string issuerName, bool showLocal)
		{
			var list = new X509Certificate2Collection();
			var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);
			try
			{
				var now = DateTime.Now;
				foreach (var cert in store.Certificates)
				{
					if (!cert.HasPrivateKey)
						continue;
					if (validOnly && (now < cert.NotBefore || now > cert.NotAfter))
						continue;
					if (!string.IsNullOrEmpty(issuerName) && cert.Issuer.IndexOf(issuerName, StringComparison.OrdinalIgnoreCase) < 0)
						continue;
					if (!showLocal && IsLocalKey(cert))
						continue;
					list.Add(cert);
				}
			}
			finally
			{
				store.Close();
			}
			return list;
		}

		/// <summary>
		/// Tên hiển thị của đơn vị cấp chứng thư
		/// </summary>
		public static string GetIssuerName(X509Certificate2 cert)
		{
			return cert.GetNameInfo(X509NameType.SimpleName, true);
		}

		/// <summary>
		/// Tên hiển thị của chủ chứng thư
		/// </summary>
		public static string GetSubjectName(X509Certificate2 cert)
		{
			return cert.GetNameInfo(X509NameType.SimpleName, false);
		}

		/// <summary>
		/// Shows the certificates of <see cref="GetCertificates"/> in the system picker. Returns null when
		/// the user cancels or picks nothing.
		/// </summary>
		public static X509Certificate2 LoadCertificate(bool validOnly, string issuer, string title, string message, bool showLocal)
		{
			var certs = GetCertificates(validOnly, issuer, showLocal);
			var selected = X509Certificate2UI.SelectFromCollection(certs, title, message, X509SelectionFlag.SingleSelection);
			return selected.Count > 0 ? selected[0] : null;
		}

		/// <summary>
		/// Checks the validity dates, then revocation as the type asks: OCSP (falling back to the CRL when no
		/// valid OCSP answer comes) or CRL. LocalTime checks the dates only.
		/// </summary>
		public static CertificateStatus VerifyDigitalCertificate(X509Certificate2 cert, VerificationType type)
		{
			var now = DateTime.Now;
			if (now < cert.NotBefore || now > cert.NotAfter)
				return CertificateStatus.Expired;

			var manager = new CertificateManager(cert);
			switch (type)
			{
				case VerificationType.LocalTime:
					return CertificateStatus.Valid;

				case VerificationType.OCSP:
					bool? ocspRevoked = manager.IsRevokedByOCSP();
					if (ocspRevoked.HasValue)
						return ocspRevoked.Value ? CertificateStatus.Revoked : CertificateStatus.Valid;
					goto case VerificationType.CRL;

				case VerificationType.CRL:
					bool? crlRevoked = manager.IsRevokedByCRL();
					if (!crlRevoked.HasValue)
						return CertificateStatus.Unknown;
					return crlRevoked.Value ? CertificateStatus.Revoked : CertificateStatus.Valid;

				default:
					return CertificateStatus.Unknown;
			}
		}

		/// <summary>
		/// True when the private key is held by a software provider on this computer rather than on a
		/// hardware or removable device. A key that cannot be opened counts as not local.
		/// </summary>
		private static bool IsLocalKey(X509Certificate2 cert)
		{
			try
			{
				var csp = cert.PrivateKey as ICspAsymmetricAlgorithm;
				return csp != null && !csp.CspKeyContainerInfo.HardwareDevice && !csp.CspKeyContainerInfo.Removable;
			}
			catch
			{
				return false;
			}
		}
	}
}
