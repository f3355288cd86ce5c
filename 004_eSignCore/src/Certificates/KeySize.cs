namespace eSign.Core.Certificates
{
	/// <summary>
	/// This enum represents key sizes used for generating key pairs.
	/// </summary>
	public enum KeySize
	{
		/// <summary>
		/// Key Size of 512 Bits.
		/// </summary>
		KeySize512Bit = 512,

		/// <summary>
		/// Key Size of 1024 Bits.
		/// </summary>
		KeySize1024Bit = 1024,

		/// <summary>
		/// Key Size of 2048 Bits.
		/// </summary>
		KeySize2048Bit = 2048,

		/// <summary>
		/// Key Size of 4096 Bits.
		/// </summary>
		KeySize4096Bit = 4096
	}
}
