/*
 * Reads the code-length header of a dynamic Huffman block in a deflate stream, then splits the
 * lengths into a literal/length tree and a distance tree. DecodeDynamicTables is a state machine
 * keyed by _mode. It returns false when the input runs short and keeps _mode, _pointer and the
 * partial arrays, so a later call on the same object picks up where it stopped. It returns true
 * once every literal and distance code length is stored in _lengths. BuildLiteralTree and
 * BuildDistanceTree read _lengths, so they should be called after that true result.
 */
using System;

namespace LibPDF
{
    /// <summary>
    /// One instance holds the state for one header, and a new instance starts in LOADING_CMP_COUNTS
    /// because _mode defaults to 0.
    /// </summary>
    internal class DynamicTreeDecoder
    {

        private const int LOADING_CMP_COUNTS = 0;
        private const int LOADING_TABLE_SZ = 1;
        private const int LOADING_TABLE_SZ_AND_METALENGTHS = 2;
        private const int LOADING_META = 3;
        private const int LITERAL = 4;
        private const int PENDING = 5;
        private byte[] _bitLengths;
        private byte[] _lengths;
        private PdfConvert.InflaterHuffmanTree _bitLengthTree;

        #region LOADING_CMP_COUNTS

        private int _mode;
        private int _literalCount;
        private int _distanceCount;
        private int _bitLengthCount;
        private int _totalCount;
        private int _repeatSymbol;

        private byte _lastLength;

        #endregion

        #region LOADING_META

        private int _pointer;

        /// <summary>
        /// Indexed by symbol minus 16: symbol 16 repeats the last length 3 to 6 times using 2 extra
        /// bits, 17 writes 3 to 10 zeros using 3 bits, and 18 writes 11 to 138 zeros using 7 bits.
        /// </summary>
        private static readonly int[] _repeatMin = { 3, 3, 11 };
        private static readonly int[] _repeatBits = { 2, 3, 7 };
        internal bool DecodeDynamicTables(PdfConvert.StreamManipulator input)
        {
            int curLen, repSymbol;
            while (true)
            {
                switch (_mode)
                {
                    case LOADING_CMP_COUNTS:
                        int value = input.PeekBits(5);
                        // A negative peek returns before any bits are dropped, so the next call
                        // reads the same field again.
                        if (value < 0)
                            return false;
                        // The 5 bits give 257 to 288 literal/length codes; the next two fields
                        // give 1 to 32 distance codes and 4 to 19 code-length codes.
                        _literalCount = value + 257;
                        input.DropBits(5);
                        _mode = LOADING_TABLE_SZ;
                        goto case LOADING_TABLE_SZ;

                    case LOADING_TABLE_SZ:
                        value = input.PeekBits(5);
                        if (value < 0)
                            return false;
                        _distanceCount = value + 1;
                        input.DropBits(5);
                        _totalCount = _literalCount + _distanceCount;
                        _lengths = new byte[_totalCount];
                        _mode = LOADING_TABLE_SZ_AND_METALENGTHS;
                        goto case LOADING_TABLE_SZ_AND_METALENGTHS;

                    case LOADING_TABLE_SZ_AND_METALENGTHS:
                        value = input.PeekBits(4);
                        if (value < 0)
                            return false;
                        _bitLengthCount = value + 4;
                        input.DropBits(4);
                        // All 19 slots start at zero, so any code-length code left out of the
                        // header gets length 0.
                        _bitLengths = new byte[19];
                        _pointer = 0;
                        _mode = LOADING_META;
                        goto case LOADING_META;

                    case LOADING_META:
                        while (_pointer < _bitLengthCount)
                        {
                            curLen = input.PeekBits(3);
                            if (curLen < 0)
                                return false;
                            input.DropBits(3);
                            // Lengths arrive in the fixed order of _bitLengthOrder, not in symbol
                            // order.
                            _bitLengths[_bitLengthOrder[_pointer]] = (byte)curLen;
                            _pointer++;
                        }

                        _bitLengthTree = new PdfConvert.InflaterHuffmanTree(_bitLengths);
                        _bitLengths = null;
                        _pointer = 0;
                        _mode = LITERAL;
                        goto case LITERAL;

                    case LITERAL:
                        // Symbols 0 to 15 are lengths stored directly; the mask test fails for
                        // negative values and for the repeat symbols 16 to 18.
                        while (((curLen = _bitLengthTree.GetSymbol(input)) & ~15) == 0)
                        {
                            _lengths[_pointer++] = _lastLength = (byte)curLen;
                            if (_pointer == _totalCount)
                                return true;
                        }

                        if (curLen < 0)
                            return false;

                        if (curLen >= 17)
                        {
                            _lastLength = 0;
                        }
                        else
                        {
                            // Symbol 16 repeats the previous length, so it cannot be the first
                            // entry.
                            if (_pointer == 0)
                                throw new Exception();
                        }

                        _repeatSymbol = curLen - 16;
                        _mode = PENDING;
                        goto case PENDING;

                    case PENDING:
                        int bitCount = _repeatBits[_repeatSymbol];
                        repSymbol = input.PeekBits(bitCount);
                        if (repSymbol < 0)
                            return false;
                        input.DropBits(bitCount);
                        // For example, symbol 18 with extra bits of value 5 gives 11 + 5 = 16
                        // zeros.
                        repSymbol += _repeatMin[_repeatSymbol];

                        // A run that would go past the literal plus distance total is rejected.
                        if (_pointer + repSymbol > _totalCount)
                            throw new Exception();
                        while (repSymbol-- > 0)
                            _lengths[_pointer++] = _lastLength;
                        if (_pointer == _totalCount)
                            return true;
                        _mode = LITERAL;
                        continue;

                    default:
                        throw new Exception();
                }
            }
        }

        internal PdfConvert.InflaterHuffmanTree BuildLiteralTree()
        {
            // The first _literalCount lengths belong to the literal/length tree, and the rest go
            // to BuildDistanceTree.
            byte[] cLen = new byte[_literalCount];
            Array.Copy(_lengths, 0, cLen, 0, _literalCount);
            return new PdfConvert.InflaterHuffmanTree(cLen);
        }


        internal PdfConvert.InflaterHuffmanTree BuildDistanceTree()
        {
            byte[] dLen = new byte[_distanceCount];
            Array.Copy(_lengths, _literalCount, dLen, 0, _distanceCount);
            return new PdfConvert.InflaterHuffmanTree(dLen);
        }


        private static readonly int[] _bitLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

        #endregion
    }

}
