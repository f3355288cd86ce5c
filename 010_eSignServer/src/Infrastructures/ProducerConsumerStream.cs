/*
 * Both ends share one lock and one queue of byte chunks. Write copies the caller's bytes into new
 * chunks and blocks on the monitor while the unread count is at capacity, and Read drains chunks
 * from the head, which frees room for the writer. Every change of state pulses all waiters,
 * because the writer and the reader wait on the same monitor for different conditions. Closing the
 * writer end or disposing this object completes the pipe, and closing the reader end throws away
 * what is buffered and lets a blocked writer return.
 */
using eSign.Server.Abstraction;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace eSign.Server.Infrastructures
{
    /// <summary>
    /// A pipe in memory: what is written to Writer is read from GetReader() while it arrives. The
    /// reader waits for more data until the writer is closed or this object is disposed, then
    /// reads what is left and gets end of stream. The writer waits while capacity bytes are
    /// buffered and unread.
    /// </summary>
    public class ProducerConsumerStream : IConsumerStreamProvider, IDisposable
    {
        private readonly object _sync = new object();
        private readonly Queue<byte[]> _chunks = new Queue<byte[]>();
        private readonly int _capacity;
        /// <summary>
        /// Bytes of the head chunk already read; it goes back to 0 whenever that chunk is dequeued.
        /// </summary>
        private int _headOffset;
        /// <summary>
        /// Unread bytes over all chunks, minus what the head offset has already consumed; this is
        /// the count that is checked against capacity.
        /// </summary>
        private long _buffered;
        private bool _completed;
        private bool _readerClosed;
        private readonly Stream _reader;

        public ProducerConsumerStream(int capacity)
        {
            _capacity = capacity;
            Writer = new WriterStream(this);
            _reader = new ReaderStream(this);
        }

        public Stream Writer { get; }

        public Stream GetReader()
        {
            return _reader;
        }

        /// <summary>
        /// Ends the writing side; data already written can still be read.
        /// </summary>
        public void Dispose()
        {
            Complete();
        }

        private void Complete()
        {
            lock (_sync)
            {
                _completed = true;
                Monitor.PulseAll(_sync);
            }
        }

        private void Write(byte[] buffer, int offset, int count)
        {
            lock (_sync)
            {
                // A write after the writer end is closed or this object is disposed throws.
                if (_completed)
                    throw new ObjectDisposedException(nameof(Writer));

                // A write bigger than the free room is split. With capacity 4 and 3 bytes unread,
                // a 6-byte write enqueues 1 byte, waits, then enqueues the rest as reads free
                // room.
                while (count > 0)
                {
                    while (_buffered >= _capacity && !_readerClosed)
                        Monitor.Wait(_sync);
                    // Nobody will read any more, so the rest is dropped.
                    if (_readerClosed)
                        return;

                    var n = (int)Math.Min(count, _capacity - _buffered);
                    var chunk = new byte[n];
                    Buffer.BlockCopy(buffer, offset, chunk, 0, n);
                    _chunks.Enqueue(chunk);
                    _buffered += n;
                    offset += n;
                    count -= n;
                    Monitor.PulseAll(_sync);
                }
            }
        }

        private int Read(byte[] buffer, int offset, int count)
        {
            lock (_sync)
            {
                // This blocks until a chunk arrives, so 0 (end of stream) comes back only once the
                // pipe is complete and the queue is empty.
                while (_chunks.Count == 0 && !_completed)
                    Monitor.Wait(_sync);

                var read = 0;
                // A read may span chunks and stop inside one. With chunks of 3 and 5 bytes and a
                // count of 4, it takes the whole first chunk and 1 byte of the second, leaving the
                // head offset at 1.
                while (read < count && _chunks.Count > 0)
                {
                    var head = _chunks.Peek();
                    var n = Math.Min(count - read, head.Length - _headOffset);
                    Buffer.BlockCopy(head, _headOffset, buffer, offset + read, n);
                    read += n;
                    _headOffset += n;
                    if (_headOffset == head.Length)
                    {
                        _chunks.Dequeue();
                        _headOffset = 0;
                    }
                }
                _buffered -= read;
                // Room freed here wakes a writer that is waiting at capacity.
                Monitor.PulseAll(_sync);
                return read;
            }
        }

        private void CloseReader()
        {
            lock (_sync)
            {
                _readerClosed = true;
                // Dropping the unread data and zeroing the count release a writer stuck at
                // capacity, and its loop then sees the closed reader and returns.
                _chunks.Clear();
                _buffered = 0;
                Monitor.PulseAll(_sync);
            }
        }

        /// <summary>
        /// Both ends are forward-only, so seeking, length and position throw. Flush does nothing
        /// because Write hands the bytes over at once.
        /// </summary>
        private abstract class PipeEnd : Stream
        {
            protected readonly ProducerConsumerStream Owner;

            protected PipeEnd(ProducerConsumerStream owner)
            {
                Owner = owner;
            }

            public override bool CanSeek => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }

        private class WriterStream : PipeEnd
        {
            public WriterStream(ProducerConsumerStream owner) : base(owner) { }

            public override bool CanRead => false;
            public override bool CanWrite => true;
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => Owner.Write(buffer, offset, count);

            /// <summary>
            /// Closing the writer end is what lets a waiting reader drain the rest and reach end of
            /// stream.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                Owner.Complete();
                base.Dispose(disposing);
            }
        }

        private class ReaderStream : PipeEnd
        {
            public ReaderStream(ProducerConsumerStream owner) : base(owner) { }

            public override bool CanRead => true;
            public override bool CanWrite => false;
            public override int Read(byte[] buffer, int offset, int count) => Owner.Read(buffer, offset, count);
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                // After this, reads still take the lock but find nothing, and every later write is
                // dropped.
                Owner.CloseReader();
                base.Dispose(disposing);
            }
        }
    }
}
