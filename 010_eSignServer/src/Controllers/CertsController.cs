/*
 * Lists certificates as DTOs and looks up a certificate's signature-algorithm pair by thumbprint,
 * using DigitalCertificate statics for listing and CertService for lookup.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using eSign.Core;
using eSign.Core.Certificates;
using eSign.Core.Signatures;
using eSign.Server.Dtos;
using eSign.Server.Services;

namespace eSign.Server.Controllers
{
	internal class CertsController
	{
		private readonly CertService _certService;

		public CertsController(CertService certService)
		{
			_certService = certService;
		}

		public IReadOnlyList<CertificateInfoDto> GetCertificates(string store, string issuerName, bool validOnly)
		{
			// A null issuer becomes an empty string before filtering.
			issuerName = issuerName ?? string.Empty;
			// Only the exact string "device" sets the device-store flag; any other value,
			// including null, passes false.
			var certs = DigitalCertificate.GetCertificates(validOnly, issuerName, store == "device");

			var list = new List<CertificateInfoDto>();
			for (int i = 0; i < certs.Count; i++)
			{
				var cert = certs[i];
				list.Add(new CertificateInfoDto
				{
					Issuer = DigitalCertificate.GetIssuerName(cert),
					Subject = DigitalCertificate.GetSubjectName(cert),
					Thumbprint = cert.Thumbprint,
					NotAfter = cert.NotAfter,
					NotBefore = cert.NotBefore
				});
			}

			return list;
		}

		public string GetHashAlgorithmOid(string thumbprint)
		{
			var certInfo = _certService.FindX509Cert(thumbprint);
			if (certInfo == null)
				throw new ArgumentException("Certificate not found", nameof(thumbprint));

			// The null-forgiving operator assumes the signature algorithm OID has a value; only
			// the second element of the returned pair is kept.
			var oidRaw = certInfo.SignatureAlgorithm.Value!;
			var (_, alg) = Oids.GetAlgorithmsFromSignatureOid(oidRaw);

			return alg;
		}
	}
}
