using System.Collections.Generic;
using System.Drawing;
using eSign.Components.Pdf;

namespace eSign.Components.Vms
{
    /// <summary>
    /// Creates the page view models of one open document on first request and keeps them, and
    /// puts the signature on the one page that carries it.
    /// </summary>
    public class PageVmFactory
    {
        private readonly PDFRender _renderer;
        private readonly PdfDocumentVM _document;
        private readonly Dictionary<int, PdfPageVM> _pages = new Dictionary<int, PdfPageVM>();
        private int _signaturePage;
        private SignatureVM _signature;

        /// <summary>
        /// signaturePage is the zero-based page of the signature, or -1 for none.
        /// </summary>
        public PageVmFactory(PDFRender renderer, PdfDocumentVM document, int signaturePage, SignatureVM signature)
        {
            _renderer = renderer;
            _document = document;
            PageCount = renderer.CountPage();
            _signaturePage = signaturePage;
            _signature = signature;
        }

        public int PageCount { get; }

        public PdfPageVM GetPageVm(int index)
        {
            if (!_pages.TryGetValue(index, out PdfPageVM vm))
            {
                SizeF size = _renderer.GetPageSize(index);
                vm = new PdfPageVM(_document, index, size.Width, size.Height);
                _pages[index] = vm;
                if (index == _signaturePage)
                {
                    Attach(vm, _signature);
                }
            }
            return vm;
        }

        /// <summary>
        /// Moves the signature to the zero-based page; the page that had it is cleared. Page -1
        /// or a null signature leaves every page without one.
        /// </summary>
        public void SetSignature(int page, SignatureVM signature)
        {
            if (_pages.TryGetValue(_signaturePage, out PdfPageVM old))
            {
                old.Signature = null;
            }
            _signaturePage = page;
            _signature = signature;
            if (signature != null && _pages.TryGetValue(page, out PdfPageVM vm))
            {
                Attach(vm, signature);
            }
        }

        private static void Attach(PdfPageVM page, SignatureVM signature)
        {
            if (signature != null)
            {
                // The signature reads the page's size and zoom for its coordinates, so it must
                // know its page before the page shows it.
                signature.Page = page;
                page.Signature = signature;
            }
        }
    }
}
