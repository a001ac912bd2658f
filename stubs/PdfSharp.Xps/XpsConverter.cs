// Stand-in for PdfSharp.Xps's converter, which no registry serves: it gives each PDF page the size
// of its FixedPage and draws none of the page's content.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Xps.XpsModel;

namespace PdfSharp.Xps
{
    public class XpsConverter
    {
        readonly XpsDocument xpsDocument;

        public XpsConverter(PdfDocument pdfDocument, XpsDocument xpsDocument)
        {
            this.xpsDocument = xpsDocument;
        }

        public void RenderPage(PdfPage page, int xpsPageIndex)
        {
            // The index counts the pages of the first fixed document.
            var fixedPage = xpsDocument.GetDocument(0).Pages[xpsPageIndex];
            // FixedPage sizes are in 1/96 inch, PDF points are 1/72 inch.
            page.Width = XUnit.FromPoint((double)fixedPage.Attribute("Width") * 72 / 96);
            page.Height = XUnit.FromPoint((double)fixedPage.Attribute("Height") * 72 / 96);
        }
    }
}
