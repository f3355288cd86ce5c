namespace eSign.Components.Pdf
{
    /// <summary>
    /// An area of a rendered page image, in pixels.
    /// </summary>
    public struct Rectangle
    {
        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public float Width => Right - Left;

        public float Height => Bottom - Top;
    }
}
