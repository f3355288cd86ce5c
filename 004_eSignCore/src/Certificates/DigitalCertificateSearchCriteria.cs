namespace eSign.Core.Certificates
{
	/// <summary>
	/// This enum is used to specify which certificate search criteria is to be used to find a certificate
	/// from the available certificates.
	/// </summary>
	public enum DigitalCertificateSearchCriteria
	{
		/// <summary>
		/// Common name of the subject dn of the certificate (CN)
		/// </summary>
		CommonNameCN,

		/// <summary>
		/// Organization name of the subject dn of the certificate (O)
		/// </summary>
		OrganizationO,

		/// <summary>
		/// Organizational Unit of the subject dn of the certificate (OU)
		/// </summary>
		OrganizationUnitOU,

		/// <summary>
		/// Email of the subject dn of the certificate (E)
		/// </summary>
		EmailE,

		/// <summary>
		/// Locality of the subject dn of the certificate (L)
		/// </summary>
		LocalityL,

		/// <summary>
		/// Country of the subject dn of the certificate (C)
		/// </summary>
		CountryC,

		/// <summary>
		/// State of the subject dn of the certificate (S)
		/// </summary>
		StateS,

		/// <summary>
		/// Title of the subject dn of the certficate (T)
		/// </summary>
		TitleT,

		/// <summary>
		/// The Thumbprint of the certificate
		/// </summary>
		Thumbprint,

		/// <summary>
		/// The serial number of the certificate
		/// </summary>
		SerialNumber
	}
}
