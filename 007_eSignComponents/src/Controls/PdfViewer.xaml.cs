/*
 * Displays a PDF as a list of page images that are rendered on demand. Setting Source or any
 * quality property calls ApplySource. ApplySource releases the current document, then opens the
 * file and reads the page sizes on a worker thread through LoadDocument and CreateVms. Back on the
 * UI thread it keeps the renderer, builds a PageList and a PdfPageImageLoader over it, and binds
 * the page view models. Each page Image's Loaded event then asks the loader for its bitmap.
 * Cancellation token sources and reference checks discard results from a document that was
 * replaced while loading, and ReleaseCurrentDocument disposes the page list before the renderer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.InteropServices;
using eSign.Core;
using eSign.Components.Pdf;
using eSign.Components.Forms;
using static eSign.Core.Log;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Image = System.Windows.Controls.Image;

namespace eSign.Components.Controls
{
    /// <summary>
    /// Interaction logic for PdfViewer.xaml
    /// </summary>
    public partial class PdfViewer : UserControl
    {
        /// <summary>
        /// Prefix for this control's log messages.
        /// </summary>
        private const string LogTag = "PdfViewer";

        /// <summary>
        /// Directory for the rendered page cache; when empty, a folder in the app temp directory is used.
        /// </summary>
        public static string CacheDirectory { get; set; }
        
        /// <summary>
        /// Opened document for the current Source. This control owns it, and ReleaseCurrentDocument
        /// disposes it once the page list is gone.
        /// </summary>
        private PDFRender _renderer;
        /// <summary>
        /// Page image provider over _renderer. It is null while no document is loaded and is
        /// exposed through Images.
        /// </summary>
        private PageList _images;
        /// <summary>
        /// Loads page bitmaps for PageImage_Loaded through _images. It is replaced for each
        /// document, so a handler holding an old instance can tell by reference.
        /// </summary>
        private PdfPageImageLoader _pageImageLoader;
        /// <summary>
        /// Token for the current document's page renders. PageImage_Loaded checks it after its
        /// await.
        /// </summary>
        private CancellationTokenSource _renderingCancellation;
        /// <summary>
        /// Belongs to the load in progress, if any. ReleaseCurrentDocument cancels it and sets it
        /// to null, so a finishing load can tell it was superseded.
        /// </summary>
        private CancellationTokenSource _metadataCancellation;
        /// <summary>
        /// Width of the widest page, set by SetPagesVm. It is 0 when there are no pages.
        /// </summary>
        private float _maxWidth = 0f;
        public float MaxPageWidth
        {
            get
            {
                return this._maxWidth;
            }
        }

        /// <summary>
        /// Hooks Loaded so the window's Closed event can be subscribed once the control sits in a
        /// window.
        /// </summary>
        public PdfViewer()
        {
            InitializeComponent();
            Loaded += PdfViewer_Loaded;
        }

        /// <summary>
        /// Path of the PDF file. Each change reloads the document through SourceChanged.
        /// </summary>
        public static readonly DependencyProperty SourceProperty
            = DependencyProperty.Register("Source", typeof(string), typeof(PdfViewer), new PropertyMetadata(SourceChanged));

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly DependencyProperty PageLayerTemplateProperty =
            DependencyProperty.Register(nameof(PageLayerTemplate), typeof(DataTemplate), typeof(PdfViewer));

        public DataTemplate PageLayerTemplate
        {
            get { return (DataTemplate)GetValue(PageLayerTemplateProperty); }
            set { SetValue(PageLayerTemplateProperty, value); }
        }

        /// <summary>
        /// Zoom percentage, 100 by default, which binds two-way unless a binding says otherwise.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty
            = DependencyProperty.Register("Zoom", typeof(double), typeof(PdfViewer), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// Page count from which pages are rendered with ReducedPdfRQ; a negative value disables the reduction.
        /// </summary>
        public static readonly DependencyProperty ReducePdfRQThresholdProperty
            = DependencyProperty.Register("ReducePdfRQThreshold", typeof(int), typeof(PdfViewer), new PropertyMetadata(-1, QualityChanged));

        /// <summary>
        /// Example: with a threshold of 50, an 80-page file renders at ReducedPdfRQ (0.5 by
        /// default) and a 30-page file at full quality 1.0. A threshold of 0 reduces every
        /// document.
        /// </summary>
        public int ReducePdfRQThreshold
        {
            get { return (int)GetValue(ReducePdfRQThresholdProperty); }
            set { SetValue(ReducePdfRQThresholdProperty, value); }
        }

        /// <summary>
        /// Render quality used when the threshold applies. Changing it reloads the document.
        /// </summary>
        public static readonly DependencyProperty ReducedPdfRQProperty
            = DependencyProperty.Register("ReducedPdfRQ", typeof(double), typeof(PdfViewer), new PropertyMetadata(0.5, QualityChanged));

        public double ReducedPdfRQ
        {
            get { return (double)GetValue(ReducedPdfRQProperty); }
            set { SetValue(ReducedPdfRQProperty, value); }
        }

        /// <summary>
        /// Upper pixel budget for any rendered page image.
        /// </summary>
        public static readonly DependencyProperty MaxRenderPixelsProperty
            = DependencyProperty.Register("MaxRenderPixels", typeof(int), typeof(PdfViewer), new PropertyMetadata(16000000, QualityChanged));

        /// <summary>
        /// 16,000,000 by default. The value goes to PageList and into the cache key.
        /// </summary>
        public int MaxRenderPixels
        {
            get { return (int)GetValue(MaxRenderPixelsProperty); }
            set { SetValue(MaxRenderPixelsProperty, value); }
        }

        /// <summary>
        /// Per-page view model bound to the items control. Its size is known before rendering, and
        /// SetImage and SetLoadFailure raise PropertyChanged so bindings pick up the image or
        /// message.
        /// </summary>
        public class PageInfo : INotifyPropertyChanged
        {
            private bool _loadingStarted;

            public int PageIndex { get; set; }
            public float Width { get; set; }
            public float Height { get; set; }
            public string LoadingMessage { get; private set; } = "Đang tải trang...";
            public ImageSource ImageSource { get; private set; }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Returns true only for the first call since the last ResetLoading, so a page whose
            /// Image fires Loaded again does not start a second render.
            /// </summary>
            public bool TryStartLoading()
            {
                if (this._loadingStarted)
                {
                    return false;
                }

                this._loadingStarted = true;
                return true;
            }

            /// <summary>
            /// Called after a cancelled load so that the next Loaded can try again.
            /// </summary>
            public void ResetLoading()
            {
                this._loadingStarted = false;
            }

            /// <summary>
            /// The loading message is cleared once the image is set, so only the image remains.
            /// </summary>
            public void SetImage(ImageSource imageSource)
            {
                this.ImageSource = imageSource;
                this.LoadingMessage = null;
                NotifyPropertyChanged(nameof(ImageSource));
                NotifyPropertyChanged(nameof(LoadingMessage));
            }

            /// <summary>
            /// The started flag stays set, so a failed page is not retried by later Loaded events.
            /// </summary>
            public void SetLoadFailure()
            {
                this.LoadingMessage = "Không thể tải trang PDF.";
                NotifyPropertyChanged(nameof(LoadingMessage));
            }

            private void NotifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Null until a document finishes loading, and null again after it is released.
        /// </summary>
        public PageList Images
        {
            get { return this._images; }
        }

        /// <summary>
        /// Declared async void because it runs from property-change callbacks; all exceptions from
        /// the load are caught inside. Clearing the items first means the viewer shows nothing
        /// while the new file loads.
        /// </summary>
        private async void ApplySource(string source)
        {
            ReleaseCurrentDocument();
            SetPagesVm(null);

            // An empty or missing path leaves the viewer empty after the release above.
            if (string.IsNullOrEmpty(source) || !new FileInfo(source).Exists)
            {
                return;
            }

            CancellationTokenSource cancellation = new CancellationTokenSource();
            // The token is published before the await so that a later ApplySource or
            // ReleaseCurrentDocument can cancel this load.
            this._metadataCancellation = cancellation;

            // Dependency properties can only be read on the UI thread, so their values are copied
            // here for the worker.
            int renderQualityThreshold = this.ReducePdfRQThreshold;
            double reducedRenderQuality = this.ReducedPdfRQ;
            int maxRenderPixels = this.MaxRenderPixels;
            string cacheRoot = string.IsNullOrEmpty(CacheDirectory)
                ? Path.Combine(Helper.GetAppTmpDir(), "pdfCache")
                : CacheDirectory;
            DocumentLoadResult result = null;

            try
            {
                // Opening the file and reading every page size run on the thread pool. The await
                // resumes on the UI thread.
                result = await Task.Run(
                    () => LoadDocument(source, cacheRoot, renderQualityThreshold, reducedRenderQuality, maxRenderPixels, cancellation.Token),
                    cancellation.Token);

                // Example: Source changes from A to B while A is loading. ApplySource(B) cancels
                // A's token and replaces the field, so A's renderer is disposed here and B's
                // result is kept.
                if (cancellation.IsCancellationRequested || !ReferenceEquals(cancellation, this._metadataCancellation))
                {
                    result.Renderer.Dispose();
                    return;
                }

                this._renderer = result.Renderer;
                // The page list uses the cache folder and quality chosen by LoadDocument, plus the
                // pixel budget read before loading.
                this._images = new PageList(this._renderer, result.CacheDirectory, result.RenderQuality, maxRenderPixels);
                this._pageImageLoader = new PdfPageImageLoader(this._images.GetPageAsync, this._images.Invalidate);
                // Fresh token for this document's page renders. CancelRendering cancels it on the
                // next release.
                this._renderingCancellation = new CancellationTokenSource();
                SetPagesVm(result.Pages);
            }
            catch (OperationCanceledException)
            {
                // A cancellation thrown inside Task.Run leaves result null, so in that case
                // nothing is disposed here.
                result?.Renderer?.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"{LogTag}: cannot load PDF metadata for '{source}'.");
                result?.Renderer?.Dispose();
            }
            finally
            {
                // The field is cleared only if a newer load has not already replaced it.
                if (ReferenceEquals(cancellation, this._metadataCancellation))
                {
                    this._metadataCancellation = null;
                }

                cancellation.Dispose();
            }
        }

        /// <summary>
        /// Runs off the UI thread. It opens the renderer, picks the render quality from the page
        /// count, and builds the page view models and the cache folder path. On any failure,
        /// including cancellation, it disposes the renderer and rethrows, so the caller owns a
        /// renderer only on success.
        /// </summary>
        private static DocumentLoadResult LoadDocument(
            string source,
            string cacheRoot,
            int renderQualityThreshold,
            double reducedRenderQuality,
            int maxRenderPixels,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            FileInfo fileInfo = new FileInfo(source);
            PDFRender renderer = new PDFRender(source);

            try
            {
                int numOfPage = renderer.CountPage();
                // Full quality is used when the reduction is off (negative threshold) or the
                // document has fewer pages than the threshold; otherwise the reduced quality is
                // used.
                double renderQuality = renderQualityThreshold < 0 || renderQualityThreshold > numOfPage
                    ? 1.0
                    : reducedRenderQuality;
                List<PageInfo> pages = CreateVms(renderer, numOfPage, cancellationToken);
                // The folder name is built by PdfRenderCacheKey from the file's last-write ticks,
                // its path, the quality and the pixel budget.
                string pageCacheDirectory = Path.Combine(
                    cacheRoot,
                    PdfRenderCacheKey.Create(fileInfo.LastWriteTimeUtc.Ticks, source, (float)renderQuality, maxRenderPixels));

                return new DocumentLoadResult(renderer, pages, pageCacheDirectory, renderQuality);
            }
            catch
            {
                renderer.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes of input as 32 uppercase hex characters, two per
        /// byte.
        /// </summary>
        public static string CreateMD5(string input)
        {
            // Use input string to calculate MD5 hash
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Builds one view model per page with its size, without rendering the pages.
        /// </summary>
        private static List<PageInfo> CreateVms(PDFRender renderer, int numOfPage, CancellationToken cancellationToken)
        {
            List<PageInfo> vms = new List<PageInfo>();
            for (int i = 0; i < numOfPage; i++)
            {
                // Checked per page so that a replaced document stops reading sizes early.
                cancellationToken.ThrowIfCancellationRequested();
                SizeF pageSize = renderer.GetPageSize(i);
                // PageIndex is 1-based; PageImage_Loaded subtracts 1 before calling the loader.
                vms.Add(new PageInfo
                {
                    PageIndex = i + 1,
                    Width = pageSize.Width,
                    Height = pageSize.Height
                });
            }

            return vms;
        }

        /// <summary>
        /// A null list clears the items and resets MaxPageWidth to 0.
        /// </summary>
        private void SetPagesVm(List<PageInfo> pages)
        {
            // Tính chiều rộng lớn nhất của các trang
            float maxWidth = 0f;
            if (pages != null && pages.Count > 0)
            {
                foreach (PageInfo page in pages)
                {
                    if (page.Width > maxWidth)
                    {
                        maxWidth = page.Width;
                    }
                }
            }

            this._maxWidth = maxWidth;
            itemsControl.ItemsSource = pages;
        }

        private static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PdfViewer).ApplySource((string)e.NewValue);
        }

        /// <summary>
        /// Any quality setting change reloads the current Source from scratch, because quality is
        /// fixed when the document loads.
        /// </summary>
        private static void QualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PdfViewer).ApplySource((d as PdfViewer).Source);
        }

        private void PdfViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow returns null when the control is not hosted in a Window, and then
            // nothing is released on close.
            Window parent = Window.GetWindow(this);
            if (parent != null)
                parent.Closed += PdfViewer_Closed;
        }

        private void PdfViewer_Closed(object sender, EventArgs e)
        {
            // The visual tree is dropped before the document is released.
            Content = null;
            ReleaseCurrentDocument();
            // The sequence is collect, wait for finalizers, then collect again, so objects freed
            // by finalizers are reclaimed in the second pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private void CancelRendering()
        {
            // Both fields become null, so PageImage_Loaded returns early until a new document is
            // ready.
            if (this._pageImageLoader != null)
            {
                this._pageImageLoader.Dispose();
                this._pageImageLoader = null;
            }

            if (this._renderingCancellation != null)
            {
                this._renderingCancellation.Cancel();
                this._renderingCancellation.Dispose();
                this._renderingCancellation = null;
            }
        }

        private void ReleaseCurrentDocument()
        {
            // Cancelling here makes any running ApplySource discard its result.
            if (this._metadataCancellation != null)
            {
                this._metadataCancellation.Cancel();
                this._metadataCancellation.Dispose();
                this._metadataCancellation = null;
            }

            CancelRendering();

            PageList images = this._images;
            PDFRender renderer = this._renderer;
            // The fields are cleared before disposal so that no handler picks up objects that are
            // being torn down.
            this._images = null;
            this._renderer = null;

            // With no page list, the renderer is disposed at once. Otherwise the continuation
            // disposes it on the thread pool after DisposeAsync completes, whether or not that
            // task faulted.
            if (images == null)
            {
                renderer?.Dispose();
                return;
            }

            // The renderer is disposed only after the page list has been disposed.
            _ = images.DisposeAsync().ContinueWith(_ => renderer?.Dispose(), TaskScheduler.Default);
        }

        /// <summary>
        /// Loaded handler for each page Image. The loader and token are captured before the await,
        /// so if the document is replaced in the meantime, the checks below drop the stale image.
        /// </summary>
        private async void PageImage_Loaded(object sender, RoutedEventArgs e)
        {
            Image image = sender as Image;
            PageInfo page = image?.DataContext as PageInfo;
            PdfPageImageLoader pageLoader = this._pageImageLoader;
            CancellationTokenSource cancellation = this._renderingCancellation;
            // Returns when no document is ready or when this page has already started loading.
            if (page == null || pageLoader == null || cancellation == null || !page.TryStartLoading())
            {
                return;
            }

            try
            {
                // Loader indices are 0-based.
                ImageSource imageSource = await pageLoader.LoadAsync(page.PageIndex - 1);
                if (!cancellation.IsCancellationRequested && ReferenceEquals(pageLoader, this._pageImageLoader))
                {
                    page.SetImage(imageSource);
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled load is reset so the page can load again if its Image fires Loaded
                // later.
                page.ResetLoading();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"{LogTag}: cannot load page {page.PageIndex}.");
                page.SetLoadFailure();
            }
        }

        /// <summary>
        /// Carries the worker's results back to ApplySource on the UI thread.
        /// </summary>
        private sealed class DocumentLoadResult
        {
            public DocumentLoadResult(PDFRender renderer, List<PageInfo> pages, string cacheDirectory, double renderQuality)
            {
                this.Renderer = renderer;
                this.Pages = pages;
                this.CacheDirectory = cacheDirectory;
                this.RenderQuality = renderQuality;
            }

            public PDFRender Renderer { get; }
            public List<PageInfo> Pages { get; }
            public string CacheDirectory { get; }
            public double RenderQuality { get; }
        }
    }
}
