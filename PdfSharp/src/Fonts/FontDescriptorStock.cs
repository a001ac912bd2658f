using System.Collections.Generic;

namespace PdfSharp.Fonts
{
    /// <summary>
    /// The FontResolverInfo that FontDataStock resolved, per family name, bold and italic.
    /// </summary>
    internal sealed class FontDescriptorStock : Dictionary<(string, bool, bool), FontResolverInfo>
    {
        public static readonly FontDescriptorStock Global = new FontDescriptorStock();
    }
}
