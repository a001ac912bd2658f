/*
 * Drives the nxpsrender program's PDF and XPS preparation and its argument check through
 * reflection, since those members are not public. Prepare calls PreparePdf with an input path, an
 * output stream and a page limit, then opens the zip archive written to that stream and returns
 * its single PDF for the tests to inspect. One test builds a three-page PDF and expects two pages
 * back under a limit of two. Another writes a minimal OpenXPS package and checks that each
 * FixedPage's size arrives in points.
 */
using ICSharpCode.SharpZipLib.Zip;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace Tests
{
    public class NxpsrenderTests
    {
        /// <summary>
        /// Resolved once, when the class is first used; every test looks its methods up on this
        /// type.
        /// </summary>
        static readonly Type program = Assembly.Load("nxpsrender").GetType("nxpsrender.Program");

        // Runs the path RenderDocument takes once WPF has turned the input down, and reads back the
        // one PDF the archive holds.
        static PdfDocument Prepare(string path, int maxPages)
        {
            using (var output = new MemoryStream())
            {
                program.GetMethod("PreparePdf", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { path, output, maxPages });
                // The archive is read from a copy of the written bytes, so reading does not depend
                // on where PreparePdf left the output stream's position.
                using (var zip = new ZipFile(new MemoryStream(output.ToArray())))
                {
                    Assert.Equal(1, zip.Count);
                    // The entry is named after the input file, so tmpAB12.tmp gives tmpAB12.pdf.
                    Assert.Equal(Path.GetFileNameWithoutExtension(path) + ".pdf", zip[0].Name);
                    var pdf = new MemoryStream();
                    zip.GetInputStream(zip[0]).CopyTo(pdf);
                    return PdfReader.Open(pdf, PdfDocumentOpenMode.Import);
                }
            }
        }

        [Fact]
        public void PdfKeepsTheFirstMaxPagesPages()
        {
            // GetTempFileName creates an empty file, which Save then overwrites with the
            // three-page PDF.
            var path = Path.GetTempFileName();
            using (var document = new PdfDocument())
            {
                for (var i = 0; i < 3; ++i)
                {
                    document.AddPage();
                }

                document.Save(path);
            }

            Assert.Equal(2, Prepare(path, 2).PageCount);
        }

        [Fact]
        public void OpenXpsBecomesAPdfOfItsPageSizes()
        {
            const string ns = " xmlns=\"http://schemas.openxps.org/oxps/v1.0\"";
            var path = Path.GetTempFileName();
            // Page 1's Source is relative to its FixedDocument and page 2's is absolute, so both
            // ways of resolving a Source are used; the OpenXPS namespace checks that parts are
            // matched by local name alone.
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                // The array alternates entry names with their XML. A name opens an entry with
                // PutNextEntry and the content after it is written into that entry, so the pairs
                // must stay in this order.
                foreach (var part in new[]
                {
                    "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"R0\" Type=\"http://schemas.openxps.org/oxps/v1.0/fixedrepresentation\" Target=\"/FixedDocumentSequence.fdseq\"/></Relationships>",
                    "FixedDocumentSequence.fdseq", "<FixedDocumentSequence" + ns + "><DocumentReference Source=\"Documents/1/FixedDocument.fdoc\"/></FixedDocumentSequence>",
                    "Documents/1/FixedDocument.fdoc", "<FixedDocument" + ns + "><PageContent Source=\"Pages/1.fpage\"/><PageContent Source=\"/Documents/1/Pages/2.fpage\"/></FixedDocument>",
                    "Documents/1/Pages/1.fpage", "<FixedPage" + ns + " Width=\"816\" Height=\"1056\" xml:lang=\"en\"/>",
                    "Documents/1/Pages/2.fpage", "<FixedPage" + ns + " Width=\"480\" Height=\"640\" xml:lang=\"en\"/>",
                })
                {
                    if (part.StartsWith("<"))
                    {
                        var bytes = Encoding.UTF8.GetBytes(part);
                        zip.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        zip.PutNextEntry(new ZipEntry(part));
                    }
                }
            }

            var pdf = Prepare(path, 1);
            // The package is closed again, so Main can delete a temp copy of it.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            Assert.Equal(2, pdf.PageCount);
            // 816 by 1056 in 1/96 inch become 816 × 72 / 96 = 612 by 792 points; likewise 480 by
            // 640 become 360 by 480.
            Assert.Equal(new[] { 612.0, 792.0 }, new[] { pdf.Pages[0].Width.Point, pdf.Pages[0].Height.Point });
            Assert.Equal(new[] { 360.0, 480.0 }, new[] { pdf.Pages[1].Width.Point, pdf.Pages[1].Height.Point });
        }

        [Fact]
        public void MainRejectsAWrongNumberOfArguments()
        {
            var main = program.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            // Main is expected to report two arguments by returning -1 rather than by throwing.
            Assert.Equal(-1, main.Invoke(null, new object[] { new[] { "in.pdf", "out.zip" } }));
        }
    }
}
