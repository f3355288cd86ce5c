using System.Security.Cryptography;

namespace eSign.Core.Certificates
{
	/// <summary>
	/// Determines if the class can provide an external signature of a message.
	/// </summary>
	public interface IExternalSignature
	{
		/// <summary>
		/// Returns the signed message.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="hashAlgorithm"></param>
		/// <returns></returns>
		byte[] ApplySignature(byte[] message, Oid hashAlgorithm);
	}
}
