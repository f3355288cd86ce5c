// Stand-in for iTextSharp 5's iTextSharp.text.pdf.parser.IRenderListener and LocationTextExtractionStrategy: a small
// working replacement of only the members eSign uses; not the library's code.
namespace iTextSharp.text.pdf.parser
{
    /// <summary>Receives each shown string of a page from PdfReaderContentParser.</summary>
    public interface IRenderListener
    {
        void RenderText(TextRenderInfo renderInfo);
    }

    /// <summary>
    /// Base for strategies that work from text positions; subclasses override RenderText to
    /// collect what they need.
    /// </summary>
    public class LocationTextExtractionStrategy : IRenderListener
    {
        public virtual void RenderText(TextRenderInfo renderInfo)
        {
        }
    }
}
