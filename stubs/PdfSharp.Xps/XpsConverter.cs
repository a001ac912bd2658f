// Stand-in for PdfSharp.Xps's converter, which no registry serves: it gives each PDF page the size
// of its FixedPage and draws none of the page's content.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Xps.XpsModel;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PdfSharp.Xps
{
    public class XpsConverter
    {
        // The pages of the whole package, one fixed document after another, as RenderPage counts them.
        readonly List<XElement> fixedPages;

        public XpsConverter(PdfDocument pdfDocument, XpsDocument xpsDocument)
        {
            fixedPages = Enumerable.Range(0, xpsDocument.DocumentCount).SelectMany(i => xpsDocument.GetDocument(i).Pages).ToList();
        }

        public void RenderPage(PdfPage page, int xpsPageIndex)
        {
            var fixedPage = fixedPages[xpsPageIndex];
            // FixedPage sizes are in 1/96 inch, PDF points are 1/72 inch.
            page.Width = XUnit.FromPoint((double)fixedPage.Attribute("Width") * 72 / 96);
            page.Height = XUnit.FromPoint((double)fixedPage.Attribute("Height") * 72 / 96);
        }
    }
}
