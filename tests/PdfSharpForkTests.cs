/*
 * Checks the library's font and drawing additions against real PDF output, all under one font
 * resolver that the static constructor installs before any test runs. Most tests build a document,
 * save it and read it back through Reopen, then look into the saved objects. Embedded lists the
 * TrueType fonts written, and Runs counts the text-showing operators the formatter produced. One
 * test also starts the library assembly as a program and checks the fonts in the PDF it writes.
 * Clearing caches here resets process-wide font state, so these tests depend on running one at a
 * time.
 */
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Fonts.OpenType;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // One class, so that no two tests share the global font state at once.
    public class PdfSharpForkTests
    {
        static PdfSharpForkTests()
        {
            // Set once for the process, so font lookups in every test go to the appSettings-named
            // files before PDFsharp's own resolver.
            GlobalFontSettings.FontResolver = FontDataStock.Global;
        }

        static XFont Font(string familyName)
        {
            return new XFont(familyName, 12, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
        }

        static PdfDocument Reopen(PdfDocument document)
        {
            var stream = new MemoryStream();
            // False keeps the stream open after saving, so PdfReader can read it back.
            document.Save(stream, false);
            return PdfReader.Open(stream, PdfDocumentOpenMode.Import);
        }

        // The names of the fonts whose TrueType files the document embeds.
        static string Embedded(PdfDocument document)
        {
            // A dictionary with /FontFile2 is a descriptor of an embedded TrueType file. Names are
            // joined by spaces and the tests use Contains, which also matches a name carrying a
            // subset prefix.
            return string.Join(" ", document.Internals.GetAllObjects().OfType<PdfDictionary>()
                .Where(d => d.Elements.ContainsKey("/FontFile2")).Select(d => d.Elements.GetName("/FontName")));
        }

        [Fact]
        public void SampleProgramWritesThePdfInBothFonts()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // Runs the library assembly itself under mono with a fresh temp folder as working
            // directory, so that relative output paths land in that folder.
            var start = new ProcessStartInfo("mono", "\"" + new Uri(typeof(FontDataStock).Assembly.CodeBase).LocalPath + "\"") { WorkingDirectory = folder, UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }

            // Where backslash is not a separator, this drive-letter path has no root, and
            // Path.Combine makes it one file name inside the folder.
            var fonts = Embedded(PdfReader.Open(Path.Combine(folder, "C:\\log\\test.pdf"), PdfDocumentOpenMode.Import));
            Assert.Contains("Liberation Sans", fonts);
            Assert.Contains("Droid Sans Fallback", fonts);
        }

        [Fact]
        public void OverlayAppearanceIsTheForm()
        {
            var document = new PdfDocument();
            var page = document.AddPage();
            var form = new XForm(document, new XSize(100, 50));
            XGraphics.FromForm(form).DrawRectangle(XBrushes.Red, 0, 0, 100, 50);
            var annotation = new PdfOverlayAnnotation(document) { Rectangle = new PdfRectangle(new XRect(10, 10, 100, 50)) };
            annotation.appearance(form);
            page.Annotations.Add(annotation);

            // The first annotation of the saved page must read back as a stamp whose normal
            // appearance stream is a Form XObject.
            var read = Reopen(document).Pages[0].Elements.GetArray("/Annots").Elements.GetDictionary(0);
            Assert.Equal("/Stamp", read.Elements.GetName("/Subtype"));
            Assert.Equal("/Form", read.Elements.GetDictionary("/AP").Elements.GetDictionary("/N").Elements.GetName("/Subtype"));
        }

        static PdfDocument DrawText(string text)
        {
            var document = new PdfDocument();
            XGraphics.FromPdfPage(document.AddPage()).DrawString(text, Font("Arial"), XBrushes.Black, 10, 10);
            return Reopen(document);
        }

        [Fact]
        public void CacheClearingLoadsTheFontAgain()
        {
            Assert.Contains("Liberation Sans", Embedded(DrawText("A")));
            // The test expects Cache.Clear to empty the descriptor stock, and the next drawing to
            // resolve the font anew and fill the stock again.
            Cache.Clear();
            Assert.Empty(FontDescriptorStock.Global);
            Assert.Contains("Liberation Sans", Embedded(DrawText("B")));
            Assert.NotEmpty(FontDescriptorStock.Global);
            // PdfFontDescriptorStock.Clear is expected to have the same effect.
            PdfFontDescriptorStock.Clear();
            Assert.Empty(FontDescriptorStock.Global);
        }

        // The number of text runs drawn into a rectangle 100 points wide.
        static int Runs(string text, double height, bool clip, bool wrap)
        {
            var page = new PdfDocument().AddPage();
            using (var gfx = XGraphics.FromPdfPage(page))
            {
                // Line spacing is 0, and TopLeft is the only alignment the formatter accepts.
                new XTextFormatterEx(gfx).DrawString(text, Font("Arial"), Font("Arial Unicode MS"), XBrushes.Black, new XRect(0, 0, 100, height), XStringFormats.TopLeft, 0, clip, wrap);
            }

            // Each run the formatter draws becomes one Tj operator, so this count is the number of
            // runs.
            return ContentReader.ReadContent(page).OfType<COperator>().Count(op => op.OpCode.Name == "Tj");
        }

        [Fact]
        public void FormatterSplitsFontsWrapsAndClips()
        {
            // "Ab" falls at or below U+00FF and "手い" above it, so the font changes once, giving
            // two runs.
            Assert.Equal(2, Runs("Ab手い", 500, false, false));
            // Thirty W's pass the 100-point width, but without wrap they stay on one line in one
            // run.
            Assert.Equal(1, Runs(new string('W', 30), 500, false, false));
            // With wrap, a character that would pass the right edge ends the run and starts
            // another on a new line.
            Assert.True(Runs(new string('W', 30), 500, false, true) > 1);
            // The empty line takes its height, so only "a" fits two lines' height.
            Assert.Equal(1, Runs("a\n\nb", 30, true, false));
            // Without clip every line is drawn, and the empty middle line draws no run, which
            // leaves two.
            Assert.Equal(2, Runs("a\n\nb", 30, false, false));
        }

        [Fact]
        public void FamilyWithoutSettingIsNotResolved()
        {
            // No appSettings key names this family, so the resolver returns null, and the fallback
            // is expected to fail as well.
            Assert.Throws<InvalidOperationException>(() => Font("NoSuchFamily"));
        }
    }
}
