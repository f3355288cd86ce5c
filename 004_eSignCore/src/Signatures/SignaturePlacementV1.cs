namespace eSign.Core.Signatures
{
    /// <summary>
    /// Vị trí ký
    /// </summary>
    public class SignaturePlacementV1
    {
        /// <summary>
        /// Defaults: page 1, a 150 × 50 box, and no timestamp.
        /// </summary>
        public SignaturePlacementV1()
        {
            this._page = 1;
            this.Width = 150f;
            this.Height = 50f;
            this.PlaceInTime = false;
        }

        private int _page;
        /// <summary>
        /// Vị trí trang
        /// </summary>
        public int Page
        {
            get { return _page; }
            set
            {
                // A zero or negative page number is clamped to 1, so Page is always at least 1.
                if (value <= 0 ) value = 1;
                if (_page != value)
                {
                    _page = value;
                }
            }
        }

        /// <summary>
        /// Trật tự tính trang (Đầu (0) hoặc cuối (1))
        /// </summary>
        public PageOrder PageCountDirection { get; set; }

        /// <summary>
        /// Vị trí X
        /// </summary>
        public float X { get; set; }

        /// <summary>
        /// Vị trí Y
        /// </summary>
        public float Y { get; set; }

        /// <summary>
        /// Chiều rộng
        /// </summary>
        public float Width { get; set; }

        /// <summary>
        /// Chiều cao
        /// </summary>
        public float Height { get; set; }

        /// <summary>
        /// Version 1 supports only the two edges; there is no centre alignment.
        /// </summary>
        public enum V1HAlignment
        {
            Left,
            Right
        }

        /// <summary>
        /// Căn lề theo chiều ngang
        /// </summary>
        public V1HAlignment HAlignment { get; set; }

        public enum V1VAlignment
        {
            Top,
            Bottom
        }

        /// <summary>
        /// Căn lề theo chiều dọc
        /// </summary>
        public V1VAlignment VAlignment { get; set; }

        /// <summary>
        /// Dấu thời gian
        /// </summary>
        public bool PlaceInTime { get; set; }
    }
}
