namespace eSign.Core.Signatures
{
    /// <summary>
    /// Bit helpers for single-bit positions and multi-bit masks on byte and int. Positions count
    /// from the least significant bit, so pos 0 is 0x01 and pos 7 is 0x80.
    /// </summary>
    public static class BitHelpers
    {
        const byte BIT_FLAG = 0x1;
        /// <summary>
        /// Lấy giá trị tại vị trí tương ứng
        /// </summary>
        /// <param name="b">byte</param>
        /// <param name="pos">vị trí</param>
        public static bool GetBool(byte b, byte pos)
        {
            return (((b >> pos) & BIT_FLAG) == 1);
        }
        /// <summary>
        /// Thêm hoặc gở bỏ 1 bit tại vị trí yêu cầu
        /// </summary>
        public static byte SetBool(byte b, byte pos, bool val)
        {
            var byteshift = (byte)(1 << pos);

            // ~byteshift is computed as an int, and the byte cast keeps only the low 8 bits, so
            // exactly one bit is cleared. For example, b = 0xFF and pos = 3 give 0xF7.
            return (byte)(val ? (b | byteshift) : (b & ~byteshift));
        }
        /// <summary>
        /// Kiểm tra cờ (flag)
        /// </summary>
        public static bool HasFlag(byte b, byte flag)
        {
            // True only when every bit of flag is set in b. A flag of 0 always returns true.
            return (flag == (b & flag));
        }
        /// <summary>
        /// Thêm một flag
        /// </summary>
        public static byte SetFlag(byte b, byte flag, bool bl = true)
        {
            return (byte)(bl ? (b | flag) : (b & ~flag));
        }
        /// <summary>
        /// Kiểm tra cờ chuẩn
        /// </summary>
        public static bool HasFlag(int b, int flag)
        {
            return (flag == (b & flag));
        }
        /// <summary>
        /// Thêm(xóa) giá trị cờ
        /// </summary>
        public static int SetFlag(int b, int flag, bool bl = true)
        {
            return (bl ? (b | flag) : (b & ~flag));
        }
    }
}
