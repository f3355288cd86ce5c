/*
 * Reads a whole PDF stream into memory and keeps three native handles that later calls share: a
 * context, a memory stream over the bytes and a document. Open builds them in order, each from the
 * one before, and frees those already made when a later step returns zero. Dispose releases them
 * in the reverse order.
 */
using System;
using System.IO;

namespace LibPDF
{
    public class PDFRender : IDisposable
    {
        IntPtr ctx = IntPtr.Zero;

        IntPtr stream = IntPtr.Zero;

        IntPtr doc = IntPtr.Zero;

        int pageCount = 0;

        public int PageCount
        {
            get
            {
                return pageCount;
            }
        }

        /// <summary>
        /// Private, so instances come only from Open, which sets every handle and the page count.
        /// </summary>
        PDFRender()
        {
        }

        public static PDFRender Open(Stream input)
        {
            // Rewinds first so the copy starts at the beginning even if the caller has already
            // read from the stream.
            input.Seek(0, SeekOrigin.Begin);
            IntPtr ctx = MuPdfNative.NewContext(IntPtr.Zero, IntPtr.Zero, 0);
            if (ctx == IntPtr.Zero) { throw new Exception("Cannot create context"); }
            byte[] content = new byte[input.Length];
            input.Read(content, 0, (int)input.Length);
            IntPtr stream = MuPdfNative.OpenMemory(ctx, content, content.Length);
            if (stream == IntPtr.Zero)
            {
                MuPdfNative.FreeContext(ctx);
                throw new Exception("Error open document");
            }
            IntPtr doc = MuPdfNative.OpenDocumentWithStream(ctx, ".pdf", stream);
            if (doc == IntPtr.Zero)
            {
                MuPdfNative.DropStream(ctx, stream);
                MuPdfNative.FreeContext(ctx);
                throw new Exception("Error open document");
            }
            return new PDFRender { ctx = ctx, stream = stream, doc = doc, pageCount = MuPdfNative.CountPages(doc) };
        }

        public fz_pixmap RenderPage(int pageNumber, float zoom, float rotate)
        {
            IntPtr colorspace = MuPdfNative.FindDeviceColorspace(ctx, "DeviceRGB");
            fz_pixmap pixmap = MuPdfNative.NewPixmapFromPageNumber(ctx, doc, pageNumber, IntPtr.Zero, colorspace);
            return pixmap;
        }

        public void Dispose()
        {
            // The document goes first, then the stream, then the context, because the other two
            // were created with the context.
            if (doc != IntPtr.Zero) { MuPdfNative.CloseDocument(doc); }
            if (stream != IntPtr.Zero) { MuPdfNative.DropStream(ctx, stream); }
            if (ctx != IntPtr.Zero) { MuPdfNative.FreeContext(ctx); }
        }
    }

    public class RenderException : Exception
    {
        public RenderException(string message)
            : base(message)
        { }
    }
}
