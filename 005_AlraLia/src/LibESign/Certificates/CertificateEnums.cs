namespace LibESign.Certificates
{
	/// <summary>
	/// tình trạng hợp lệ của chứng thư số
	/// </summary>
	public enum CertificateStatus 
	{
		Valid,
		Revoked,
		Expired,
		Unknown,
		NotPresent
	}
	
	/// <summary>
	/// Certificate key usage types.
	/// </summary>
	public enum CertificateKeyUsage
	{
		/// <summary>
		/// Powers of two, so usages can be ORed together. For example, DigitalSignature |
		/// NonRepudiation = 0x80 | 0x40 = 0xC0.
		/// </summary>
		EncipherOnly		= 0x0001,
		CRLSigning			= 0x0002,
		CertificateSigning	= 0x0004,
		KeyAgreement		= 0x0008,
		DataEncipherment	= 0x0010,
		KeyEncipherment		= 0x0020,
		NonRepudiation		= 0x0040,
		DigitalSignature	= 0x0080,
		DecipherOnly		= 0x8000
	}
	
	/// <summary>
	/// No explicit values, so each member's number is its position. Reordering the members changes
	/// those numbers.
	/// </summary>
	public enum CertificateEnhancedKeyUsage
	{
		AnyPurpose,
		ClientAuthentication,
		CodeSigning,
		SecureEmail,
		IpsecEndSystem,
		IpsecTunnel,
		IpsecUser,
		OcspSigning,
		ServerAuthentication,
		SmartcardLogon,
		TimeStamping,
		DocumentSigning,
		NetscapeServerGatedCrypto,
		MicrosoftServerGatedCrypto
	}
	
	/// <summary>
	/// loai tim kiem chứng thư số
	/// </summary>
	public enum DigitalCertificateSearchCriteria
	{
		CommonNameCN,
		OrganizationO,
		OrganizationUnitOU,
		EmailE,
		LocalityL,
		CountryC,
		StateS,
		TitleT,
		Thumbprint,
		SerialNumber
	}
}
