using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using eSign.Components.Pdf;

namespace eSign.Components.Forms
{
    /// <summary>
    /// Page images of one open document, rendered on demand on a worker thread and kept as PNG
    /// files in a cache folder, so a page is rendered once per document version and quality.
    /// </summary>
    public class PageList
    {
        private readonly object _renderLock = new object();
        private readonly PDFRender _renderer;
        private readonly string _cacheDirectory;
        private readonly double _renderQuality;
        private readonly int _maxRenderPixels;
        private bool _disposed;

        public PageList(PDFRender renderer, string cacheDirectory, double renderQuality, int maxRenderPixels)
        {
            _renderer = renderer;
            _cacheDirectory = cacheDirectory;
            _renderQuality = renderQuality;
            _maxRenderPixels = maxRenderPixels;
        }

        /// <summary>
        /// Returns the path of the zero-based page's cached image, rendering it first when it is
        /// not cached yet. Pages render one at a time.
        /// </summary>
        public Task<string> GetPageAsync(int pageIndex, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                string path = GetPagePath(pageIndex);
                if (File.Exists(path))
                {
                    return path;
                }

                lock (_renderLock)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (_disposed)
                    {
                        throw new ObjectDisposedException(nameof(PageList));
                    }
                    // Another call may have rendered the page while this one waited.
                    if (File.Exists(path))
                    {
                        return path;
                    }

                    Directory.CreateDirectory(_cacheDirectory);
                    using (Image image = _renderer.RenderPageImage(pageIndex, GetRenderArea(pageIndex)))
                    {
                        // Written under another name and moved, so a file with the page's name is
                        // always complete.
                        string tmp = path + ".tmp";
                        image.Save(tmp, ImageFormat.Png);
                        File.Move(tmp, path);
                    }
                    return path;
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Drops the zero-based page's cached image, so the next request renders it again.
        /// </summary>
        public void Invalidate(int pageIndex)
        {
            lock (_renderLock)
            {
                File.Delete(GetPagePath(pageIndex));
            }
        }

        /// <summary>
        /// Completes once no render is running; later requests fail, so the caller may then
        /// dispose the renderer.
        /// </summary>
        public Task DisposeAsync()
        {
            return Task.Run(() =>
            {
                lock (_renderLock)
                {
                    _disposed = true;
                }
            });
        }

        /// <summary>
        /// Page points at 96 per inch times the quality, shrunk to the pixel budget: a 612 x 792
        /// pt page at quality 1 is 816 x 1056 px; with a budget of 215424 px it is halved to
        /// 408 x 528.
        /// </summary>
        private Pdf.Rectangle GetRenderArea(int pageIndex)
        {
            SizeF size = _renderer.GetPageSize(pageIndex);
            double width = Dpis.Convert((double)size.Width, Dpis.Document, Dpis.Screen) * _renderQuality;
            double height = Dpis.Convert((double)size.Height, Dpis.Document, Dpis.Screen) * _renderQuality;
            if (_maxRenderPixels > 0 && width * height > _maxRenderPixels)
            {
                double shrink = Math.Sqrt(_maxRenderPixels / (width * height));
                width *= shrink;
                height *= shrink;
            }
            return new Pdf.Rectangle
            {
                Right = (float)Math.Max(1, Math.Floor(width)),
                Bottom = (float)Math.Max(1, Math.Floor(height))
            };
        }

        private string GetPagePath(int pageIndex)
        {
            return Path.Combine(_cacheDirectory, pageIndex + ".png");
        }
    }
}
