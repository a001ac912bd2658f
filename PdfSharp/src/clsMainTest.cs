/*
 * Draws mixed Latin, Japanese and Chinese text onto one PDF page and saves it; Main sets the font
 * resolver, builds the page's graphics, creates two fonts sharing one option set, then passes the
 * text and both fonts to the formatter.
 */
using System;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;

namespace PdfSharp
{
  internal class clsMainTest
  {
    private static void Main(string[] args)
    {
      // Assigned before any XFont below is created.
      Fonts.GlobalFontSettings.FontResolver = Fonts.OpenType.FontDataStock.Global;
      PdfDocument document = new PdfDocument();
      PdfPage page = document.AddPage(new PdfPage());
      XGraphics gfx = XGraphics.FromPdfPage(page);

      // Unicode encoding with full embedding, shared by both fonts.
      XPdfFontOptions options = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Always);
      XFont font = new XFont("Arial", 12, XFontStyleEx.Regular, options);
      XFont unicodeFont = new XFont("Arial Unicode MS", 12, XFontStyleEx.Regular, options);

      XTextFormatterEx formatter = new XTextFormatterEx(gfx);
      XSolidBrush brush = new XSolidBrush(XColor.FromArgb(1, 1, 1));
      XRect rect = new XRect(10, 10, 500, 500);

      string text = "Test:|手洗ABい tearai|やめて！ (yamete!) = Stop it! |英語 (eigo) = English. |なに？ (nani) = What?|会社員 (kaishain) = Employee|||These are Chinese (Traditional) Words:|行程時間表 |下面提到的所有活動時間僅供參考。可以靈活改變（除了直升機和私人飛機|的起飛時間，需要預先確定） ||最好的夜總會 |夜店DJ年終派對時間表和程序通常在年底十一月/十二月初揭曉。到那時我會建議。|||These are Chinese (Simplifed) Words:|第二天：巴黎 |早晨，参观卢浮宫博物馆，经验丰富的导游会伴随着你，逐个介绍博物馆的|物品。我们会分成两人一组，这样导游会介绍的更清楚更详细。 |";
      // Each pipe becomes a line break, so "|||" gives two empty lines between sections.
      text = text.Replace("|", Environment.NewLine);

      formatter.DrawString(text, font, unicodeFont, brush, rect, XStringFormats.TopLeft, 0, false, true);

      document.Save("C:\\log\\test.pdf");
    }
  }
}
