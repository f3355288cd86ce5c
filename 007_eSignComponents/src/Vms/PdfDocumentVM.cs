using eSign.Components.Pdf;
using eSign.Core.Pdf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace eSign.Components.Vms
{
    /// <summary>
    /// ViewModel for PDF document.
    /// </summary>
    public class PdfDocumentVM
        : ViewModelBase
    {
        /// <summary>
        /// Initializes new instance of <see cref="PdfDocumentVM"/>.
        /// </summary>
        public PdfDocumentVM()
        {
            InitCommands();
            Zoom = 1.0;
            Annotations = new ObservableCollection<PdfAnnotation>();
        }

        private CursorMode _cursorMode;

        /// <summary>
        /// Gets or sets current cursor mode.
        /// </summary>
        public CursorMode CursorMode
        {
            get
            {
                return _cursorMode;
            }
            set
            {
                if (value != _cursorMode)
                {
                    _cursorMode = value;
                    NotifyPropertyChanged(nameof(CursorMode));
                }
            }
        }

        private PDFRender _renderer;

        private PageVmFactory _pageFactory;
        
        private double _zoom;

        /// <summary>
        /// Gets or sets current zoom level.
        /// </summary>
        public double Zoom
        {
            get
            {
                return _zoom;
            }
            set
            {
                if (value != _zoom)
                {
                    _zoom = value;
                }
            }
        }

        private PdfPageList _pages;

        /// <summary>
        /// Gets or sets the list of pages.
        /// </summary>
        public PdfPageList Pages
        {
            get
            {
                return _pages;
            }
            set
            {
                _pages = value;
                NotifyPropertyChanged(nameof(Pages));
            }
        }

        /// <summary>
        /// Gets the list of annotations.
        /// </summary>
        public ObservableCollection<PdfAnnotation> Annotations { get; set; }

        private PdfAnnotation _selectedAnnotation;

        /// <summary>
        /// Gets or sets current selected annotation object.
        /// </summary>
        public PdfAnnotation SelectedAnnotation
        {
            get
            {
                return _selectedAnnotation;
            }
            set
            {
                if (value != _selectedAnnotation)
                {
                    _selectedAnnotation = value;
                    NotifyPropertyChanged(nameof(SelectedAnnotation));
                    // Remove is enabled only while an annotation is selected. The command state is
                    // set here and at construction, and never elsewhere.
                    RemoveAnnotationCommand.CanExecute = value != null;
                }
            }
        }

        /// <summary>
        /// Re-measures the chosen appearance at its current size before it is handed to the pages.
        /// This keeps the placement box in step with the content of the newly selected signature.
        /// </summary>
        private void OnSignatureChanged()
        {
            var signature = Signature;
            if (signature != null)
            {
                // SetBound receives the current width and height and may replace them with the
                // measured size.
                signature.SetBound(signature.Width, signature.Height);
            }
            ShowSignature();
        }

        /// <summary>
        /// Gets or sets list of available <see cref="SignatureVM"/>.
        /// </summary>
        public IEnumerable<SignatureVM> Signatures { get; set; }

        private SignatureVM _signature;

        /// <summary>
        /// Gets or sets selected signature appreance.
        /// </summary>
        public SignatureVM Signature
        {
            get
            {
                return _signature;
            }
            set
            {
                _signature = value;
                OnSignatureChanged();
            }
        }

        public bool DragSelect { get; set; }

        /// <summary>
        /// Opens PDF document from specified file path.
        /// </summary>
        /// <param name="path">PDF file path.</param>
        public void Open(string path)
        {
            // Any previously open renderer is disposed first, so a view model holds at most one
            // open document at a time.
            Reset();
            _renderer = PDFRender.FromFile(path);
            LoadPages();
        }

        /// <summary>
        /// Opens PDF document from specified <see cref="System.IO.Stream"/>.
        /// </summary>
        /// <param name="stream"><see cref="System.IO.Stream"/> that contains PDF data.</param>
        public void Open(Stream stream)
        {
            Reset();
            _renderer = PDFRender.FromStream(stream);
            LoadPages();
        }

        /// <summary>
        /// Opens PDF document from specified data.
        /// </summary>
        /// <param name="data">Raw PDF data.</param>
        public void Open(byte[] data)
        {
            Reset();
            _renderer = PDFRender.FromData(data);
            LoadPages();
        }

        private void LoadPages()
        {
            if (_renderer == null)
            {
                return;
            }
            var pageCount = _renderer.CountPage();
            // The signature page is resolved to a zero-based index, or -1 when there is no
            // signature. The factory uses this to know which page carries the signature.
            var pageIndex = Signature == null ? -1 : Signature.GetActualPage(pageCount);
            _pageFactory = new PageVmFactory(_renderer, this, pageIndex, Signature);
            // Replacing the page list raises a change notification, so the view rebuilds its pages
            // for the new document.
            Pages = new PdfPageList(_pageFactory);
        }

        /// <summary>
        /// Close current PDF document.
        /// </summary>
        public void Reset()
        {
            // Safe to call repeatedly, because the renderer is nulled after it is disposed.
            if (_renderer != null)
            {
                _renderer.Dispose();
                _renderer = null;
            }
        }

        /// <summary>
        /// Gets the page image source from specified bitmap.
        /// </summary>
        /// <param name="image">Bitmap that represent single PDF page.</param>
        /// <returns>An <see cref="ImageSource"/> that contains page image.</returns>
        public static System.Windows.Media.ImageSource ImgSource(System.Drawing.Image image)
        {
            // Returns null for a null image and for any failure while encoding or decoding it.
            // Callers must accept a missing page image.
            if (image != null)
            {
                try
                {
                    var mem = new MemoryStream();
                    // The image is encoded to PNG and decoded again by WPF. This turns a
                    // System.Drawing image into a WPF ImageSource.
                    image.Save(mem, System.Drawing.Imaging.ImageFormat.Png);
                    // The stream must be rewound, otherwise BitmapImage would start reading at the
                    // end of the PNG data.
                    mem.Seek(0, SeekOrigin.Begin);
                    var bi = new System.Windows.Media.Imaging.BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = mem;
                    bi.EndInit();

                    return bi;
                }
                catch { }
            }

            return null;
        }

        /// <summary>
        /// Pushes the current signature to the page factory. Before any document is opened there is
        /// no factory, and the call does nothing.
        /// </summary>
        public void ShowSignature()
        {
            if (_pageFactory == null)
            {
                return;
            }

            var signature = Signature;
            if (signature == null)
            {
                // Page -1 with no signature clears the signature from every page.
                _pageFactory.SetSignature(-1, null);
            }
            else
            {
                // The actual page is recomputed against the current page count, because the
                // placement may count pages from the end of the document.
                var actualPage = signature.GetActualPage(_pageFactory.PageCount);
                _pageFactory.SetSignature(actualPage, signature);
            }
        }

        /// <summary>
        /// Gets the command that invoked when a page has been clicked.
        /// Command parameter must present with value is page number.
        /// </summary>
        public Command PageClickCommand { get; private set; }

        /// <summary>
        /// Gets the command that get SelectedAnnotation then remove from annotation list.
        /// </summary>
        public Command RemoveAnnotationCommand { get; private set; }

        private void InitCommands()
        {
            PageClickCommand = new Command(PageClick, true);
            // The initial CanExecute matches the setter rule, so the command starts disabled while
            // nothing is selected.
            RemoveAnnotationCommand = new Command(RemoveAnnotation, true) { CanExecute = SelectedAnnotation != null };
        }

        private void PageClick(object objPageIndex)
        {
            var pageIndex = (int)objPageIndex;
        }

        private void RemoveAnnotation()
        {
            if (SelectedAnnotation != null)
            {
                Annotations.Remove(SelectedAnnotation);
                SelectedAnnotation = null;
            }
        }

        /// <summary>
        /// Gets rendered page at specified index.
        /// </summary>
        /// <param name="page">Zero-based page index.</param>
        /// <returns>An <see cref="System.Windows.Media.ImageSource"/> that contains image of single page.</returns>
        public System.Windows.Media.ImageSource RenderPage(int page)
        {
            var p = Pages[page];
            // Page size is in PDF points (72 per inch) and is converted to 96-per-inch pixels
            // before zoom is applied. A 612 x 792 point page at zoom 1.5 gives 612 * 96 / 72 * 1.5
            // = 1224 by 792 * 96 / 72 * 1.5 = 1584 pixels, rounded to whole pixels.
            var width = (float)System.Math.Round(Dpis.Convert(p.PageWidth, Dpis.Document, Dpis.Screen) * Zoom);
            var height = (float)System.Math.Round(Dpis.Convert(p.PageHeight, Dpis.Document, Dpis.Screen) * Zoom);
            // The page is rendered at exactly the target pixel size, so the bitmap needs no
            // further scaling in the view.
            return ImgSource(
                _renderer.RenderPageImage(
                    page, new Pdf.Rectangle() { Top = 0, Left = 0, Right = width, Bottom = height }));
        }
    }
}
