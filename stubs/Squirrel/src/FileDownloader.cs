// Stand-in for Squirrel.Windows (FileDownloader): a small working replacement of only the members eSign uses; not the library's code.
using System;
using System.Net;
using System.Threading.Tasks;

namespace Squirrel
{
    public interface IFileDownloader
    {
        Task DownloadFile(string url, string targetFile, Action<int> progress);
        Task<byte[]> DownloadUrl(string url);
    }

    public class FileDownloader : IFileDownloader
    {
        private readonly WebClient _providedClient;

        public FileDownloader(WebClient providedClient = null)
        {
            _providedClient = providedClient;
        }

        public virtual async Task DownloadFile(string url, string targetFile, Action<int> progress)
        {
            var client = _providedClient ?? new WebClient();
            DownloadProgressChangedEventHandler onProgress = (s, e) => progress?.Invoke(e.ProgressPercentage);
            client.DownloadProgressChanged += onProgress;
            try
            {
                // Only one attempt is made here; Squirrel.Windows retries a failed download once
                // with the URL lower-cased.
                await client.DownloadFileTaskAsync(new Uri(url), targetFile);
                progress?.Invoke(100);
            }
            finally
            {
                client.DownloadProgressChanged -= onProgress;
                if (_providedClient == null) client.Dispose();
            }
        }

        public virtual async Task<byte[]> DownloadUrl(string url)
        {
            var client = _providedClient ?? new WebClient();
            try
            {
                return await client.DownloadDataTaskAsync(new Uri(url));
            }
            finally
            {
                if (_providedClient == null) client.Dispose();
            }
        }
    }
}
