/*
 * Gives Squirrel's UpdateManager a downloader that passes both calls to FileDownloader, sending
 * each download's target path through TransformFileName first.
 */
using System;
using System.Threading.Tasks;
using Squirrel;

namespace eSign.Update
{
    class GardaTixUpdateDownloader : FileDownloader, IFileDownloader
    {
        public GardaTixUpdateDownloader() : base(null)
        { }

        public Task DownloadFile(string url, string targetFile, Action<int> progress)
        {
            return base.DownloadFile(url, TransformFileName(targetFile), progress);
        }

        public Task<byte[]> DownloadUrl(string url)
        {
            return base.DownloadUrl(url);
        }

        /// <summary>
        /// Returns the path unchanged, so the file is written where the caller asked.
        /// </summary>
        private string TransformFileName(string fileName)
        {
            return fileName;
        }
    }
}
