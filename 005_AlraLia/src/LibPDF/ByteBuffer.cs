/*
 * Holds a growable byte array in which only the first Length bytes are content, and lets PDF text
 * be searched, edited and written as single-byte characters. Appends call EnsureCapacity and
 * inserts call ReserveForInsert. Both end in Reallocate, which swaps in a larger zeroed array
 * whose size is a multiple of the current capacity. Appends copy onto the end of Data. Prepend and
 * InsertBuffer take the old array back from ReserveForInsert and copy its bytes around the gap
 * they open. Text becomes bytes by keeping each char's low byte, and bytes become text by widening
 * each byte to a char.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Compression;

namespace LibPDF {
    // just a class used by pdfObject to read a string of bytes.
    internal class ByteBuffer
    {
        /// <summary>
        /// The backing array may be longer than Length; bytes past Length are spare room, not
        /// content.
        /// </summary>
        internal byte[] Data;
        internal int    Length;
        /// <summary>
        /// Matches Data.Length after each constructor and each Reallocate, and also sets the growth
        /// step inside Reallocate.
        /// </summary>
        private int     _capacity;

        internal ByteBuffer()
        {
            _capacity = 512; //page size
            Data = new byte[_capacity];
            Length = 0;

        }
        internal ByteBuffer(byte[] src)
        {
            Length = src.Length;
            // Capacity equals the content size, so the first append reallocates; growth then steps
            // in multiples of this length, or of 512 when src is empty.
            _capacity = Length;
            // Cloned so that later edits do not change the caller's array.
            Data = (byte[])src.Clone();
        }
        internal ByteBuffer(int allocate)
        {
            _capacity = allocate;
            Data = new byte[_capacity];
            Length = 0;
        }
        //for internal use we want to get n bytes (for insert)
        private byte[] ReserveForInsert(int count)
        {
            // Always allocates a fresh array, even when room remains, and returns the old one
            // without copying it; the caller must copy the old bytes into Data around the
            // insertion gap.
            return Reallocate(Length+count, false);
        }

        //for internal use we want to get n bytes (for append)
        private byte[] EnsureCapacity(int count)
        {
            // Grows only when content plus count would pass the capacity; the append callers
            // ignore the return value and write into Data after this call.
            if (Length+count > _capacity)
            {
                return Reallocate(Length+count, true);
            }
            
            return Data;
        }

        //get space for contents reallocate if needed
        private byte[] Reallocate(int _setto, bool copy)
        {
            // Rounds the request up to a whole multiple of the current capacity (512 when it is
            // 0): with capacity 512 and a request of 700, _pages is 2 and newsize is 1024.
            int _page = _capacity > 0 ? _capacity : 512;
            int _pages = (_setto + _page-1) / _page;

            int newsize = _pages * _page;

            byte[] newContent = new byte[newsize];

            // Append paths keep the old bytes in place here; insert paths skip this copy and move
            // the bytes themselves from the returned array.
            if (copy)
            {
                System.Array.Copy(Data, 0, newContent, 0, _capacity);                    
            }

            _capacity = newsize;

            // The old array is returned so that an insert can still copy from it after Data is
            // replaced.
            byte [] retval = Data;

            Data = newContent;


            return retval;
        }


        internal void Reset()
        {
            // Only Length is cleared; the array and its capacity are kept, so the buffer can be
            // reused without allocating.
            Length = 0;
        }

        internal void Append(string  text)
        {

            int len = text.Length;
            int totallen = len;
            EnsureCapacity(totallen);

            for(int j=0; j<len; j++)
            {
                // The cast keeps the low byte, so chars up to 255 map one to one and higher chars
                // lose their high byte.
                Data[Length+j] = (byte)text[j];
            }

            Length += totallen;

        }

        internal void Append(ByteBuffer other)
        {
            int len = other.Length;

            EnsureCapacity(len); 


            System.Array.Copy(other.Data, 0, Data, Length, len);

            Length += len;
            
        }

        internal void Append(ByteBuffer other, int offset)
        {
            int len = other.Length;

            EnsureCapacity(len); 

            // An offset at or past the end copies nothing; otherwise the bytes from offset to the
            // end are added, so Length 10 and offset 4 add 6 bytes.
            if (offset >= len)
            {
                return;
            }

            System.Array.Copy(other.Data, offset, Data, Length, len-offset);

            Length += len-offset;
            
        }

        internal void Append(ByteBuffer other, int start, int count)
        {

            int len;

            // Here len is an end index in other, not a count: start 2 and count 5 on a 4-byte
            // source give len 4, copy indices 2 and 3, and add 2 to Length.
            if (count + start > other.Length)
            {
                len = other.Length;
            }
            else
            {
                len = count + start;

            }

            EnsureCapacity(len);

            for (int j = start; j < len; j++)
            {

                Data[Length + j - start] = other.Data[j];
            }

            Length += len - start;
        }

        internal void AppendBytes(ByteBuffer other, int start, int count)
        {
            // A start at or past the end of other appends nothing.
            if (start >= other.Length)
            {
                return;
            }

            int len;

            // Here len is a byte count, cut to what remains: start 3 and count 10 on an 8-byte
            // source copy 5 bytes.
            if (count + start > other.Length)
            {
                len = other.Length-start;
            }
            else
            {
                len = count;
            }

            EnsureCapacity(count);

            System.Array.Copy(other.Data, start, Data, Length, len);

            Length += len;
        }


 
        internal void InsertBuffer( ByteBuffer other, int offset)
        {
            int len = other.Length;
            int org = 0;
            bool atend = true;

            // An empty source leaves the buffer unchanged.
            if (len == 0)
                return;

            // An offset past the end widens the insert by the gap, which stays zero from the fresh
            // array: Length 4, offset 6 and a 3-byte source give len 5 and Length 9, with bytes 4
            // and 5 zero.
            if (offset > Length)
            {
                len += offset - Length;
                atend = false;
            }

            byte[] xtend = ReserveForInsert(len);

            // Bytes before offset return to their old places and the tail moves right by len,
            // leaving the gap for other.
            if (atend)
            {
                Array.Copy(xtend, 0, Data, 0, offset);
                Array.Copy(xtend, offset, Data, offset+len, Length-offset);
            }
            else
            {
                // When the insert lands past the end there is no tail to move, so the old content
                // is copied as a whole.
                Array.Copy(xtend, 0, Data, 0, Length);
            }
            





            Array.Copy(other.Data, 0, Data, offset, other.Length);

            Length += len;

        }

        internal void Prepend(string  text)
        {
            int len = text.Length;

            if (len == 0)
                return;

            // Old content is copied from the returned array starting at index len, and the text
            // then fills indices 0 to len-1.
            byte[] xtend = ReserveForInsert(len);

            Array.Copy(xtend, 0, Data, len, Length);

            for(int j=0; j<len; j++)
            {
                Data[j] = (byte)text[j];
            }

            Length += len;


        }
        internal void Prepend(ByteBuffer other)
        {
            InsertBuffer(other, 0);
        }
        internal void Append(byte other)
        {
            EnsureCapacity(1);
            Data[Length++] = other;
        }

        internal byte[] ToArray() { return ToArray(this); }

        /// <summary>
        /// Returns a copy trimmed to other.Length, so later edits to other do not reach the result.
        /// </summary>
        internal byte[] ToArray(ByteBuffer other)
        {
            byte[] retval = new byte[other.Length];

            Array.Copy(other.Data, 0, retval, 0, other.Length);

            return retval;
        }
        internal string ToText()
        {
            char[] retval = new Char[Length];
            for (int i = 0; i < Length; i++)
            {
                // Each byte widens to a char in the range 0 to 255, the reverse of the byte cast
                // in Append(string).
                retval[i] = (char)Data[i];
            }

            return new String(retval);
        }

        internal string ToText(int start)
        {

            // Returns null, not an empty string, when start is at or past the end.
            if (start >= Length)
            {
                return null;
            }

            char[] retval = new Char[Length-start];
            for (int i = start; i < Length; i++)
            {
                retval[i-start] = (char)Data[i];
            }

            return new String(retval);
        }

        internal void RemoveRange(int offset, int size)
        {
            // A range that reaches past the end is ignored and the buffer is left unchanged.
            if (offset+size > Length)
            {
                return;
            }

            // Moves the bytes after the range left over it: Length 10, offset 2 and size 3 copy
            // bytes 5 to 9 into 2 to 6 and leave Length 7.
            for (int i = 0; offset+i+size < Length; i++)
            {
                Data[(offset) + i] = Data[(offset+size) + i];
            }

            Length -= size;
        }

        internal ByteBuffer ReadNullTerminated(int offset)
        {
            ByteBuffer result = new ByteBuffer(128);

            // Stops at the first zero byte or at Length; the zero itself is not copied into the
            // result.
            for (int i = offset; i < Length && Data[i] != 0; i++)
            {
                result.Append(Data[i]);
            }

            return result;
        }

        internal int FindIgnoreCase(string text)
        {
            int retval=-1;

            int slen = text.Length;

            // The retval test in the loop condition stops at the first match, so the lowest index
            // wins; text longer than the buffer gives -1, and empty text matches at 0.
            for (int i = 0; i <= Length - slen && retval == -1; i++)
            {
                bool isok = true;

                for (int _idx = 0; _idx < slen; _idx++)
                {
                    if (char.ToLower(text[_idx]) != char.ToLower((char)Data[i + _idx]))
                    {
                        isok = false;
                    }
                }
                if (isok)
                {
                    retval = i;
                }

            }

            return retval;
        }

        internal int FindIgnoreCase(int start, string text)
        {
            int retval=-1;

            int slen = text.Length;

            // Works like FindIgnoreCase but starts scanning at start; a start past Length minus
            // the text length returns -1.
            for (int i = start; i <= Length - slen && retval == -1; i++)
            {
                bool isok = true;

                for (int _idx = 0; _idx < slen; _idx++)
                {
                    if (char.ToLower(text[_idx]) != char.ToLower((char)Data[i + _idx]))
                    {
                        isok = false;
                    }
                }
                if (isok)
                {
                    retval = i;
                }

            }

            return retval;
        }


        internal int FindFrom(int start, string text)
        {
            int retval=-1;

            int slen = text.Length;

            for (int i = start; i <= Length - slen && retval == -1; i++)
            {
                bool isok = true;

                for (int _idx = 0; _idx < slen; _idx++)
                {
                    // The char and the byte compare as numbers, so the match is case sensitive and
                    // chars above 255 never match.
                    if (text[_idx] != Data[i + _idx])
                    {
                        isok = false;
                    }
                }
                if (isok)
                {
                    retval = i;
                }

            }

            return retval;
        }


        internal int Find(string  text)
        {
            int retval=-1;

            int slen = text.Length;

            for (int i = 0; i <= Length - slen && retval == -1; i++)
            {
                bool isok = true;

                for (int _idx = 0; _idx < slen; _idx++)
                {
                    // Case-sensitive compare of each char's low byte against the stored byte.
                    if ((byte)text[_idx] != Data[i + _idx])
                    {
                        isok = false;
                    }
                }
                if (isok)
                {
                    retval = i;
                    break;
                }

            }

            return retval;
        }


        internal int FindAsciiIgnoreCase(string  text)
        {
            int retval=-1;

            int slen = text.Length;

            for (int i = 0; i <= Length - slen && retval == -1; i++)
            {
                bool isok = true;

                for (int _idx = 0; _idx < slen; _idx++)
                {
                    // Both sides are lowercased and cut to a byte before they are compared.
                    if ((byte)char.ToLower(text[_idx]) != (byte)char.ToLower((char)Data[i + _idx]))
                    {
                        isok = false;
                    }
                }
                if (isok)
                {
                    retval = i;
                    break;
                }

            }

            return retval;
        }

        internal int FindAsciiIgnoreCase(string text, int maxOffset)
        {
            int retval = -1;

            int slen = text.Length;

            // maxOffset caps the start index, so a match must begin at or before it.
            for (int i = 0; i <= Length - slen && i <= maxOffset && retval == -1; i++)
            {
                bool isok = true;

                for (int _idx = 0; _idx < slen; _idx++)
                {
                    if ((byte)char.ToLower(text[_idx]) != (byte)char.ToLower((char)Data[i + _idx]))
                    {
                        isok = false;
                    }
                }
                if (isok)
                {
                    retval = i;
                    break;
                }

            }

            return retval;
        }

        internal int CompareIgnoreCase(ByteBuffer other)
        {
            // Returns 0 only when lengths are equal and the bytes match ignoring case, otherwise
            // -1; it never returns a positive value, so it tests equality rather than order.
            if (other.Length != Length)
            {
                return -1;
            }

            int retval = 0;

            for(int j=0; j<other.Length; j++)
            {
                if (char.ToLower((char)Data[j]) != char.ToLower((char)other.Data[j]))
                {
                    retval = -1;
                    break;
                }
            }
 
            return retval;
        }

        internal bool ReplaceFirst(string oldText, string newText)
        {
            EnsureCapacity(newText.Length - oldText.Length);
            // Finds the first case-insensitive match; when there is none, the content is left as
            // is and false is returned.
            int i = FindIgnoreCase(oldText);
            if (i == -1)
            {
                return false;
            }

            //move the rest of the string
            int diff = newText.Length - oldText.Length;

            // Growing shifts the tail right starting from the last byte, so no byte is overwritten
            // before it moves; replacing 2 chars with 3 gives diff 1.
            if (diff > 0)
            {
                for (int j = Length - 1; j >= i + oldText.Length; j--)
                {
                    Data[j + diff] = Data[j];
                }
            }
            else if (diff < 0)
            {
                // Shrinking shifts the tail left starting from its first byte, for the same
                // reason.
                for (int j = i + oldText.Length; j < Length; j++)
                {
                    Data[j + diff] = Data[j];
                }
            }

            Length += diff;

            // The new text is written over the match after the tail has moved, each char cut to a
            // byte.
            for (int j = 0; j < newText.Length; j++)
            {
                Data[i + j] = (byte)newText[j];
            }

            return true;
        }

        internal int FindWholeIgnoreCase(string other)
        {

            // With equal lengths a match can only start at index 0, so the result is 0 or -1.
            if (other.Length != Length)
            {
                return -1;
            }

            return FindAsciiIgnoreCase(other);

        }

        internal int FindWhole(string other)
        {
            if (other.Length != Length)
            {
                return -1;
            }

            return Find(other);
        }


        internal int SaveToFile(string   fileName)
        {
            // The file is deleted first because File.OpenWrite keeps an existing file's length, so
            // a shorter write would leave old bytes at the end.
            System.IO.File.Delete(fileName);

            System.IO.FileStream stream = System.IO.File.OpenWrite(fileName);
            stream.Write(Data, 0, Length);
            stream.Close();

            // Returns 0 in every case; failures show up as exceptions from the file calls.
            return 0;
        }

        internal int SaveToDefaultFile()
        {

            // Writes to a fixed path in the same way as SaveToFile.
            string fileName = "r:\\debug1_vision.jpg";

            System.IO.File.Delete(fileName);

            System.IO.FileStream stream = System.IO.File.OpenWrite(fileName);
            stream.Write(Data, 0, Length);
            stream.Close();

            return 0;
        }

        internal static void AppendLineToFile(string text, string fileName)
        {
            // Any exception is caught and dropped, so a failed write gives the caller no sign.
            try
            {
                // Opened in append mode; each call adds one line ending in CR LF.
                System.IO.StreamWriter writer = new StreamWriter(fileName, true);
                writer.Write(text + "\r\n");
                writer.Close();
            }
            catch(Exception) 
            { 

            }
        }


        /// <summary>
        /// Builds the same string as ToText, using a StringBuilder.
        /// </summary>
        private string BuildString()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < Length; i++)
            {
                sb.Append((char)Data[i]);
            }

            return sb.ToString();
        }
    }
}
