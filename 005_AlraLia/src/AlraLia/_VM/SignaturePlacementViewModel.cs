/*
 * Backs a page picker that shows one rendered PDF page at a time. Selecting a page asks the LibPDF
 * renderer for a pixmap and wraps its native samples in a WPF bitmap. It then publishes the image
 * and the page's pixel width and height through property change notifications. The
 * SignaturePlacement being edited is held alongside for binding. Two static helpers build a
 * BitmapSource either from a native buffer or from a managed byte array.
 */
using LibESign;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlraLia._VM
{
    class PdfPageIndexerViewModel 
    {
        /// <summary>
        /// Zero-based page index passed to the renderer.
        /// </summary>
        public int Index { get; set; }
    }
    class SignaturePlacementViewModel :System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public SignaturePlacementViewModel()
        {
            // This class creates the collection once and never replaces it itself.
            Pages = new System.Collections.ObjectModel.ObservableCollection<PdfPageIndexerViewModel>();
        }

        public System.Collections.ObjectModel.ObservableCollection<PdfPageIndexerViewModel> Pages { get; set; }

        PdfPageIndexerViewModel _selectedPage;
        public PdfPageIndexerViewModel SelectedPage
        {
            get { return _selectedPage; }
            set {
                // Reselecting the same item does nothing, so the page is not rendered twice.
                // Rendering runs before the SelectedPage notification, so listeners already see
                // the new image.
                if (_selectedPage != value)
                {
                    _selectedPage = value;
                    onSelectedPageChanged(value);
                    if (PropertyChanged != null)
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedPage"));
                }
            }       
        }
        double _pwidth;
        public double PageWidth {
            get { return _pwidth; }
            set {
                // Raises the notification only on an actual change, like the other setters here.
                if(_pwidth != value)
                {
                    _pwidth = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("PageWidth"));
                }
            }
        }

        double _pheight;
        public double PageHeight
        {
            get { return _pheight; }
            set
            {
                if (_pheight != value)
                {
                    _pheight = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("PageHeight"));
                }
            }
        }


        ImageSource _imgSrc;
        public ImageSource DisplayImageSource
        {
            get { return _imgSrc; }
            set {
                if(_imgSrc != value)
                {
                    _imgSrc = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DisplayImageSource"));
                }
            }
        }

        SignaturePlacement _placement;

        public SignaturePlacement SignaturePlacement
        {
            get
            {
                return _placement;
            }
            set {
                if (_placement != value)
                {
                    _placement = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SignaturePlacement"));
                }
            }
        }
        public LibPDF.PDFRender PdfRenderer { get; set; }

        void onSelectedPageChanged(PdfPageIndexerViewModel value)
        {
            // A cleared selection or a missing renderer leaves the current image and size as they
            // were.
            if (value == null) return;
            if (PdfRenderer == null) return;
            LibPDF.fz_pixmap renderedPage = PdfRenderer.RenderPage(value.Index, 0, 0);
           // A pixmap without a sample buffer is skipped, so the previous page stays on screen.
           if(renderedPage.samples != System.IntPtr.Zero)
            {
                // Samples are read as four bytes per pixel. Width and height are set after the
                // image, in the pixmap's pixels.
                DisplayImageSource = BitmapSourceFromNativePointer(renderedPage.samples, renderedPage.w, renderedPage.h, 4);
                PageWidth = renderedPage.w;
                PageHeight = renderedPage.h;
            }
        }

        /// <summary>
        /// RtlMoveMemory from kernel32 copies a block of raw bytes between two memory addresses.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        public static BitmapSource BitmapSourceFromNativePointer(System.IntPtr pData, int w, int h, int ch)
        {
            // A channel count other than 1, 3 or 4 keeps PixelFormats.Default.
            PixelFormat format = PixelFormats.Default;

            if (ch == 1) format = PixelFormats.Gray8; //grayscale
            if (ch == 3) format = PixelFormats.Bgr24; //RGB
            if (ch == 4) format = PixelFormats.Bgr32; //RGB + alpha

            WriteableBitmap wbm = new WriteableBitmap(w, h, 96, 96, format, null);
            // The source is read as tightly packed rows of w * h * ch bytes, so 100 by 50 at 4
            // channels copies 20,000 bytes into the back buffer.
            CopyMemory(wbm.BackBuffer, pData, (uint)(w * h * ch));
            // Marking the whole area dirty between Lock and Unlock makes WPF present the copied
            // pixels.
            wbm.Lock();
            wbm.AddDirtyRect(new Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight));
            wbm.Unlock();
            return wbm;
        }

        public static BitmapSource FromArray(byte[] data, int w, int h, int ch)
        {
            PixelFormat format = PixelFormats.Default;

            if (ch == 1) format = PixelFormats.Gray8; //grayscale
            if (ch == 3) format = PixelFormats.Bgr24; //RGB
            if (ch == 4) format = PixelFormats.Bgr32; //RGB + alpha

            WriteableBitmap wbm = new WriteableBitmap(w, h, 96, 96, format, null);
            // The stride is ch * w bytes per row, so data must hold at least ch * w * h bytes.
            wbm.WritePixels(new Int32Rect(0, 0, w, h), data, ch * w, 0);

            return wbm;
        }

 
    }
}
