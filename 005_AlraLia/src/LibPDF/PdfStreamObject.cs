using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO.Compression;

namespace LibPDF
{
    /// <summary>
    /// A stream object whose raw bytes are copied out of _source._stream and written back unchanged.
    /// </summary>
    internal class PdfStreamObject : PageEntry
    {
        private byte[] _streamData;
        private int _headerLength;
        private int _streamLength;

        /*
         * This is the copy constructor, used when an object in the
         * xref table is reloaded.
         */
        internal PdfStreamObject(PageEntry obj)
        {
            _position = obj._position;
            _length = obj._length;
            _text = obj._text;
            _r = obj._r;
            _source = obj._source;

            LoadStream();
  
        }
        private void LoadStream()
        {
            // The header runs through the stream keyword and the whitespace after it.
            Match match = Regex.Match(_text, @"stream\s*");


            this._headerLength= match.Index+match.Value.Length;

            this._streamLength= this._length - this._headerLength;

            // Clamps the body length to the bytes left in _stream after its start, and to at least
            // zero: with length 1000, _position 900 and header 60, 40 bytes remain.
            long available = this._source._stream.Length - ((long)this._position + this._headerLength);
            if (available < 0)
            {
                available = 0;
            }
            if (this._streamLength < 0)
            {
                this._streamLength = 0;
            }
            else if (this._streamLength > available)
            {
                this._streamLength = (int)available;
            }

            this._streamData = new byte[this._streamLength];

            
            this._source._stream.Seek(this._position + this._headerLength, SeekOrigin.Begin);

            this._source._stream.Read(this._streamData, 0, _streamLength);

            // Seeks back and rereads the header text into _text.
            this._source._stream.Seek(this._position, SeekOrigin.Begin);
            

            System.IO.StreamReader reader = new StreamReader(this._source._stream);

            char[]  c = new char[_headerLength];

            reader.ReadBlock(c, 0, _headerLength);

            StringBuilder builder = new StringBuilder();
            builder.Append(c);
            this._text = builder.ToString();
        }



        internal override void LoadFrom(Hashtable references)
        {
            base.LoadFrom(references);
        }

        internal override long WriteTo2(Stream stream)
        {
            StreamWriter writer = new StreamWriter(stream);


            writer.Write(this._text);
            // Flushed before the raw bytes go straight to stream, so the header lands first;
            // closing the writer would also close stream.
            writer.Flush();

            new MemoryStream(this._streamData).WriteTo(stream);

            writer.Flush();

            // Counts header characters, not encoded bytes.
            return (long)(this._streamLength + this._text.Length);
        }
    }
}
