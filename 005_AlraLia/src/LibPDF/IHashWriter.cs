/*
 * Accumulator fed ints or byte ranges, exposing a long Value and Reset.
 */
namespace LibPDF
{
	internal interface IHashWriter
	{
		long Value { get; }

		void Reset();

		void Write(int value);

		void Write(byte[] buffer);

		void Write(byte[] buffer, int offset, int count);
	}
}
