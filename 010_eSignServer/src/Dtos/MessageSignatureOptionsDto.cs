/*
 * Message-signing options that SignatureController.SignMessage unpacks; Detached starts as true
 * unless set otherwise.
 */
using eSign.Core.Signatures;

namespace eSign.Server.Dtos
{
	internal class MessageSignatureOptionsDto
	{
		public string CertThumbprint { get; set; }
		public bool Detached { get; set; } = true;
		public SigningTimeType SigningTime { get; set; }
		public CryptoMessageFormat Format { get; set; }
	}
}
