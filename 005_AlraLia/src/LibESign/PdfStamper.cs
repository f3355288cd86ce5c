/*
 * Builds iText stampers that are set up to sign a PDF. CreateSignature sends the stamper's output
 * to an in-memory ByteBuffer or to a temporary file. It attaches a PdfSignatureAppearance2 that
 * keeps the caller's final stream in Originalout and a link back to the stamper, and marks the
 * stamper as signing. The shorter overloads call it with their own defaults, and
 * createXmlSignature writes straight to the given stream with an XmlSignatureAppearance.
 */
using System.Collections.Generic;
using iTextSharp.text.pdf;
using iTextSharp.text.xml;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.exceptions;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Cms;

namespace LibESign
{
    public class PdfStamper : iTextSharp.text.pdf.PdfStamper
    {
        public PdfStamper(PdfReader reader, Stream os)
            : base(reader, os)
        { }

        public PdfStamper(PdfReader reader, Stream os, char pdfVersion)
            : base(reader, os, pdfVersion)
        { }

        public PdfStamper(PdfReader reader, Stream os, char pdfVersion, bool append)
            : base(reader, os, pdfVersion, append)
        { }

        /// <summary>
        /// With a null tempFile the document is staged in memory and the appearance's Sigout gets
        /// that buffer; otherwise it is staged in the file, and the file's path is handed to the
        /// appearance.
        /// </summary>
        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append)
        {
            PdfStamper stp;
            ByteBuffer mystream=null;
            FileStream myfastream=null;
            if (tempFile == null)
            {
                mystream = new ByteBuffer();
                stp = new PdfStamper(reader, mystream, pdfVersion, append);
                stp.sigApp = new PdfSignatureAppearance2(stp.stamper);
                stp.sigApp.Sigout = mystream;
            }
            else
            {
                // A directory path is replaced by a new file from Path.GetTempFileName, so the
                // FileStream below is never opened on a directory.
                if (Directory.Exists(tempFile)) tempFile = Path.GetTempFileName();

                myfastream = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
                stp = new PdfStamper(reader, myfastream, pdfVersion, append);
                stp.sigApp = new PdfSignatureAppearance2(stp.stamper);
                stp.sigApp.SetTempFile(tempFile);
            }

            stp.sigApp.Originalout = os;
            stp.sigApp.SetStamper(stp);
            stp.hasSignature = true;

            PdfDictionary catalog = reader.Catalog;
            PdfDictionary acro = (PdfDictionary)PdfReader.GetPdfObject(catalog.Get(PdfName.ACROFORM), catalog);
            if (acro != null)
            {
                // Dropping NeedAppearances means viewers are no longer told to rebuild field
                // appearances; MarkUsed makes the stamper write the edited AcroForm dictionary.
                acro.Remove(PdfName.NEEDAPPEARANCES);
                stp.stamper.MarkUsed(acro);
            }
            
            return stp;
        }

        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion)
        {
            // No temp file and append off, so the document is staged in memory.
            return CreateSignature(reader, os, pdfVersion, null, false);
        }

        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, string tempFile)
        {
            return CreateSignature(reader, os, pdfVersion, tempFile, false);
        }
        public static PdfStamper createXmlSignature(PdfReader reader, Stream os)
        {
            PdfStamper stp = new PdfStamper(reader, os);
            stp.sigXmlApp = new XmlSignatureAppearance(stp.stamper);
            stp.sigXmlApp.SetStamper(stp);
            return stp;
        }

    }
}
