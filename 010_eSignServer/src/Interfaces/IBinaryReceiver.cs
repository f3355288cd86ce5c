/*
 * Contract for taking byte data by calls, with a completion flag and a task-returning start.
 */
using System.Threading.Tasks;

namespace eSign.Server.Interfaces
{
    public interface IBinaryReceiver
    {
        bool IsCompleted { get; }
        Task<object> BeginReceive();
        void Receive(byte[] data);
    }
}
