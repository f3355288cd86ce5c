/*
 * Contract for anything that hands out a Stream to read from.
 */
using System.IO;

namespace eSign.Server.Interfaces
{
    public interface IConsumerStreamProvider
    {
        Stream GetReader();
    }
}
