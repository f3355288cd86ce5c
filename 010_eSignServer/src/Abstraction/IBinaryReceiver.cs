/*
 * Contract for a receiver that takes byte chunks through Receive, exposes IsCompleted, and yields
 * an object from BeginReceive.
 */
using System.Threading.Tasks;

namespace eSign.Server.Abstraction
{
	public interface IBinaryReceiver
	{
		bool IsCompleted { get; }

		Task<object> BeginReceive();

		void Receive(byte[] data);
	}
}
