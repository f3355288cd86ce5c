/*
 * Result of hash signing: Base64 signature and certificate strings, with CertFormat serialized by
 * Json.NET as the enum member name.
 */
using eSign.Core.Signatures;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace eSign.Server.Dtos
{
	internal class SignHashResult
	{
		public string Signature { get; set; }
		public string Certificate { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public CryptoMessageFormat CertFormat { get; set; }
	}
}
