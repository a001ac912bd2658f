using PdfSharp.Pdf.Advanced;
using PdfSharp.Drawing;

namespace PdfSharp.Pdf.Annotations
{
    /// <summary>
    /// PdfAnnotation（コメント）
    /// </summary>
    public class PdfOverlayAnnotation : PdfRubberStampAnnotation
    {
        public PdfOverlayAnnotation(PdfDocument document) : base(document)
        {
        }
        public void appearance(XForm form)
        {
            PdfDictionary dict1 = new PdfDictionary();
            // Finish the form before registering it, so its drawn content is complete.
            form.Finish();
            PdfFormXObject xobject1 = Owner.FormTable.GetForm(form);
            // /N is the normal appearance shown when the annotation is not hovered or pressed.
            dict1.Elements["/N"] = xobject1.Reference;
            this.Elements["/AP"] = dict1;
        }
    }
}
