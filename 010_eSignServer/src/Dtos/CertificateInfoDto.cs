/*
 * Certificate summary returned by CertsController.GetCertificates, including its validity window.
 */
using System;

namespace eSign.Server.Dtos
{
	internal class CertificateInfoDto
	{
		public string Thumbprint { get; set; }
		public string Subject { get; set; }
		public string Issuer { get; set; }
		public DateTime NotAfter { get; set; }
		public DateTime NotBefore { get; set; }
	}
}
