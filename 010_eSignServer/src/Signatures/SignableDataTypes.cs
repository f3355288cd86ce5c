/*
 * Lowercase string tags for the signable data kinds: PDF, Office, XML and generic data.
 */
namespace eSign.Server.Signatures
{
	internal static class SignableDataTypes
	{
		public const string DT_PDF = "pdf";
		public const string DT_MSOFFICE = "msoffice";
		public const string DT_XML = "xml";
		public const string DT_DATA = "data";
	}
}
