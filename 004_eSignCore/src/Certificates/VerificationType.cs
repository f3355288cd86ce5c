namespace eSign.Core.Certificates
{
	/// <summary>
	/// This enum represents different types of Revocation Checking methods.
	/// </summary>
	public enum VerificationType
	{
		/// <summary>
		/// Local time indicates to not check for revocation means we have to simply check if a
		/// certificate is expired or not.
		/// </summary>
		LocalTime,

		/// <summary>
		/// This enum tells that should we check fot certificate validation using OCSP Method. In this method
		/// an http connection is established with the OCSP Server and a question regarding the status of the
		/// certificate is asked accourding to issuer name and serial number. The signed answer is received to
		/// determine the status.
		/// </summary>
		OCSP,

		/// <summary>
		/// This enum tells that should we check certificate revocation status using CRL method. In this method
		/// we contact a location of certificateRevocationList Distribution URL and retrieve Signed CRL List. This
		/// CRL is searched for the serial number if match found we throw error.
		/// </summary>
		CRL,

		/// <summary>
		/// Check LDAP server.
		/// </summary>
		LDAP
	}
}
