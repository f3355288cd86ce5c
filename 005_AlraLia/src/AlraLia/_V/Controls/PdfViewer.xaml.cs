/*
 * Rewinds the given stream, copies it into a byte array and passes the buffer to native library
 * calls. These calls create a context, open a memory stream and a PDF document, and count its
 * pages. The document, stream and context are then released in reverse order.
 */
using System;
using System.IO;
using System.Windows.Controls;
using LibPDF;
using System.Security.Permissions;

namespace AlraLia._V.Controls
{
    /// <summary>
    /// Interaction logic for PdfViewer.xaml
    /// </summary>
    public partial class PdfViewer : UserControl
    {
        public PdfViewer()
        {
            InitializeComponent();
        }
        public void Open(Stream input)
        {
            // The stream must be seekable, because it is rewound here and its Length is read next.
            input.Seek(0, SeekOrigin.Begin);
            var ctx = Fz.NewContext(IntPtr.Zero, IntPtr.Zero, 0);
            if (ctx == IntPtr.Zero) { return; }
            IntPtr streamPtr;
            IntPtr docPtr;
            var data = new byte[input.Length];
            input.Read(data, 0, (int)input.Length);
            streamPtr = Fz.OpenMemory(ctx, data, data.Length);
            if (streamPtr == IntPtr.Zero)
            {
                Fz.FreeContext(ctx);
                return;
            }
            docPtr = Fz.OpenDocumentWithStream(ctx, ".pdf", streamPtr);
            if (docPtr == IntPtr.Zero)
            {
                Fz.DropStream(ctx, streamPtr);
                return;
            }
            var cnt = Fz.CountPages(docPtr);
            cnt++;
            Fz.CloseDocument(docPtr);
            Fz.DropStream(ctx, streamPtr);
            Fz.FreeContext(ctx);
        }
    }
}
