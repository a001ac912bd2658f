using PdfSharp.Pdf.Advanced;
using PdfSharp.Drawing;
using System.Reflection;

namespace PdfSharp.Pdf.Annotations
{
    /// <summary>
    /// PdfAnnotation（コメント）
    /// </summary>
    public class PdfOverlayAnnotation : PdfAnnotation
    {
        public PdfOverlayAnnotation(PdfDocument document) : base(document)
        {
            // PdfRubberStampAnnotation, sealed in PDFsharp 6, set the same subtype.
            Elements.SetName(Keys.Subtype, "/Stamp");
        }
        public void appearance(XForm form)
        {
            PdfDictionary dict1 = new PdfDictionary();
            // Finish the form before registering it, so its drawn content is complete.
            form.DrawingFinished();
            // The internal PdfForm adds the form XObject to the form's document, as FormTable.GetForm did.
            PdfFormXObject xobject1 = (PdfFormXObject)typeof(XForm).GetProperty("PdfForm", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            // /N is the normal appearance shown when the annotation is not hovered or pressed.
            dict1.Elements["/N"] = xobject1.Reference;
            this.Elements["/AP"] = dict1;
        }
    }
}
