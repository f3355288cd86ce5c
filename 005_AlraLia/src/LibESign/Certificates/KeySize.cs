/*
 * RSA key lengths, each member's value equal to its size in bits.
 */
namespace LibESign.Certificates
{
	public enum KeySize
	{
		KeySize512Bit = 512,
		KeySize1024Bit = 1024,
		KeySize2048Bit = 2048,
		KeySize4096Bit = 4096
	}
}
