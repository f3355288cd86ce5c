using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using eSign.Core;
using eSign.Server;
using eSign.Server.Extensions;
using eSign.Server.Infrastructures;

namespace eSign.Stdio
{
    /// <summary>
    /// Native messaging host loop: reads length-prefixed requests from standard input, hands each
    /// to the message handler and writes replies through a queue so they leave in request order.
    /// </summary>
    public static class Program
    {
        public static void Run(string verb, string[] args)
        {
            // outout only results to Standard Output
            Log.WriteToConsole = false;

            // Need queuing because of bug in Chrome: https://bugs.chromium.org/p/chromium/issues/detail?id=1016649
            var queue = new ResponseQueue();

            // create client without client info
            using (var container = new ControllerContainerBuilder(new ServiceContainerBuilder().RegisterDefault()).RegisterDefault().Build())
            using (var client = new MessageHandler(container, null))
            {
                // Requests are read one at a time on this thread, but processing is asynchronous,
                // so several requests may be in flight while the next one is read.
                while (true)
                {
                    // read message from stdio
                    var message = Read();

                    // Force garbage collection to avoid memory leakage
                    GC.Collect();

                    // An empty read covers a closed input, a zero or negative length prefix and an
                    // empty body, so any of them ends the loop.
                    if (IsTerminateMessage(message))
                        break;

                    // A synchronous failure still gets a queued error reply, keeping one reply per
                    // request and preserving order.
                    try
                    {
                        // request message
                        var task = client.ProcessMessage(message, null);

                        // put task to queue, that will return result when task complete
                        queue.Push(task);
                    }
                    catch (Exception ex)
                    {
                        // handle error
                        queue.PushError(ex);
                    }
                    
                    // Force garbage collection to avoid memory leakage
                    GC.Collect();
                }

                // wait for all queue will processed
                while (!queue.Done) Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The text "-1" is treated as an explicit stop request in addition to empty input.
        /// </summary>
        private static bool IsTerminateMessage(string message)
        {
            return string.IsNullOrEmpty(message) || message == "-1";
        }

        /// <summary>
        /// Reads one message: a 4-byte length in native byte order, then that many bytes of UTF-8.
        /// For example, the bytes 05 00 00 00 announce a 5-byte message on little-endian Windows.
        /// </summary>
        private static string Read()
        {
            var inputStream = Console.OpenStandardInput();

            // it is unsafe to use with (var input = Console.OpenStandardInput()) here
            // Console.OpenStandardOutput () and Console.OpenStandardInput () always return the same instance of the stream
            // description: https://github.com/dotnet/runtime/issues/29150

            var buffer = new byte[4];
            // A pipe may deliver the prefix in parts, so it is read until all 4 bytes are in; an
            // input closed before that yields an empty string.
            if (ReadFully(inputStream, buffer, 4) < 4)
                return string.Empty;
            var totalLength = BitConverter.ToInt32(buffer, 0);
            // A zero or negative length produces an empty string, which the caller treats as
            // termination.
            if (totalLength <= 0)
                return string.Empty;

            // storage grows with the data actually received, not with the declared length
            var data = new MemoryStream();
            // The chunk is capped at 4096 bytes so a huge declared length does not allocate a huge
            // array up front.
            var chunk = new byte[Math.Min(totalLength, 4096)];

            // Reads exactly the declared bytes, so nothing of the next message is consumed.
            var totalRead = 0;
            while (totalRead < totalLength)
            {
                var read = inputStream.Read(chunk, 0, Math.Min(chunk.Length, totalLength - totalRead));
                // An input closed inside a message ends the loop like a closed input.
                if (read <= 0)
                    return string.Empty;

                data.Write(chunk, 0, read);
                totalRead += read;
            }

            // Decoded only once all bytes are in, so a character split across reads stays whole.
            return Encoding.UTF8.GetString(data.GetBuffer(), 0, (int)data.Length);
        }

        /// <summary>
        /// Reads until count bytes are in or the input ends; returns the number read.
        /// </summary>
        private static int ReadFully(Stream input, byte[] buffer, int count)
        {
            var total = 0;
            while (total < count)
            {
                var read = input.Read(buffer, total, count - total);
                if (read <= 0)
                    break;
                total += read;
            }
            return total;
        }
    }

    /// <summary>
    /// Holds pending replies in request order and writes each only after every earlier one has been
    /// written.
    /// </summary>
    class ResponseQueue
    {
        // Protocol help: https://developer.chrome.com/docs/apps/nativeMessaging/#native-messaging-host-protocol
        private const int MAX_MESSAGE = 1048576; // 1 MB
        /// <summary>
        /// Each chunk carries at most 314572 characters of the serialized reply. Re-serializing it
        /// as a JSON string can escape and grow it, and this margin keeps each sent chunk under the
        /// 1 MB limit.
        /// </summary>
        private const int CHUNK_DATA_SIZE = 314572; // 0.3 MB
        private const int BUFFER_SIZE = 4096; // OS pipe buffer size

        readonly Queue<Task<Result<object>>> queue = new Queue<Task<Result<object>>>();

        private readonly object sync = new object();

        public ResponseQueue()
        {
            // empty queue
            Done = true;
        }

        /// <summary>
        /// True only while nothing is queued; Run waits on it before disposing the handler.
        /// </summary>
        public bool Done { get; private set; }

        public void Push(Task<Result<object>> t)
        {
            lock (sync)
            {
                queue.Enqueue(t);
                // Cleared under the same lock as the enqueue so Run cannot see Done between the
                // enqueue and the flag change.
                Done = false;
            }

            // when task complete handle read response
            t.ContinueWith(TaskComplete);
        }

        public void PushError(Exception ex)
        {
            var r = Result<object>.FromException(ex);
            var t = Task.FromResult(r);
            Push(t);
        }

        /// <summary>
        /// Any completion drains the queue from the head, so a fast reply behind a slow one waits
        /// and then goes out when the slow one finishes.
        /// </summary>
        private void TaskComplete(Task<Result<object>> t)
        {
            lock (sync)
            {
                // handle all completed tasks, but if firs task is not completed no sence to waste time
                while (queue.Count > 0)
                {
                    // peek and no withdraw (because need to process it)
                    var q = queue.Peek();

                    // check task is complete
                    if (!q.IsCompleted)
                        break; // stop process

                    // withdraw
                    queue.Dequeue();

                    // get response
                    var r = q.Result;

                    // serialize response
                    var response = DataSerializer.Serialize(r);
                    // The limit is measured in UTF-8 bytes because the host protocol limits the
                    // encoded size, not the character count.
                    var length = Encoding.UTF8.GetByteCount(response);
                    using (var output = Console.OpenStandardOutput())
                    {
                        // big message, need to chunk it
                        if (length > MAX_MESSAGE)
                            SendMessageChunks(output, response);
                        else
                            SendMessageSimple(output, response);
                    }

                    // Force garbage collection to avoid memory leakage
                    GC.Collect();

                    // Done is set only once the queue is empty, so Run does not exit while replies
                    // remain.
                    if (queue.Count == 0)
                        Done = true; // empty queue - done
                }
            }
        }

        private void SendMessageSimple(Stream output, string message)
        {
            // encode
            var data = Encoding.UTF8.GetBytes(message);

            // first 4 bytes - message length
            var totalLength = data.Length;
            // The length is written little-endian byte by byte, regardless of platform endianness.
            output.WriteByte((byte)((totalLength >> 0) & 0xFF));
            output.WriteByte((byte)((totalLength >> 8) & 0xFF));
            output.WriteByte((byte)((totalLength >> 16) & 0xFF));
            output.WriteByte((byte)((totalLength >> 24) & 0xFF));

            // next - message content, sent by buffer size chunks
            var sourceOffset = 0;
            while (sourceOffset < totalLength)
            {
                var length = Math.Min(BUFFER_SIZE, totalLength - sourceOffset);
                output.Write(data, sourceOffset, length);
                sourceOffset += length;
            }
        }

        /// <summary>
        /// Sends a header message with the total character count, then the serialized text in
        /// pieces, each piece as its own JSON string message. The receiver concatenates the pieces
        /// to rebuild the reply.
        /// </summary>
        private void SendMessageChunks(Stream output, string message)
        {
            // total length of the message
            var totalLength = message.Length;

            var sourceOffset = 0;

            // first chunk with total length
            var header = DataSerializer.Serialize(new { chunked = true, chunk_total = totalLength });
            SendMessageSimple(output, header);

            // all chunks
            while (sourceOffset < totalLength)
            {
                var length = Math.Min(CHUNK_DATA_SIZE, totalLength - sourceOffset);
                var json = message.Substring(sourceOffset, length);
                sourceOffset += length;

                // serialize
                var chunk = DataSerializer.Serialize(json);

                // send
                SendMessageSimple(output, chunk);
            }
        }
    }
}
