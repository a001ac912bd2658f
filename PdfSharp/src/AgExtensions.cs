/*
 * Adds a Format extension to BitmapSource that returns a fixed string.
 */
namespace PdfSharp
{
    using System.Windows.Media.Imaging;

    internal static class AgExtensions {
        public static string Format(this BitmapSource bitmapSource) {
            // The bitmap is never read, so every input gives the same result.
            return "Silverlight";
        }
    }
}
