using System.Globalization;

namespace eSign.Core.Signatures
{
    public static class Helpers
    {
        /// <summary>
        /// Chuyển đổi mã màu từ dạng số nguyên sang chuỗi html
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static string ColorToCode(int color)
        {
            // For example, 0xFF0000 gives "#FF0000" and 255 gives "#0000FF". A value with an alpha
            // byte gives 8 digits.
            return "#" + color.ToString("X").PadLeft(6, '0');
        }
        /// <summary>
        /// Chuyển đổi mã màu từ dạng chuỗi sang dạng số
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static int ColorFromCode(string code)
        {
            string hex = code.Substring(1);
            int n = int.Parse(hex, NumberStyles.HexNumber);
            // The first character is dropped without checking. A 6-digit code gets opaque alpha
            // 0xFF, while a longer code keeps the alpha it parsed.
            return hex.Length > 6 ? n : n | unchecked((int)0xFF000000);
        }
    }
}
