using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace PdfSharp.Fonts.OpenType
{
    /// <summary>
    /// The fork's font resolver and store of font file data. A family's font file is the appSettings
    /// value whose key is the family name.
    /// </summary>
    internal sealed class FontDataStock : IFontResolver
    {
        public static readonly FontDataStock Global = new FontDataStock();

        readonly Dictionary<string, byte[]> fontData = new Dictionary<string, byte[]>();

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // Null lets PDFsharp try its own resolver, which serves Windows fonts on Windows.
            var path = ConfigurationManager.AppSettings[familyName];
            if (path == null || !File.Exists(path))
            {
                return null;
            }

            var key = (familyName, isBold, isItalic);
            FontResolverInfo info;
            if (!FontDescriptorStock.Global.TryGetValue(key, out info))
            {
                // The file holds one face: bold and italic are simulated.
                info = new FontResolverInfo(path, isBold, isItalic);
                FontDescriptorStock.Global[key] = info;
            }

            return info;
        }

        public byte[] GetFont(string faceName)
        {
            byte[] data;
            if (!fontData.TryGetValue(faceName, out data))
            {
                data = File.ReadAllBytes(faceName);
                fontData[faceName] = data;
            }

            return data;
        }

        public static void Clear()
        {
            Global.fontData.Clear();
            // PDFsharp keeps font data of its own; resetting it also drops the resolver, which is
            // set back, since setting null throws.
            var resolver = GlobalFontSettings.FontResolver;
            GlobalFontSettings.ResetFontManagement();
            if (resolver != null)
            {
                GlobalFontSettings.FontResolver = resolver;
            }
        }
    }
}
