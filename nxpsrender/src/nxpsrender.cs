/*
 * Turns an input document, read from a file or from stdin, into a ZIP archive written to a file or
 * to stdout. Main checks the three arguments and copies stdin to a temp file so the libraries get
 * random access. It then calls RenderDocument, which first tries WPF XPS rendering, writing one
 * PNG entry per page up to the page limit. If that returns false, PreparePdf opens the input as a
 * PDF, or on InvalidOperationException converts XPS to PDF, and writes a single PDF entry. Each
 * archive is built in memory and then copied out, and Main returns 0 on success or -1 after
 * logging any exception.
 */
using ICSharpCode.SharpZipLib.Zip;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Xps;
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;

namespace nxpsrender
{
    static class Extensions
    {
        /// <summary>
        /// Copies in 16 KB chunks until Read returns 0, starting from the input's current position
        /// and closing neither stream, so callers rewind memory streams before calling it.
        /// </summary>
        public static void CopyTo(this Stream input, Stream output)
        {
            byte[] buffer = new byte[16 * 1024];
            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
    }

    class Program
    {
        /// <summary>
        /// WPF objects such as RenderTargetBitmap need a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        static int Main (string [] args)
        {
            // These are declared outside the try so that the cleanup after the catch can still
            // delete the temp file when processing fails.
            string path = null;
            bool deleteInputFile = false;
            int result = 0;

            try
            {
                // expect 3 arguments, the package name, the output package name, and the max page count to render
                if (args.Length != 3)
                {
                    throw new InvalidDataException("Invalid usage: " + String.Join(" ", args));
                }

                // get the actual input name
                path = args[0];

                // get the output name
                var outputPath = args[1];

                // get the max page count
                int maxPages = int.Parse(args[2]);

                // This stream is assigned below to stdout or a new file and disposed by the using
                // block around rendering.
                Stream outputStream = null;

                // if the input file is from stdin, copy it to a temp file so we can work on it
                // with full-fidelity random access
                if (path.Equals ("/stdin", StringComparison.OrdinalIgnoreCase))
                {
                    using (var stdinStream = Console.OpenStandardInput())
                    {
                        // GetTempFileName already creates the file, so the delete flag is set at
                        // once and the file is removed even if the copy fails.
                        path = Path.GetTempFileName();
                        deleteInputFile = true;

                        // Status goes to stderr because stdout may be carrying the archive.
                        Console.Error.WriteLine("copying intermediate to " + path);

                        // copy it to a temp file for processing
                        using (var intermediateStream = File.Open(path, FileMode.Create))
                        {
                            Extensions.CopyTo(stdinStream, intermediateStream);
                        }
                    }
                }

                // The "/stdout" check ignores case, like the "/stdin" check above.
                if (outputPath.Equals ("/stdout", StringComparison.OrdinalIgnoreCase))
                {
                    outputStream = Console.OpenStandardOutput();
                }
                else
                {
                    // otherwise, just create the output file
                    outputStream = File.Open(outputPath, FileMode.Create);
                }

                // The output is disposed even when rendering throws.
                using (outputStream)
                {
                    RenderDocument(path, outputStream, maxPages);
                }
            }
            catch (Exception e)
            {
                // Bad argument counts, unparsable page limits, IO errors and rendering errors all
                // end here.
                Console.Error.WriteLine("[Exception]: " + e.ToString());
                result = -1;
            }

            // This runs after both success and failure, and only removes a temp copy made from
            // stdin, never an input path given by the user.
            if (deleteInputFile && path != null && File.Exists(path))
            {
                File.Delete(path);
            }

            return result;
        }

        /// <summary>
        /// A false result means WPF could not read the input as XPS, so the PDF path handles it.
        /// </summary>
        static void RenderDocument (string path, Stream outputStream, int maxPages)
        {
            if (!RenderXpsDocument(path, outputStream, maxPages))
            {
                PreparePdf(path, outputStream, maxPages);
            }
        }

        /// <summary>
        /// Returns false for OpenXPS (a null sequence) or a FileFormatException, and in both cases
        /// nothing has yet been written to outputStream, so the fallback writes cleanly. Any other
        /// exception reaches Main.
        /// </summary>
        static bool RenderXpsDocument (string inputFileName, Stream outputStream, int maxPages)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var outputZipStream = new ZipOutputStream(ms))
                    {
                        using (var document = new XpsDocument(inputFileName, FileAccess.Read))
                        {
                            var fixedDocSeq = document.GetFixedDocumentSequence();
                            if (fixedDocSeq == null)
                            {
                                Console.Error.WriteLine("[Warning]: This class doesn't support OpenXPS format");
                                return false;
                            }

                            var paginator = fixedDocSeq.DocumentPaginator;

                            // With 12 pages and maxPages 5, entries 0000.png to 0004.png are
                            // written. A maxPages of 0 or less yields an empty archive.
                            for (var page = 0; page < paginator.PageCount && page < maxPages; ++page)
                            {
                                // add a zip entry for the page
                                var pageEntry = new ZipEntry(String.Format("{0:0000}.png", page));
                                // Names are zero-padded to four digits so they sort in page order.
                                outputZipStream.PutNextEntry(pageEntry);

                                // get the document page to convert
                                RenderXpsPage(paginator.GetPage(page), outputZipStream);
                            }

                            // Finish writes the ZIP directory without closing ms, so ms can still
                            // be rewound and copied.
                            outputZipStream.Finish();
                            ms.Seek(0, SeekOrigin.Begin);
                            Extensions.CopyTo(ms, outputStream);
                        }
                    }
                }

                return true;
            }
            catch (FileFormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Import mode is what allows the pages to be inserted into another document.
        /// </summary>
        static void PreparePdf (string path, Stream outputStream, int maxPages)
        {
            try
            {
                using (var originalDocument = PdfReader.Open(path, PdfDocumentOpenMode.Import))
                {
                    using (var pdfDocument = new PdfDocument())
                    {
                        // At index page the new document holds exactly page pages, so each insert
                        // appends in order.
                        for (var page = 0; page < originalDocument.PageCount && page < maxPages; ++page)
                        {
                            pdfDocument.InsertPage(page, originalDocument.Pages[page]);
                        }

                        CreateArchive(path, pdfDocument, outputStream);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // Any InvalidOperationException in the block above, whether from opening, copying
                // or archiving, leads here, and the input is treated as XPS.
                using (var document = new PdfDocument())
                {
                    ConvertXpsToPdf (path, document);
                    CreateArchive (path, document, outputStream);
                }
            }
        }

        /// <summary>
        /// This converts every page of every fixed document in the package, with no maxPages limit.
        /// </summary>
        static void ConvertXpsToPdf (string path, PdfDocument pdfDocument)
        {
            // The package is closed before the caller deletes the input.
            using (var xpsDocument = PdfSharp.Xps.XpsModel.XpsDocument.Open(path))
            {
                var converter = new XpsConverter(pdfDocument, xpsDocument);
                // RenderPage takes the page's index in the whole package, not in its document.
                var pageIndex = 0;
                // For two documents of 3 and 2 pages, RenderPage receives indexes 0 through 4.
                for (var i = 0; i < xpsDocument.DocumentCount; ++i)
                {
                    var fixedDocument = xpsDocument.GetDocument(i);
                    for (var j = 0; j < fixedDocument.PageCount; ++j)
                    {
                        converter.RenderPage(pdfDocument.AddPage(), pageIndex++);
                    }
                }
            }

            // A file with the input's base name and an .xml extension, for example tmp123.xml next
            // to tmp123.tmp, is removed if present.
            var tempPart = Path.ChangeExtension(path, ".xml");
            if (File.Exists(tempPart))
            {
                File.Delete(tempPart);
            }
        }

        /// <summary>
        /// The entry is named after the input's base name, for example /data/report.xps becomes
        /// report.pdf, or the temp file's name when reading from stdin.
        /// </summary>
        static void CreateArchive(string path, PdfDocument document, Stream outputStream)
        {
            using (var ms = new MemoryStream())
            {
                using (var outputZipStream = new ZipOutputStream(ms))
                {
                    // just one ZIP entry, for the PDF
                    var pdfEntry = new ZipEntry(String.Format("{0}.pdf", Path.GetFileNameWithoutExtension(path)));
                    outputZipStream.PutNextEntry(pdfEntry);

                    using (var pdfMs = new MemoryStream())
                    {
                        // The false argument keeps pdfMs open so it can be rewound and copied into
                        // the entry.
                        document.Save(pdfMs, false);
                        pdfMs.Seek(0, SeekOrigin.Begin);
                        Extensions.CopyTo(pdfMs, outputZipStream);
                    }

                    outputZipStream.Finish();
                    ms.Seek(0, SeekOrigin.Begin);
                    Extensions.CopyTo(ms, outputStream);
                }
            }
        }

        static void RenderXpsPage(DocumentPage page, Stream stream)
        {
            // On an early return the entry already opened by the caller stays empty.
            if (page == null || page.Visual == null)
            {
                return;
            }

            // ActualWidth and ActualHeight come from FrameworkElement. At 96 DPI one WPF unit is
            // one pixel, so an 816 by 1056 page gives an 816 by 1056 bitmap, with fractions
            // truncated by the int casts.
            var visual = page.Visual as FrameworkElement;
            if (visual == null)
            {
                return;
            }

            // create a bitmap to render into
            var imgSrc = new RenderTargetBitmap((int)visual.ActualWidth, (int)visual.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Default);

            // render the fixed page content into the destination bitmap
            imgSrc.Render(page.Visual);

            // encode the page as PNG
            var encoder = new PngBitmapEncoder ();
            encoder.Frames.Add(BitmapFrame.Create(imgSrc));

            // The PNG is encoded in memory, then copied into the current ZIP entry.
            using (var ms = new MemoryStream ())
            {
                encoder.Save(ms);
                ms.Seek (0, SeekOrigin.Begin);
                Extensions.CopyTo(ms, stream);
            }
        }
    }
}
