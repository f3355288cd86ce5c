using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;

namespace eSign.Components.Pdf
{
    /// <summary>
    /// Rasterises the pages of one PDF document through pdfium (Docnet.Core). Page indexes are
    /// zero-based and page sizes are in PDF points. Calls are serialised, so one instance may be
    /// shared by threads.
    /// </summary>
    public class PDFRender : IDisposable
    {
        /// <summary>
        /// Docnet reports page sizes as whole numbers at the reader's scale, so sizes are read at
        /// 1000 times and divided back, keeping three decimals of a point (A4 is 595.276 wide).
        /// </summary>
        private const double SizeScale = 1000;

        private readonly object _sync = new object();
        private readonly byte[] _data;
        private IDocReader _sizeReader;

        public PDFRender(string path)
            : this(File.ReadAllBytes(path))
        {
        }

        private PDFRender(byte[] data)
        {
            _data = data;
            _sizeReader = DocLib.Instance.GetDocReader(data, new PageDimensions(SizeScale));
        }

        public static PDFRender FromFile(string path)
        {
            return new PDFRender(path);
        }

        public static PDFRender FromStream(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return new PDFRender(ms.ToArray());
            }
        }

        public static PDFRender FromData(byte[] data)
        {
            return new PDFRender(data);
        }

        public int CountPage()
        {
            lock (_sync)
            {
                return Reader.GetPageCount();
            }
        }

        public SizeF GetPageSize(int page)
        {
            lock (_sync)
            {
                using (var pageReader = Reader.GetPageReader(page))
                {
                    return new SizeF((float)(pageReader.GetPageWidth() / SizeScale), (float)(pageReader.GetPageHeight() / SizeScale));
                }
            }
        }

        /// <summary>
        /// Renders the whole page scaled to the rectangle's size in pixels, on a white background.
        /// A 612 x 792 pt page asked at 918 x 1188 comes back at exactly that size.
        /// </summary>
        public Image RenderPageImage(int page, Rectangle rect)
        {
            int width = Math.Max(1, (int)Math.Round(rect.Width));
            int height = Math.Max(1, (int)Math.Round(rect.Height));
            SizeF size = GetPageSize(page);
            // pdfium keeps the page's aspect ratio, so the larger of the two scales is taken and
            // the rendering is then drawn to the exact size asked.
            double scale = Math.Max(width / size.Width, height / size.Height);

            lock (_sync)
            {
                if (_sizeReader == null)
                {
                    throw new ObjectDisposedException(nameof(PDFRender));
                }

                using (var docReader = DocLib.Instance.GetDocReader(_data, new PageDimensions(scale)))
                using (var pageReader = docReader.GetPageReader(page))
                {
                    int w = pageReader.GetPageWidth();
                    int h = pageReader.GetPageHeight();
                    // BGRA bytes, the memory order of Format32bppArgb, on transparent paper.
                    // Annotations are left out: Docnet's form environment, which draws them,
                    // crashes pdfium now and then when the document is closed.
                    byte[] pixels = pageReader.GetImage();
                    using (Bitmap rendered = ToBitmap(pixels, w, h))
                    using (var wrap = new ImageAttributes())
                    {
                        var image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                        using (var g = Graphics.FromImage(image))
                        {
                            // The page is laid on white paper; a size already exact is copied
                            // pixel for pixel, and edges are not faded when it is scaled.
                            g.Clear(Color.White);
                            g.InterpolationMode = w == width && h == height ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
                            g.PixelOffsetMode = PixelOffsetMode.Half;
                            wrap.SetWrapMode(WrapMode.TileFlipXY);
                            g.DrawImage(rendered, new System.Drawing.Rectangle(0, 0, width, height), 0, 0, w, h, GraphicsUnit.Pixel, wrap);
                        }
                        return image;
                    }
                }
            }
        }

        private IDocReader Reader
        {
            get
            {
                if (_sizeReader == null)
                {
                    throw new ObjectDisposedException(nameof(PDFRender));
                }
                return _sizeReader;
            }
        }

        private static Bitmap ToBitmap(byte[] pixels, int width, int height)
        {
            var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                // Rows are copied one by one because the bitmap's stride may be wider than the
                // packed rows pdfium returns.
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(pixels, y * width * 4, data.Scan0 + y * data.Stride, width * 4);
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            return bmp;
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_sizeReader != null)
                {
                    _sizeReader.Dispose();
                    _sizeReader = null;
                }
            }
        }
    }
}
