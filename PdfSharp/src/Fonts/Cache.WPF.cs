using System.Linq;

namespace PdfSharp.Fonts
{
    /// <summary>
    /// Cache font info and OpenType font data streams.
    /// <para>Caching font info can reduce the time to create new text-containing PDF files from an existing template layout.</para>
    /// </summary>
    public static class Cache
    {
        /// <summary>
        /// Clears all cached font info and OpenType font data streams currently in use by the TrueType font builder.
        /// </summary>
        public static void Clear()
        {
            // Font descriptions and font data are cleared together, so neither store keeps entries
            // whose counterpart has already been dropped.
            FontDescriptorStock.Global.Clear();
            // Later font use must load the font file data again.
            OpenType.FontDataStock.Clear();
        }
    }
}
