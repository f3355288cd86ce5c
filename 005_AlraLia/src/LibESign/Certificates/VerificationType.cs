namespace LibESign.Certificates
{
	/// <summary>
	/// Selects the source used to decide a certificate's status.
	/// </summary>
	public enum VerificationType
	{
		/// <summary>
		/// Based on system time.
		/// </summary>
		LocalTime,
		/// <summary>
		/// Based on online OCSP.
		/// </summary>
		OCSP,
		/// <summary>
		/// Based on last listed CRL.
		/// </summary>
		CRL,
		/// <summary>
		/// Based on online LDAP.
		/// </summary>
		LDAP
	}
}
