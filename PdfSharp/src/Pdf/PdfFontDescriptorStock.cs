using System.Linq;
using PdfSharp.Pdf.Internal;
using PdfSharp.Fonts;

namespace PdfSharp.Pdf
{
    /// <summary>
    /// Provides access to PDF font descriptors.
    ///
    /// Holly shit, this thing is global.
    /// </summary>
    public static class PdfFontDescriptorStock
    {
        /// <summary>
        /// Clears all cached font descriptors.
        ///
        /// In a multi-threaded environment, this may lead to unexpected results
        /// and invalidate references on which more recent methods from an already
        /// existing PdfDocument instance depend on.
        /// </summary>
        public static void Clear()
        {
            // Clears the one shared stock rather than a per-document copy, so every open document
            // loses its cached descriptors at once.
            FontDescriptorStock.Global.Clear();
        }
    }
}
