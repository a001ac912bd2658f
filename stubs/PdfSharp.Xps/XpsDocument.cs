// Stand-in for PdfSharp.Xps's XPS model, which no registry serves: it reads only which fixed
// documents and pages the package holds, and each page's FixedPage element, not its content. The
// package file stays open, as an opened package does, until the document is disposed.
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument : IDisposable
    {
        readonly List<FixedDocument> documents = new List<FixedDocument>();
        ZipFile zip;

        public int DocumentCount
        {
            get { return documents.Count; }
        }

        public FixedDocument GetDocument(int index)
        {
            return documents[index];
        }

        public static XpsDocument Open(string path)
        {
            var document = new XpsDocument();
            var zip = document.zip = new ZipFile(path);
            // The package relationship whose type ends in fixedrepresentation names the
            // FixedDocumentSequence; matching local names serves XPS and OpenXPS alike.
            var sequence = Elements(zip, "/_rels/.rels", "Relationship")
                .Where(e => ((string)e.Attribute("Type")).EndsWith("fixedrepresentation"))
                .Select(e => Resolve("/", (string)e.Attribute("Target")))
                .First();
            foreach (var fixedDocument in Sources(zip, sequence, "DocumentReference"))
            {
                var pages = Sources(zip, fixedDocument, "PageContent").Select(page => Load(zip, page));
                document.documents.Add(new FixedDocument(pages.ToList()));
            }

            return document;
        }

        public void Dispose()
        {
            zip.Close();
        }

        static XElement Load(ZipFile zip, string part)
        {
            using (var stream = zip.GetInputStream(zip.FindEntry(part.TrimStart('/'), true)))
            {
                return XElement.Load(stream);
            }
        }

        static IEnumerable<XElement> Elements(ZipFile zip, string part, string localName)
        {
            return Load(zip, part).DescendantsAndSelf().Where(e => e.Name.LocalName == localName);
        }

        static List<string> Sources(ZipFile zip, string part, string localName)
        {
            return Elements(zip, part, localName).Select(e => Resolve(part, (string)e.Attribute("Source"))).ToList();
        }

        // A Source is relative to the part that holds it, or absolute from the package root.
        static string Resolve(string part, string source)
        {
            return Uri.UnescapeDataString(new Uri(new Uri("http://package" + part), source).AbsolutePath);
        }
    }

    public class FixedDocument
    {
        internal readonly List<XElement> Pages;

        internal FixedDocument(List<XElement> pages)
        {
            Pages = pages;
        }

        public int PageCount
        {
            get { return Pages.Count; }
        }
    }
}
