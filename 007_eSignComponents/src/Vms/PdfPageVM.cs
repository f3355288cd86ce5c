/*
 * Represents one PDF page to the view. It carries the zero-based page index and the page size in
 * document units, and converts that size to screen units for layout estimates. It fetches its
 * rendered image from the owning PdfDocumentVM on demand. It exposes only those of the parent's
 * annotations whose page number equals this index plus one. Adding or selecting an annotation
 * writes to the parent's shared collection and its SelectedAnnotation, so every page of a document
 * sees the same annotation state.
 */
using eSign.Components.Controls;
using eSign.Core.Pdf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace eSign.Components.Vms
{
    public class PdfPageVM : ViewModelBase, IHeightMeasurer, IWidthMeasurer
    {
        private PdfDocumentVM _parent;
        private SignatureVM _signature;

        internal PdfPageVM(PdfDocumentVM parentContext, int page, float width, float height)
        {
            _parent = parentContext;
            Page = page;
            PageWidth = width;
            PageHeight = height;
            InitCommands();
        }

        public PdfDocumentVM ParentContext
        {
            get
            {
                return _parent;
            }
        }

        public PdfDocumentVM Document
        {
            get
            {
                return _parent;
            }
        }

        public int Page { get; set; }
        public float PageWidth { get; set; }
        public float PageHeight { get; set; }

        /// <summary>
        /// Falls back to 1 when the page has no parent document.
        /// </summary>
        public double Zoom
        {
            get
            {
                if (_parent != null)
                {
                    return _parent.Zoom;
                }
                return 1;
            }
        }

        /// <summary>
        /// Converted from document DPI to screen DPI only; zoom is applied later by the parent's
        /// RenderPage, not here.
        /// </summary>
        public double Width
        {
            get
            {
                return Dpis.Convert(PageWidth, Dpis.Document, Dpis.Screen);
            }
        }

        public double Height
        {
            get
            {
                return Dpis.Convert(PageHeight, Dpis.Document, Dpis.Screen);
            }
        }

        /// <summary>
        /// Not cached: every read calls the parent's RenderPage, which renders the page and encodes
        /// it again.
        /// </summary>
        public System.Windows.Media.ImageSource ImageSource
        {
            get
            {
                if (_parent != null)
                {
                    return _parent.RenderPage(Page);
                }
                else
                {
                    return null;
                }
            }
        }

        public SignatureVM Signature
        {
            get
            {
                return _signature;
            }
            set
            {
                if (value != _signature)
                {
                    _signature = value;
                    NotifyPropertyChanged(nameof(Signature));
                }
            }
        }

        public IEnumerable<PdfAnnotation> Annotations
        {
            get
            {
                // Annotations keep one-based page numbers while Page is zero-based, which is why 1
                // is added; the filter runs again on every read.
                return ParentContext.Annotations.Where(x => x.Page == Page + 1);// gets annotations on current page
            }
        }

        public Command SelectAnnotationCommand { get; private set; }

        public void AddAnnotation(PdfAnnotation annot)
        {
            // Stamping the one-based page number lets the Annotations filter pick this annotation
            // up. The change notification that follows makes views re-read the filtered sequence.
            annot.Page = Page + 1;
            _parent.Annotations.Add(annot);
            NotifyPropertyChanged(nameof(Annotations));
        }

        public void SelectAnnotation(object annot)
        {
            // A parameter that is not a PdfAnnotation clears the selection, which also disables
            // the parent's RemoveAnnotationCommand.
            _parent.SelectedAnnotation = annot as PdfAnnotation;
        }

        private void InitCommands()
        {
            SelectAnnotationCommand = new Command(SelectAnnotation, true);
        }

        public double GetEstimatedHeight(double availableWidth)
        {
            // The available width is ignored; the estimate is the unzoomed screen height.
            return Height;
        }

        public double GetEstimatedWidth()
        {
            return Width;//page width is estimated width
        }
    }
}
