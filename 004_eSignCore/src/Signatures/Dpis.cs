/*
 * Each unit is expressed as dots per inch, so conversion goes through inches. Example: 72 document
 * points is (72/72)×96 = 96 screen pixels, and 1 inch is 25.4 mm.
 */
namespace eSign.Core.Signatures
{
    public static class Dpis
    {
        public const float Screen = 96f;

        public const float Document = 72f;

        public const float Cm = 2.54f;

        public const float Mm = 25.4f;

        public const float Inch = 1f;

        public static float Convert(float value, float fromDpi, float toDpi)
        {
            // Equal DPIs return the value unchanged, with no division.
            if (fromDpi != toDpi)
            {
                return (value / fromDpi) * toDpi;
            }
            return value;
        }
    }
}
