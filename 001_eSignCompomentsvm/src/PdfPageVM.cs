/*
 * Presents one PDF page to a WPF view by keeping its renderer, page number and page size, and
 * deriving zoom, display size and image from them on each read. Only Signature raises
 * PropertyChanged, so bindings are not told when Page or the sizes change.
 */
using eSign.Compoments.interfaces;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Media;

namespace eSign.Compoments.vm
{
    public class PdfPageVM :INotifyPropertyChanged
    {
        private IPdfRenderer _renderer;
        private SignatureVM _signature;

        /// <summary>
        /// The renderer may be null; the getters below handle that case.
        /// </summary>
        internal PdfPageVM(IPdfRenderer renderer, int page, float width, float height ) {

         _renderer = renderer;
            this.Page = page;
            this.PageWidth = width;
            this.PageHeight = height;
        }

        public IPdfRenderer Document { get => _renderer; }
        public int Page { get; set; }

        public float PageWidth { get; set; }

        public float PageHeight { get; set; }



        /// <summary>
        /// Without a renderer the zoom falls back to 1.
        /// </summary>
        public double Zoom { get {
                if (_renderer != null)
                {
                    return _renderer.Zoom;
                }
                else
                    return 1;
            } }

    
        /// <summary>
        /// Recomputed from PageWidth on every read, passing 72 and 96 to Dpis.Convert.
        /// </summary>
        public double Width { get {
             return  Dpis.Convert(this.PageWidth, 72, 96);
            } }

        public double Height { get {
                return Dpis.Convert(this.PageHeight, 72, 96);
            } }

        /// <summary>
        /// Each read calls RenderPage again, since nothing is cached here; without a renderer there
        /// is no image.
        /// </summary>
        public ImageSource ImageSource { get {

                if (_renderer != null)
                    return _renderer.RenderPage(this.Page);
                else
                    return null;

            } } 

        public SignatureVM Signature { get => _signature; set {
             

                // Assigning the same value again raises no notification.
                if (value != _signature)
                {
                    _signature = value;

                    
                    NotifyPropertyChanged("Signature");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
