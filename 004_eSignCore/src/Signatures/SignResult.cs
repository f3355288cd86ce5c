namespace eSign.Core.Signatures
{
	/// <summary>
	/// This enum defines values whether a file has been signed successfully.
	/// </summary>
	public enum SignResult
	{
		/// <summary>
		/// File is signed successfully.
		/// </summary>
		Success,

		/// <summary>
		/// Sign operation is cancelled by the user.
		/// </summary>
		Cancelled,

		/// <summary>
		/// This enum tells that no certificate has been selected by user.
		/// </summary>
		NoCertificateSelected,

		/// <summary>
		/// This indicates that the certificate selected does not fulfill the required criteria.
		/// </summary>
		InvalidCertificate,

		/// <summary>
		/// This enum indicates that requested certificate is not found.
		/// </summary>
		CertificateNotFound,

		/// <summary>
		/// This enum tells that the TSA uri given in the connection does not support timestamping.
		/// </summary>
		InvalidTSAUrl,

		/// <summary>
		/// This enum tells that timestamp request has failed.
		/// </summary>
		TimestampRequestFail,

		/// <summary>
		/// Invalid Pdf
		/// </summary>
		InvalidPDF,

		/// <summary>
		/// Error in Conversion Process
		/// </summary>
		ConvertError,
        
		/// <summary>
		/// Any other error that is not specified.
		/// </summary>
		Error
	}
}
