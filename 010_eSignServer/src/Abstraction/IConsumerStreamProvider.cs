/*
 * Contract for a type that supplies a readable Stream through GetReader.
 */
namespace eSign.Server.Abstraction
{
	public interface IConsumerStreamProvider
	{
		System.IO.Stream GetReader();
	}
}
