/*
 * Interface for signing a message externally with a given hash algorithm.
 */
using System.Security.Cryptography;

namespace LibESign.Certificates
{
	public interface IExternalSignature
	{
		byte[] ApplySignature(byte[] message, Oid hashAlgorithm);
	}
}
