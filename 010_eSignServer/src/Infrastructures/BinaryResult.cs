/*
 * Pairs an arbitrary message object with a binary stream, both settable.
 */
using eSign.Server.Abstraction;
using System.IO;

namespace eSign.Server.Infrastructures
{
    public class BinaryResult
    {
        public object Message { get; set; }
        public Stream BinaryStream { get; set; }
    }
}
