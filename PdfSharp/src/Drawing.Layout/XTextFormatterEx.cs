using System;
using System.Text;

namespace PdfSharp.Drawing.Layout
{
    /// <summary>
    /// An XTextFormatter that draws text in two fonts: characters up to U+00FF in one, all others,
    /// such as CJK, in the other.
    /// </summary>
    public class XTextFormatterEx : XTextFormatter
    {
        readonly XGraphics gfx;

        public XTextFormatterEx(XGraphics gfx) : base(gfx)
        {
            this.gfx = gfx;
        }

        /// <summary>
        /// Draws each line of the text from the top left of the rectangle; with wrap, a character
        /// that would pass the right edge starts a new line, and with clip, no line is drawn that
        /// would pass the bottom.
        /// </summary>
        public void DrawString(string text, XFont font, XFont unicodeFont, XBrush brush, XRect layoutRectangle, XStringFormat format, double lineSpacing, bool clip, bool wrap)
        {
            if (format.Alignment != XStringAlignment.Near || format.LineAlignment != XLineAlignment.Near)
            {
                throw new ArgumentException("Only TopLeft alignment is currently implemented.");
            }

            // Both fonts' runs share one baseline, below the higher ascent.
            double ascent = Math.Max(Ascent(font), Ascent(unicodeFont));
            double lineHeight = Math.Max(font.GetHeight(), unicodeFont.GetHeight()) + lineSpacing;
            double y = layoutRectangle.Top;
            var run = new StringBuilder();
            XFont runFont = null;
            double runX = 0;

            // Draws the run and empties it; false when clipping stops the drawing at this line.
            bool DrawRun()
            {
                if (clip && y + lineHeight > layoutRectangle.Bottom)
                {
                    return false;
                }

                if (run.Length > 0)
                {
                    gfx.DrawString(run.ToString(), runFont, brush, runX, y + ascent);
                    run.Clear();
                }

                return true;
            }

            foreach (var line in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                double x = layoutRectangle.Left;
                runX = x;
                runFont = null;
                foreach (var c in line)
                {
                    var charFont = c <= '\u00FF' ? font : unicodeFont;
                    double width = gfx.MeasureString(c.ToString(), charFont).Width;
                    // CJK text has no spaces to break at, so wrapping breaks before any character.
                    bool newLine = wrap && x > layoutRectangle.Left && x + width > layoutRectangle.Right;
                    if (newLine || charFont != runFont)
                    {
                        if (!DrawRun())
                        {
                            return;
                        }

                        if (newLine)
                        {
                            x = layoutRectangle.Left;
                            y += lineHeight;
                        }

                        runFont = charFont;
                        runX = x;
                    }

                    run.Append(c);
                    x += width;
                }

                if (!DrawRun())
                {
                    return;
                }

                // An empty line still takes its height.
                y += lineHeight;
            }
        }

        static double Ascent(XFont font)
        {
            return font.GetHeight() * font.CellAscent / font.CellSpace;
        }
    }
}
