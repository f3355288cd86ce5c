using System.Globalization;
using eSign.Components.Controls;

namespace eSign.Components.Forms
{
    /// <summary>
    /// Names the cache folder of one rendering of a document.
    /// </summary>
    public static class PdfRenderCacheKey
    {
        /// <summary>
        /// A change to the file, its path, the quality or the pixel budget gives another folder,
        /// so stale page images are never reused.
        /// </summary>
        public static string Create(long lastWriteTicks, string path, float renderQuality, int maxRenderPixels)
        {
            return PdfViewer.CreateMD5(string.Join("|",
                lastWriteTicks.ToString(CultureInfo.InvariantCulture),
                path,
                renderQuality.ToString(CultureInfo.InvariantCulture),
                maxRenderPixels.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
