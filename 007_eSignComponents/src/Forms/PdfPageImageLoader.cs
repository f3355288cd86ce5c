using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace eSign.Components.Forms
{
    /// <summary>
    /// Turns cached page images into frozen WPF image sources for one document. Dispose cancels
    /// every load still running.
    /// </summary>
    public class PdfPageImageLoader : IDisposable
    {
        private readonly Func<int, CancellationToken, Task<string>> _getPage;
        private readonly Action<int> _invalidate;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public PdfPageImageLoader(Func<int, CancellationToken, Task<string>> getPage, Action<int> invalidate)
        {
            _getPage = getPage;
            _invalidate = invalidate;
        }

        /// <summary>
        /// Loads the zero-based page. A cached file that no longer decodes (left cut short, say)
        /// is dropped and the page rendered once more.
        /// </summary>
        public async Task<ImageSource> LoadAsync(int pageIndex)
        {
            CancellationToken token = _cancellation.Token;
            string path = await _getPage(pageIndex, token);
            try
            {
                return await Task.Run(() => Decode(path), token);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                _invalidate(pageIndex);
                path = await _getPage(pageIndex, token);
                return await Task.Run(() => Decode(path), token);
            }
        }

        /// <summary>
        /// Reads the whole file and freezes the bitmap, so the file is not held open and the image
        /// can be used on the UI thread.
        /// </summary>
        private static ImageSource Decode(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        public void Dispose()
        {
            _cancellation.Cancel();
            _cancellation.Dispose();
        }
    }
}
